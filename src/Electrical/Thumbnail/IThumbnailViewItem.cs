using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Bentley.Electrical.Thumbnail
{
	/// <summary>
	/// the preview type 
	/// </summary>
	public enum E_PREVIEW_TYPE
	{		
		/// <summary>
		/// platform preview
		/// </summary>
		PLATFORM_PREVIEW = 1,
		/// <summary>
		/// drawtofile preview
		/// </summary>
		DRAWTOFILE_PREVIEW = 2,
	}
	
	/// <summary>
	/// this interface define 
	/// </summary>
	[ComVisible(false)]	
	public interface IThumbnailViewItem
	{
		/// <summary>
		/// thumb nail view control.
		/// </summary>
		ThumbnailView ThumbnailView{get;set;}

		/// <summary>
		///  whether selected
		/// </summary>
		bool Selected{get;set;}

		/// <summary>
		/// whether to show caption
		/// </summary>
		bool ShowCaption{get;set;}
		
		/// <summary>
		/// control index
		/// </summary>
		int Index{get;set;}
		
		/// <summary>
		/// this source file string
		/// </summary>
		string SrcFile{get;set;}
		
		/// <summary>
		/// read only caption attribute
		/// </summary>
		string Caption{get;}
		
		/// <summary>
		/// preview cell name
		/// </summary>
		string CellName{get;set;}

		/// <summary>
		/// ThumbPreview exposes only SrcFile and ShowCaption directly, so callers reach this method
		/// through ThumbPreview.ViewItem.
		/// </summary>
		void SetBlock(string blockname, string drawingfile);

		/// <summary>
		/// ThumbPreview calls this after any SetPreViewType call and before adding the control to
		/// its parent. It ignores the returned value.
		/// </summary>
		bool SetVisible();

		/// <summary>
		/// control instance
		/// </summary>
		Control Control{get;}

		/// <summary>
		/// dispose interface
		/// </summary>
		void Dispose();

		/// <summary>
		/// description attribute
		/// </summary>
		string Description{get;set;}

		/// <summary>
		/// set preview type
		/// </summary>
		/// <param name="preViewType"></param>
		void SetPreViewType(E_PREVIEW_TYPE preViewType);

		/// <summary>
		/// get preview height
		/// </summary>
		int PreviewHeight {get;}

		/// <summary>
		/// get preview width 
		/// </summary>
		int PreviewWidth {get;}
	}
}
