using System;
using System.ComponentModel;
using System.Windows.Forms;
using ECT.ECAD.DAL;


namespace Bentley.Electrical.Thumbnail
{
	/// <summary>
	/// thumbnail preview control define
	/// </summary>
	public class ThumbPreview : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components = null;

		private IThumbnailViewItem tvi = null;
		/// <summary>
		/// construct funtion
		/// </summary>
		public ThumbPreview()
		{
			try
			{
				if (!this.DesignMode)
				{
					//thumb view item
					tvi = new DgnThumbItem();
					(tvi as Control).Dock = DockStyle.Fill;
					tvi.SetVisible();
					// As a child in Controls, the item is disposed by base.Dispose, so Dispose
					// never disposes tvi itself.
					this.Controls.Add(tvi as Control);
				}
			}
			catch (Exception ecp)
			{
				// Errors are logged, not rethrown, so the control is still created, and tvi may be
				// null.
				ErrorLog.ShowError(ecp, dt_level.Exception, null);
			}
		}
		/// <summary>
		/// construct funtion
		/// </summary>
		/// <param name="PreViewType">DRAWTOFILE_PREVIEW or PLATFORM_PREVIEW.  </param>
		public ThumbPreview(E_PREVIEW_TYPE PreViewType)
		{
			try
			{
				if (!this.DesignMode)
				{
					//thumb view item
					tvi = new DgnThumbItem();
					(tvi as Control).Dock = DockStyle.Fill;
					// The type is applied before SetVisible and before the item is added to
					// Controls.
					tvi.SetPreViewType(PreViewType);
					tvi.SetVisible();
					this.Controls.Add(tvi as Control);
				}
			}
			catch (Exception ecp)
			{
				ErrorLog.ShowError(ecp, dt_level.Exception, null);
			}
		}

		/// <summary>
		/// this preview instance property
		/// </summary>
		public IThumbnailViewItem ViewItem
		{
			get
			{
				return tvi;
			}
		}
		/// <summary>
		/// access inner property
		/// </summary>
		public string SrcFile
		{
			get
			{
				// This forwards to the inner item and throws if construction left tvi null.
				return tvi.SrcFile;
			}
			set
			{
				tvi.SrcFile = value;
			}
		}
		/// <summary>
		/// access inner property
		/// </summary>
		public bool ShowCaption
		{
			get
			{
				return tvi.ShowCaption;
			}
			set
			{
				tvi.ShowCaption = value;
			}
		}

		#region "release resource"

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ThumbPreview
			// 
			this.Name = "ThumbPreview";
			this.ResumeLayout(false);
		}
		#endregion



	}
}
