// Stand-in for Bentley.DgnPlatformNET, MicroStation's platform (a CAD system, not rebuilt here):
// a DGN file opens and loads, but no thumbnail is read from it.
using System;

namespace Bentley.DgnPlatformNET
{
	public enum StatusInt
	{
		Success = 0,
	}

	public enum DgnFileOpenMode
	{
		ReadOnly,
	}

	/// <summary>
	/// a document on the local disk
	/// </summary>
	public class DgnDocument
	{
		public static DgnDocument CreateForLocalFile(string path)
		{
			return new DgnDocument();
		}
	}

	/// <summary>
	/// an opened DGN file
	/// </summary>
	public class DgnFile
	{
		public static DgnFileOwner Create(DgnDocument document, DgnFileOpenMode mode)
		{
			return new DgnFileOwner(new DgnFile());
		}

		public void LoadDgnFile(out StatusInt status)
		{
			status = StatusInt.Success;
		}

		/// <summary>
		/// the file's thumbnail; none is read here
		/// </summary>
		public byte[] Thumbnail
		{
			get { return null; }
		}
	}

	/// <summary>
	/// owns an opened DGN file
	/// </summary>
	public class DgnFileOwner : IDisposable
	{
		private readonly DgnFile m_file;

		public DgnFileOwner(DgnFile file)
		{
			m_file = file;
		}

		public DgnFile DgnFile
		{
			get { return m_file; }
		}

		public void Dispose()
		{
		}
	}
}
