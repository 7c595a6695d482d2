// Stand-in for Bentley.UI.Controls.WinForms.Structs: the Win32 BITMAPINFOHEADER struct.
using System.Runtime.InteropServices;

namespace Bentley.UI.Controls.WinForms.Structs
{
	[StructLayout(LayoutKind.Sequential)]
	public struct BITMAPINFOHEADER
	{
		public uint biSize;
		public int biWidth;
		public int biHeight;
		public ushort biPlanes;
		public ushort biBitCount;
		public uint biCompression;
		public uint biSizeImage;
		public int biXPelsPerMeter;
		public int biYPelsPerMeter;
		public uint biClrUsed;
		public uint biClrImportant;
	}
}
