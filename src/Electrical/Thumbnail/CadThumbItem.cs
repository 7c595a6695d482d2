/*
 * Shows a selectable thumbnail tile for a drawing file, or for a named block or cell in it, with
 * an optional caption strip painted under the preview. The preview panel starts hidden. SetVisible
 * shows it and attaches its Paint and Resize handlers once. Each paint then asks CellLibPreviewGet
 * for an image file sized to the panel and draws it centred. Mouse and double-click events on the
 * panel are passed to the owning ThumbnailView, with coordinates converted to the view's client
 * space. The SrcFile setter updates the caption label and then calls SetDrawingFile, which empties
 * a path that does not exist and repaints.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ECT.ECAD.API;

using ECT.ECAD.API.IO;
using ECT.ECAD.API.ProjectWise;

namespace Bentley.Electrical.Thumbnail
{
    /// <summary>
    /// A CAD file view representing Thumbnail item.
    /// </summary>
    public class CadThumbItem : System.Windows.Forms.UserControl, IThumbnailViewItem
    {    
        /// <summary>
        /// Block name set by SetBlock; when non-null it wins over the file name in Caption and is
        /// passed to CellLibPreviewGet in place of CellName.
        /// </summary>
        private string m_block;

        private ThumbnailView m_view;
        private bool m_selected = false;
        private ToolTip m_toolTip;
        private StringFormat sf;

        /// <summary>
        /// Position assigned by the owner; stays -1 until Index is set.
        /// </summary>
        private int m_index = -1;
        private string m_srcfile = string.Empty;
        /// <summary>
        /// 
        /// Due To for celllib's file name,for display.
        /// </summary>
        private string m_cellname = string.Empty;
        private string m_description = string.Empty;

        /// <summary>
        /// Default tile size; the constructor sizes the control to this and the panel 4 pixels
        /// smaller each way, giving 180 by 138.
        /// </summary>
        private const int DEFAULT_PREVIEW_WIDTH = 184;
        private const int DEFAULT_PREVIEW_HEIGHT = 142;

        private int m_previewWidth = DEFAULT_PREVIEW_WIDTH;
        private int m_previewHeight = DEFAULT_PREVIEW_HEIGHT;

        /// <summary>
        /// Chooses the layout in CadThumbItem_Resize: DRAWTOFILE_PREVIEW stretches the panel to the
        /// tile, while any other value centres the panel and keeps the tile at least at preview
        /// size.
        /// </summary>
        private E_PREVIEW_TYPE m_PreViewType = E_PREVIEW_TYPE.DRAWTOFILE_PREVIEW;
        

        private Panel panel;
        private Label lblCaption;
        private System.ComponentModel.Container components;
        private bool mShowCaption = false;

        public CadThumbItem()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // Caption text format: a single line, centred both ways, cut with an ellipsis when
            // wider than the strip that OnPaint draws it in.
            sf = new StringFormat(StringFormatFlags.LineLimit);
            //自动裁剪
            sf.Trimming = StringTrimming.EllipsisCharacter;
            sf.LineAlignment = StringAlignment.Center;
            sf.Alignment = StringAlignment.Center;
            ShowCaption = false;
            
            m_toolTip = new ToolTip();
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            
            // The panel stays hidden, with no Paint handler, until SetVisible is called, so no
            // preview is generated for a tile that is never shown.
            this.panel.Visible = false;

            this.Width = m_previewWidth;
            this.Height = m_previewHeight;
            this.panel.Width = m_previewWidth - 4;
            this.panel.Height = m_previewHeight - 4;
        }

        /// <summary>
        /// These constructors set the path directly, so neither the caption label nor the file
        /// check in SetDrawingFile runs as it does through SrcFile. The tooltip shows the path, or
        /// the description when one is given, and is active unless showTooltip is false.
        /// </summary>
        public CadThumbItem(string filepath):this(filepath, true)
        {
           
        }
        public CadThumbItem(string filepath,string description)
            : this(filepath, description, true)
        {
         
        }
         public CadThumbItem(string filepath, bool showTooltip)
             : this()
        {
            m_srcfile = filepath;
            m_toolTip.Active = showTooltip;
            m_toolTip.SetToolTip(this.panel, filepath);
        }
         public CadThumbItem(string filepath, string description, bool showTooltip)
             : this(filepath, showTooltip)
         {
            m_description = description;
            m_toolTip.SetToolTip(this.panel, m_description);
         }
        /// <summary>
        /// Runs only when the command processor allows previews. A path that does not exist on disk
        /// becomes empty, which makes panel_Paint and Caption treat the tile as having no file.
        /// Both the tile and the panel are then invalidated so the caption and the preview repaint.
        /// </summary>
        public void SetDrawingFile()
        {
            if (Root.App.CommandProcessor.CanPreView)
            {
                if (!System.IO.File.Exists(m_srcfile))
                    m_srcfile = string.Empty;
                this.Invalidate();
                this.panel.Invalidate();
            }
        }

        protected void Zoom()
        {
           
        }
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CadThumbItem));
            this.panel = new System.Windows.Forms.Panel();
            this.lblCaption = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // panel
            // 
            resources.ApplyResources(this.panel, "panel");
            this.panel.Name = "panel";
            this.panel.DoubleClick += new System.EventHandler(this.panel_DoubleClick);
            this.panel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel_MouseDown);
            this.panel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panel_MouseMove);
            // 
            // lblCaption
            // 
            resources.ApplyResources(this.lblCaption, "lblCaption");
            this.lblCaption.BackColor = System.Drawing.Color.Transparent;
            this.lblCaption.Name = "lblCaption";
            // 
            // CadThumbItem
            // 
            this.Controls.Add(this.panel);
            this.Controls.Add(this.lblCaption);
            this.Name = "CadThumbItem";
            resources.ApplyResources(this, "$this");
            this.Resize += new System.EventHandler(this.CadThumbItem_Resize);
            this.ResumeLayout(false);
        }
        protected override void Dispose( bool disposing )
		{
			// Releases the designer container and the tooltip; the tooltip is nulled so a second
			// dispose skips it.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}

                if (m_toolTip != null)
                {
                    m_toolTip.Dispose();
                    m_toolTip = null;
                }
			}
			base.Dispose( disposing );
		}

        protected override void OnPaint(PaintEventArgs e)
        {
            // The caption is painted here rather than by lblCaption: a strip lblCaption.Height
            // tall across the bottom, inset 2 pixels on each side. On a 184 by 142 tile with a
            // 20-pixel label, the strip is 180 by 20 at (2, 122). Highlight colours mark a
            // selected tile.
            if (this.ShowCaption)
            {
                Rectangle clientRtx = this.ClientRectangle;
                clientRtx.Height = this.lblCaption.Height;
                clientRtx.Width = clientRtx.Width - 4;
                clientRtx.Offset(2, this.Height - this.lblCaption.Height);
                e.Graphics.FillRectangle(Selected ? SystemBrushes.Highlight : SystemBrushes.Window, clientRtx);
                e.Graphics.DrawString(Caption, this.Font,
                                  Selected ? SystemBrushes.HighlightText : SystemBrushes.ControlText, clientRtx, sf);
            }
        }
        protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);

            if (ThumbnailView == null)
                return;

            // Double-clicks on the tile itself are forwarded to the owning view, like
            // panel_DoubleClick does for the panel; nothing happens when no view is set.
            ThumbnailView.FireDoubleClick(e);
			return;
		}
		
		protected override void OnLocationChanged(System.EventArgs e)
		{
			base.OnLocationChanged(e);

			//  make sure we redraw as we move
			this.Invalidate();
		}
		
		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);
		}


		protected override void OnHandleDestroyed(System.EventArgs e)
		{
			base.OnHandleDestroyed(e);
		}
        #region Public Properties

        public ThumbnailView ThumbnailView
        {
            get { return m_view; }
            set { m_view = value; }
        }
        /// <summary>
        /// Setting a different value repaints so OnPaint can switch the caption colours; setting
        /// the same value does nothing.
        /// </summary>
        public bool Selected
        {
            get { return m_selected; }
            set
            {
                if (m_selected != value)
                {
                    m_selected = value;
                    this.Invalidate();
                }
            }
        }
        /// <summary>
        /// Only stores the flag; it takes effect on the next paint and the next resize, because
        /// this setter neither repaints nor re-lays-out.
        /// </summary>
        public bool ShowCaption
        {
            get { return this.mShowCaption; }
            set { 
                mShowCaption = value;
            }
        }
       public int Index
       {
           get { return m_index; }
           set { m_index = value; }
       }
       public string SrcFile
       {
           get { return m_srcfile; }
           set
           {
               m_srcfile = value;

               // The caption label gets the file name without its last extension, so
               // Motor.Control.dwg gives Motor.Control. A name with no dot is kept whole, and an
               // empty, null or missing path clears the label.
               if(m_srcfile!=null&&m_srcfile!=string.Empty)
               {
                   PromiseFileInfo pfi = new PromiseFileInfo(m_srcfile);
                   if (pfi.Exists)
                   {
                       int extpos = pfi.Name.LastIndexOf(".");
                       lblCaption.Text = pfi.Name.Substring(0, extpos >= 0 ? extpos : pfi.Name.Length);
                   }
                   else
                       lblCaption.Text = string.Empty;
               }
               else
                   lblCaption.Text = string.Empty;

               // Always ends by checking the path on disk and repainting, which can empty SrcFile
               // again if the file does not exist.
               SetDrawingFile();
           }
       }



       public string Caption
       {
           get
           {
               // A block name, even an empty one, takes precedence. Otherwise the result is the
               // file name with its extension in upper case, so Motor.dwg shows as MOTOR.DWG;
               // every branch for a non-empty path gives that same result.
               if (m_block != null)
                   return m_block;
               if (m_srcfile != string.Empty)
               {
                   if (Utility.IsPWAvailable)
                   {
                       if (Utility.IsPWPath(m_srcfile))
                       {
                           return new ECT.ECAD.API.IO.PromiseFileInfo(m_srcfile).Name.ToUpper();
                       }
                       else
                       {
                           return new ECT.ECAD.API.IO.PromiseFileInfo(m_srcfile).Name.ToUpper();
                       }

                   }
                   else
                   {
                       return new ECT.ECAD.API.IO.PromiseFileInfo(m_srcfile).Name.ToUpper();
                   }
               }
               else
                   return string.Empty;
            }
        }

        public string CellName
        {
            get { return m_cellname; }
            set { m_cellname = value; }
        }
        /// <summary>
        /// Sets the block before the file so the repaint triggered by SrcFile already captions and
        /// previews the block.
        /// </summary>
        public void SetBlock(string blockname, string drawingfile)
        {
            m_block = blockname;
            this.SrcFile = drawingfile;
        }
        #endregion


        #region IThumbnailViewItem Member

        public Control Control
        {
            get { return this; }
        }

        #endregion

        #region IDisposable Member

        /// <summary>
        /// Hides the inherited Dispose for callers using this type; it suppresses finalization and
        /// then runs the Dispose(true) override.
        /// </summary>
        public new void Dispose()
        {
            GC.SuppressFinalize(this);
            this.Dispose(true);
        }

        #endregion

        #region Methods

       /// <summary>
       /// Set the first time SetVisible shows the panel, so the Paint and Resize handlers are
       /// attached exactly once, however often the panel is shown.
       /// </summary>
       private bool m_Painted = false;


        /// <summary>
        /// Returns true only when this call made the panel visible; a panel that is already shown
        /// gives false and nothing changes.
        /// </summary>
        public bool SetVisible()
        {
            if (!this.panel.Visible)
            {
                if (!m_Painted)
                {
                    this.panel.Paint += new System.Windows.Forms.PaintEventHandler(this.panel_Paint);
                    this.panel.Resize += new System.EventHandler(this.panel_Resize);

                    m_Painted = true;
                }
                this.panel.Visible = true;
                return true;
            }
            return false;
        }

        public int PreviewHeight
        {
            get { return m_previewHeight; }
        }
        public int PreviewWidth
        {
            get { return m_previewWidth; }

        }
		#endregion


        #region event

        private void panel_MouseDown(object sender, MouseEventArgs e)
        {
            if (ThumbnailView == null)
                return;

            // A left press adds this tile to the view's selection; the view decides how the
            // selection changes.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                this.ThumbnailView.AddSelected(this);
                return;
            }

            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // A right press on an unselected tile makes it the only selection, while one on a
                // selected tile keeps an existing multi-selection. The view then raises its own
                // right-button mouse-down.
                if(!this.Selected)
                {
                    this.ThumbnailView.ClearSelection();
                    this.ThumbnailView.AddSelected(this);
                }
                // Panel coordinates go through screen space into the view's client space. With the
                // panel's top-left at (52, 64) in view coordinates, a click at (10, 10) arrives as
                // (62, 74).
                Point pt = this.ThumbnailView.PointToClient(this.panel.PointToScreen(new Point(e.X, e.Y)));
                MouseEventArgs me = new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Right, 1, pt.X, pt.Y, 0);
                this.ThumbnailView.FireMouseDown(me);
                return;
            }

           
        }

        private void panel_MouseMove(object sender, MouseEventArgs e)
        {
            if (ThumbnailView == null)
                return;

            // Every move over the panel is raised again on the view in view coordinates, keeping
            // the button state, click count and wheel delta.
            Point pt = this.ThumbnailView.PointToClient(this.panel.PointToScreen(new Point(e.X, e.Y)));
            MouseEventArgs me = new System.Windows.Forms.MouseEventArgs(e.Button, e.Clicks, pt.X, pt.Y, e.Delta);

            this.ThumbnailView.FireMouseMove(me);
            return;
        }

        private void panel_DoubleClick(object sender, System.EventArgs e)
        {
            if (ThumbnailView == null)
                return;


            ThumbnailView.FireDoubleClick(e);
        }

        /// <summary>
        /// Regenerates the preview on every paint. CellLibPreviewGet receives the file, the block
        /// (or else CellName), and the panel's handle and size, and returns the image file to draw
        /// through previewImagePath; an empty result leaves the panel blank.
        /// </summary>
        private void panel_Paint(object sender, PaintEventArgs e)
        {
            if (this.m_srcfile != string.Empty)
            {
                if (Root.App.CommandProcessor.CanPreView)
                {
                    string previewImagePath = "";
                    ECT.ECAD.API.DrawingTool.diagram.CellLibPreviewGet(m_srcfile, m_block != null ? m_block : CellName, this.panel.Handle.ToInt32(), 0, 0, this.panel.Width, this.panel.Height, ref previewImagePath);
                    if (previewImagePath != null && previewImagePath.Length != 0)
                    {
                        using (Image image = Image.FromFile(previewImagePath))
                        {
                            // Centres the image at its own size: a 160 by 110 image in a 180 by
                            // 138 panel lands at (10, 14). A larger image gets negative offsets
                            // and is clipped evenly. The image is disposed after each paint.
                            e.Graphics.DrawImage(image, (this.panel.Width - image.Width) / 2, (this.panel.Height - image.Height) / 2, image.Width, image.Height);
                        }
                    }
                }
            }
            
        }

        private void panel_Resize(object sender, EventArgs e)        
        {
            // Repaints the whole panel so the centred image follows the new size.
            this.panel.Invalidate();
        }

		#endregion

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        public void SetPreViewType(E_PREVIEW_TYPE preViewType)
        {
            m_PreViewType = preViewType;
        }

        /// <summary>
        /// Setting Width or Height here raises Resize again; the second pass finds the size already
        /// at the minimum and changes nothing more.
        /// </summary>
        private void CadThumbItem_Resize(object sender, EventArgs e)
        {
            // In this mode the tile may not shrink below the preview size, plus the caption height
            // when the caption is shown. The panel is centred horizontally; it sits directly above
            // the caption strip, or is centred vertically when there is no caption.
            if (m_PreViewType != E_PREVIEW_TYPE.DRAWTOFILE_PREVIEW)
            {
                if (this.Width < PreviewWidth)
                {
                    this.Width = PreviewWidth;
                }
                if (this.mShowCaption)
                {
                    if (this.Height < PreviewHeight + this.lblCaption.Height)
                        this.Height = PreviewHeight + this.lblCaption.Height;
                }
                else
                {
                    if (this.Height < PreviewHeight)
                        this.Height = PreviewHeight;
                }

                this.panel.Left = (this.Width - this.panel.Width) / 2;
                this.panel.Top = this.mShowCaption ? this.Height - this.lblCaption.Height - this.panel.Height : (this.Height - this.panel.Height) / 2;
            }
            else
            {
                // In draw-to-file mode the panel fills the tile less 2 pixels on each side, and
                // less the caption height when shown. Its top then works out to 4 with a caption
                // and 0 without: a 142-high tile with a 20-high caption gets a 118-high panel at
                // top 4.
                this.panel.Width = this.Width-4;
                this.panel.Height = mShowCaption ? this.Height - this.lblCaption.Height - 4 : this.Height - 4;
                this.panel.Top = this.mShowCaption ? this.Height - this.lblCaption.Height - this.panel.Height : 0;
                this.panel.Left = 2;
            }

        }
    }
}
