// Stand-in for ECT.ECAD.API, the API of the promis.e application that hosts the thumbnail controls:
// only the members the controls call. The running application is always there and, by default,
// can preview and has its drawing available; CellLibPreviewGet stands in for the host's renderer
// and hands back a blank image of the asked size.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ECT.ECAD.API
{
	/// <summary>
	/// severity of a reported error
	/// </summary>
	public enum __SEVERESTATUS
	{
		__SEVERESTATUS_Error,
	}

	/// <summary>
	/// entry point to the running application
	/// </summary>
	public static class Root
	{
		/// <summary>
		/// the running application
		/// </summary>
		public static PromiseApplication App { get; } = new PromiseApplication();
	}

	/// <summary>
	/// the running application
	/// </summary>
	public class PromiseApplication
	{
		/// <summary>
		/// whether a drawing can be shown at all
		/// </summary>
		public bool IsDrawingAvailable { get; set; } = true;

		public CommandProcessor CommandProcessor { get; } = new CommandProcessor();

		public string DrawingFileExtension
		{
			get { return ".dgn"; }
		}
	}

	/// <summary>
	/// the application's command processor
	/// </summary>
	public class CommandProcessor
	{
		/// <summary>
		/// whether the host can render previews
		/// </summary>
		public bool CanPreView { get; set; } = true;
	}

	/// <summary>
	/// the host's drawing tools
	/// </summary>
	public static class DrawingTool
	{
		public static readonly Diagram diagram = new Diagram();
	}

	/// <summary>
	/// the host's diagram renderer
	/// </summary>
	public class Diagram
	{
		/// <summary>
		/// renders a cell of a cell library (here: a blank image) into a temp file and hands its path back
		/// </summary>
		public void CellLibPreviewGet(string file, string cell, int hwnd, int x, int y, int width, int height, ref string imagePath)
		{
			imagePath = Path.Combine(Path.GetTempPath(), "CellLibPreview.png");
			using (Bitmap bitmap = new Bitmap(width, height))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.Clear(Color.White);
				}
				bitmap.Save(imagePath, ImageFormat.Png);
			}
		}
	}
}

namespace ECT.ECAD.API.IO
{
	/// <summary>
	/// a file of the project, here a local file
	/// </summary>
	public class PromiseFileInfo
	{
		private readonly FileInfo m_info;

		public PromiseFileInfo(string path)
		{
			m_info = new FileInfo(path);
		}

		public bool Exists
		{
			get { return m_info.Exists; }
		}

		public string Name
		{
			get { return m_info.Name; }
		}
	}
}

namespace ECT.ECAD.API.ProjectWise
{
	/// <summary>
	/// ProjectWise helpers; no ProjectWise server is reachable here
	/// </summary>
	public static class Utility
	{
		public static bool IsPWAvailable
		{
			get { return false; }
		}

		public static bool IsPWPath(string path)
		{
			return path.StartsWith("pw:", StringComparison.OrdinalIgnoreCase);
		}
	}
}
