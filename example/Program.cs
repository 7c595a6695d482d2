using System;
using System.Windows.Forms;
using Bentley.Electrical.Thumbnail;

namespace Bentley.Electrical.Thumbnail.Example
{
	/// <summary>
	/// shows the files named on the command line as a grid of thumbnails beside a preview of the selected one
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Form form = new Form();
			form.Text = "Thumbnails";
			form.Size = new System.Drawing.Size(800, 500);

			ThumbnailView view = new ThumbnailView();
			view.Dock = DockStyle.Fill;
			ThumbPreview preview = new ThumbPreview();
			preview.Dock = DockStyle.Right;
			preview.Width = 260;
			view.SelectionChanged += delegate
			{
				IThumbnailViewItem[] selected = view.SelectedItems;
				preview.SrcFile = selected.Length != 0 ? selected[0].SrcFile : string.Empty;
			};

			form.Controls.Add(view);
			form.Controls.Add(preview);
			view.SetDataSource(args, 0, true);
			Application.Run(form);
		}
	}
}
