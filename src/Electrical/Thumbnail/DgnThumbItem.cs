/*
 * Shows a selectable thumbnail tile with a DGN file's embedded thumbnail, or a cell preview when
 * CellName is set, above an optional caption strip. SetPreViewType must be called before the first
 * SetVisible, which binds panel_DrawToFilePaint or panel_Paint to the hidden panel only once. Both
 * handlers cache the decoded picture in mImage, which is cleared when SrcFile changes or the panel
 * resizes. GetDgnThumbnailPath scales the file's thumbnail to 160 by 110 and saves it as a
 * temporary BMP. Clicks go to the owning ThumbnailView, and a static flag shared by all tiles
 * makes a paint that starts while another runs draw nothing.
 */
using ECT.ECAD.API;
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ECT.ECAD.API.IO;
using Bentley.DgnPlatformNET;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Interop;
using Bentley.UI.Controls.WinForms.Structs;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace Bentley.Electrical.Thumbnail
{
    /// <summary>
    /// A DGN file view representing Thumbnail item.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)] 
    public class DgnThumbItem : System.Windows.Forms.UserControl, IThumbnailViewItem
    {
        /// <summary>
        /// Block name set by SetBlock; only Caption reads it, since the paint handlers use
        /// CellName.
        /// </summary>
        private string m_block;
        private ThumbnailView m_view;
        private bool m_selected = false;
        private ToolTip m_toolTip;
        private StringFormat sf;
        private int m_index = -1;
        private string m_srcfile = string.Empty;
        /// <summary>
        /// When non-empty, the paint handlers ask CellLibPreviewGet for this cell instead of
        /// reading the DGN thumbnail.
        /// </summary>
        private string m_cellname = string.Empty;
        private string m_description = string.Empty;

        private const int DEFAULT_PREVIEW_WIDTH = 184;
        private const int DEFAULT_PREVIEW_HEIGHT = 142;

        /// <summary>
        /// Minimum tile size outside draw-to-file mode. panel_Paint overwrites both with the drawn
        /// image's size plus 4, so a 160 by 110 image makes them 164 by 114.
        /// </summary>
        private int m_previewWidth = DEFAULT_PREVIEW_WIDTH;
        private int m_previewHeight = DEFAULT_PREVIEW_HEIGHT;

        /// <summary>
        /// Read by SetVisible to pick the paint handler, and by DgnThumbItem_SizeChanged to decide
        /// whether the tile is held at preview size.
        /// </summary>
        private E_PREVIEW_TYPE m_PreViewType = E_PREVIEW_TYPE.DRAWTOFILE_PREVIEW;
        

        private Panel panel;
        private Label lblCaption;
        private System.ComponentModel.Container components;
        private bool mShowCaption = false;

        public DgnThumbItem()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            sf = new StringFormat(StringFormatFlags.LineLimit);
            //自动裁剪
            sf.Trimming = StringTrimming.EllipsisCharacter;
            sf.LineAlignment = StringAlignment.Center;
            sf.Alignment = StringAlignment.Center;
            ShowCaption = false;
            
            m_toolTip = new ToolTip();
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

            // Hidden until SetVisible, which is also where the paint handler is attached, so no
            // thumbnail is extracted for a tile that is never shown.
            panel.Visible = false;

            this.Width = m_previewWidth;
            this.Height = m_previewHeight;
        }

        /// <summary>
        /// Sets the path directly rather than through SrcFile, so the caption label and the file
        /// check do not run; the tooltip shows the path.
        /// </summary>
        public DgnThumbItem(string filepath) : this()
        {
            m_srcfile = filepath;
            m_toolTip.Active = true;
            m_toolTip.SetToolTip(this.panel, filepath);
        }
        /// <summary>
        /// Same as the constructor above, but the tooltip shows the description.
        /// </summary>
        public DgnThumbItem(string filepath, string description) : this()
        {
            m_srcfile = filepath;
            m_description = description;
            m_toolTip.SetToolTip(this.panel, m_description); 
        }

        /// <summary>
        /// When previews are allowed, a path that does not exist on disk becomes empty, which stops
        /// the paint handlers and empties Caption; the tile and panel are then repainted. Any
        /// exception is logged with the path and the drawing extension instead of reaching the
        /// SrcFile setter.
        /// </summary>
        public void SetDrawingFile()
        {
            try
            {
                if (Root.App != null && Root.App.CommandProcessor.CanPreView)
                {
                    if (m_srcfile != string.Empty)
                    {
                        if (!File.Exists(m_srcfile))
                        {
                            m_srcfile = string.Empty;
                        }
                        
                    }
                    else
                    {
                        m_srcfile = string.Empty;
                    }
                    this.Invalidate();
                    this.panel.Invalidate();
                }
            }
            catch (Exception ex)
            {
                ECT.ECAD.DAL.ErrorLog.ShowError(ex, __SEVERESTATUS.__SEVERESTATUS_Error, string.Format("m_srcfile={0} fileext={1}",
                                              m_srcfile, Root.App.DrawingFileExtension));
            }
            
        }

        protected void Zoom()
        {
           
        }
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DgnThumbItem));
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
            // 
            // lblCaption
            // 
            resources.ApplyResources(this.lblCaption, "lblCaption");
            this.lblCaption.BackColor = System.Drawing.Color.Transparent;
            this.lblCaption.Name = "lblCaption";
            // 
            // DgnThumbItem
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.panel);
            this.Controls.Add(this.lblCaption);
            this.Name = "DgnThumbItem";
            resources.ApplyResources(this, "$this");
            this.SizeChanged += new System.EventHandler(this.DgnThumbItem_SizeChanged);
            this.ResumeLayout(false);
        }
        protected override void Dispose( bool disposing )
		{
			// Disposes the designer container and the tooltip; nulling the tooltip lets a repeated
			// dispose skip it.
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
            // The caption strip is lblCaption.Height tall across the bottom, inset 2 pixels on
            // each side. On a 184 by 142 tile with a 20-pixel label it is 180 by 20 at (2, 122),
            // and it is highlighted while the tile is selected.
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

        /// <summary>
        /// Handles presses on the tile outside the panel, such as on the caption strip and margins.
        /// It uses the same selection rules as panel_MouseDown but converts coordinates from the
        /// tile rather than from the panel.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (ThumbnailView == null)
                return;

            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                this.ThumbnailView.AddSelected(this);
                return;
            }

            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                if (!this.Selected)
                {
                    this.ThumbnailView.ClearSelection();
                    this.ThumbnailView.AddSelected(this);
                }
                Point pt = this.ThumbnailView.PointToClient(this.PointToScreen(new Point(e.X, e.Y)));
                MouseEventArgs me = new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Right, 1, pt.X, pt.Y, 0);

                this.ThumbnailView.FireMouseDown(me);
                return;
            }

        }

        protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);

            if (ThumbnailView == null)
                return;

            // Double-clicks on the tile outside the panel reach the view here; panel_DoubleClick
            // covers the panel.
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
        /// Only an actual change repaints, so OnPaint can swap the caption colours.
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
        /// Only stores the flag; layout and caption drawing pick it up on the next size change and
        /// the next paint.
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
               // A different path, compared without regard to case, drops the cached picture so
               // the next paint loads the new file; setting the same path again keeps it.
               if (!m_srcfile.Equals(value, StringComparison.OrdinalIgnoreCase))
               {
                   mImage = null;
               }
               m_srcfile = value;

               // The caption label gets the name without its last extension, so Pump.A.dgn gives
               // Pump.A. It is cleared for an empty, null or missing file.
               if (m_srcfile != null && m_srcfile != string.Empty)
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

               // May empty SrcFile again when the file is missing, then repaints.
               SetDrawingFile();
           }
       }

       public string Caption
       {
           get
           {
               // A block name, even an empty one, wins; otherwise the result is the file name with
               // its extension, in its own case.
               if (m_block != null)
                   return m_block;
               if (m_srcfile != string.Empty)
                    return (new PromiseFileInfo(m_srcfile)).Name;
               else
                   return string.Empty;
           }
       }

       /// <summary>
       /// Sets the block first, so the caption is already right when the SrcFile setter repaints.
       /// </summary>
       public void SetBlock(string blockname, string drawingfile)
       {
           m_block = blockname;
           this.SrcFile = drawingfile;
       }

       public string CellName
       {
           get { return m_cellname; }
           set { m_cellname = value; }
       }
       #endregion


        #region IThumbnailViewItem Member

        public Control Control
        {
            get { return this; }
        }

        #endregion

        #region IDisposable Member

        public new void Dispose()
        {
            GC.SuppressFinalize(this);
            this.Dispose(true);
        }

        #endregion

        #region Methods


        /// <summary>
        /// Returns true only when this call shows a hidden panel. The first time, the current
        /// preview type picks the paint handler, which is attached together with the resize
        /// handler. m_Painted stops later calls from attaching them again, so changing the preview
        /// type afterwards does not change the handler.
        /// </summary>
        public bool SetVisible()
        {
            if (!this.panel.Visible)
            {
                if (!m_Painted)
                {
                    if (m_PreViewType == E_PREVIEW_TYPE.DRAWTOFILE_PREVIEW)
                    {
                        this.panel.Paint += new System.Windows.Forms.PaintEventHandler(this.panel_DrawToFilePaint);
                    }
                    else
                    {
                       
                        this.panel.Paint += new System.Windows.Forms.PaintEventHandler(this.panel_Paint);
                    }


                    this.panel.Resize += new System.EventHandler(this.panel_Resize);
                    m_Painted = true;
                }
                this.panel.Visible = true;
                return true;
            }
            return false;
        }
        private bool m_Painted;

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
        /// <summary>
        /// Shared by every DgnThumbItem: it is 1 while some tile's paint handler is loading and
        /// drawing, and 0 otherwise. A paint that sees 1 draws nothing and waits for a later
        /// invalidation.
        /// </summary>
        private static int m_lock = 0;
        /// <summary>
        /// Last decoded preview, reused by later paints until SrcFile changes or the panel resizes.
        /// </summary>
        private System.Drawing.Image mImage;

        private void panel_MouseDown(object sender, MouseEventArgs e)
        {
            if (ThumbnailView == null)
                return;

            // A left press adds this tile to the view's selection.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                this.ThumbnailView.AddSelected(this);
                return;
            }

            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {               
                // A right press on an unselected tile makes it the only selection, while one on a
                // selected tile keeps a multi-selection that includes it. The press is then raised
                // again on the view as a single right click, in view client coordinates found
                // through screen space.
                if (!this.Selected)
                {
                    this.ThumbnailView.ClearSelection();
                    this.ThumbnailView.AddSelected(this);
                }
                Point pt = this.ThumbnailView.PointToClient(this.panel.PointToScreen(new Point(e.X, e.Y)));
                MouseEventArgs me = new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Right, 1, pt.X, pt.Y, 0);
                this.ThumbnailView.FireMouseDown(me);
                return;
            }
        }

        private void panel_DoubleClick(object sender, System.EventArgs e)
        {
            if (ThumbnailView == null)
                return;


            ThumbnailView.FireDoubleClick(e);
        }

        private void panel_Paint(object sender, PaintEventArgs e)
        {
            // Draws only when there is a path, previews are allowed and a drawing is available.
            // When there is a path and previews are allowed but no drawing is available, a notice
            // is drawn instead.
            if (m_srcfile != string.Empty && Root.App.CommandProcessor.CanPreView && Root.App.IsDrawingAvailable)
            {
                try
                {
                    if (m_lock == 0)
                    {
                        // Set to 1 before any file or native work, and reset to 0 both after
                        // drawing and in the catch, so an exception does not leave every tile
                        // blocked.
                        Interlocked.Exchange(ref m_lock, 1);

                        string previewImagePath = "";

                        // Nothing is regenerated while a picture is cached; previewImagePath then
                        // stays empty and the cached picture is drawn.
                        if (mImage == null)
                        {
                            // A cell preview comes from CellLibPreviewGet as an image file sized
                            // to the panel; otherwise the file's own thumbnail is extracted.
                            if (CellName != string.Empty)
                                ECT.ECAD.API.DrawingTool.diagram.CellLibPreviewGet(m_srcfile, CellName, this.panel.Handle.ToInt32(), 0, 0, this.panel.Width, this.panel.Height, ref previewImagePath);
                            else
                                previewImagePath = GetDgnThumbnailPath();
                        }

                        if (previewImagePath != null && previewImagePath.Length != 0)
                        {
                            // Decoding failures from Image.FromStream are logged and leave the
                            // previous mImage in place; errors opening the file reach the outer
                            // catch.
                            using (System.IO.FileStream fileStream = new System.IO.FileStream(previewImagePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                            {
                                try
                                {
                                    mImage = System.Drawing.Image.FromStream(fileStream);
                                }
                                catch(ArgumentException ex)
                                {
                                    ECT.ECAD.DAL.ErrorLog.Out("Image.FromStream Error:", ex.Message);
                                }
                            }
                        }

                        if (mImage != null)
                        {
                            // Pointer given in destRect is the upper-left corner of the drawn image.

                            int x = (this.panel.Width - mImage.Width) / 2;
                            int y = (this.panel.Height - mImage.Height) / 2;

                            // Records the picture size plus a 4-pixel margin as the minimum tile
                            // size that DgnThumbItem_SizeChanged uses outside draw-to-file mode.
                            this.m_previewWidth = this.mImage.Width + 4;
                            this.m_previewHeight = this.mImage.Height + 4;

                            // The picture is centred at its natural size: a 160 by 110 picture in
                            // a 180 by 138 panel is drawn at (10, 14). A larger picture gets
                            // negative offsets and is clipped on both sides.
                            e.Graphics.DrawImage(mImage, x, y, mImage.Width, mImage.Height);
                        }
                       
                        Interlocked.Exchange(ref m_lock, 0);
                    }
                }
                catch (Exception ex)
                {
                    ECT.ECAD.DAL.ErrorLog.ShowError(ex, __SEVERESTATUS.__SEVERESTATUS_Error);

                    Interlocked.Exchange(ref m_lock, 0);
                }
            }else if (m_srcfile != string.Empty && Root.App.CommandProcessor.CanPreView && (!Root.App.IsDrawingAvailable))
            {
                // The notice is centred horizontally and drawn from the top of the panel, since
                // only Alignment is set.
                Font font = new Font("Arial", 12);
                SolidBrush brush = new SolidBrush(Color.Black);
                RectangleF rf = new RectangleF(0, 0, this.panel.Width, this.panel.Height);
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                e.Graphics.DrawString("Preview Not Available", font, brush, rf, sf);
            }
        }

        /// <summary>
        /// Scales the image to cover the whole fixed-size bitmap, keeping its proportions, and
        /// crops whatever spills past the right or bottom edge. It uses the larger of the two
        /// ratios: 200 by 100 into 160 by 110 gives 0.8 and 1.1, so the image is drawn 220 by 110
        /// from the top-left and the rightmost 60 pixels are cut. 320 by 220 scales by 0.5 to
        /// exactly 160 by 110.
        /// </summary>
        static Image FixedSize(Image imgPhoto, int fixedWidth, int fixedHeight)
        {
            float nPercentW = (float)fixedWidth / imgPhoto.Width;
            float nPercentH = (float)fixedHeight / imgPhoto.Height;

            float nPercent = System.Math.Max(nPercentH, nPercentW);
            int destWidth = (int)System.Math.Round(imgPhoto.Width * nPercent);
            int destHeight = (int)System.Math.Round(imgPhoto.Height * nPercent);

            Bitmap bmPhoto = new Bitmap(fixedWidth, fixedHeight);
            using (Graphics grPhoto = Graphics.FromImage(bmPhoto))
            {
                RectangleF sourceRec = new RectangleF(0, 0, imgPhoto.Width, imgPhoto.Height);
                RectangleF destRec = new RectangleF(0, 0, destWidth, destHeight);
                // Cleared to white first, so any pixels the scaled image leaves uncovered stay
                // white.
                grPhoto.Clear(Color.White);
                grPhoto.InterpolationMode = InterpolationMode.Default;
                grPhoto.CompositingQuality = CompositingQuality.HighQuality;
                grPhoto.SmoothingMode = SmoothingMode.HighQuality;

                grPhoto.DrawImage(imgPhoto,
                    destRec,
                    sourceRec,
                    GraphicsUnit.Pixel); 
                
                grPhoto.Dispose();
            }
            return bmPhoto;
        }
        /// <summary>
        /// Builds a WPF BitmapSource from a pointer to a DIB that starts with a BITMAPINFOHEADER.
        /// The pixel bits are taken to start the header size plus 1024 bytes after that pointer.
        /// GDI+ makes a native bitmap from the two pointers, and the non-public Bitmap.FromGDIplus,
        /// found by reflection, wraps that handle as a managed Bitmap, which FixedSize scales to
        /// 160 by 110. Any failure returns null, including a missing FromGDIplus, a non-zero GDI+
        /// status or an exception.
        /// </summary>
        private static BitmapSource CreateBitmapSourceFromHBitmap(IntPtr pDIB, int width, int height)
        {
            try
            {
                IntPtr pPix = new IntPtr(pDIB.ToInt64() + Marshal.SizeOf(typeof(BITMAPINFOHEADER)) + 1024);
                
                MethodInfo _fromGDIplus = typeof(Bitmap).GetMethod("FromGDIplus",BindingFlags.NonPublic | BindingFlags.Static);
                if (_fromGDIplus == null) return null;
                IntPtr gdiBitmap = IntPtr.Zero;
                int errorcode = GdipCreateBitmapFromGdiDib(pDIB, pPix, out gdiBitmap);
                if (errorcode == 0 && gdiBitmap != IntPtr.Zero)
                {
                    Bitmap bitmap = (Bitmap)_fromGDIplus.Invoke(null, new object[] { gdiBitmap });
                    if (bitmap != null)
                    {
                        using (bitmap)
                        using (Bitmap fixedBitmap = (Bitmap)FixedSize(bitmap, 160, 110))
                        {
                            // GetHbitmap returns a GDI handle that the caller owns; the finally
                            // releases it even when the conversion throws.
                            IntPtr hBitmap = fixedBitmap.GetHbitmap();
                            try
                            {
                                return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                            }
                            finally
                            {
                                DeleteObject(hBitmap);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
            return null;
        }
        /// <summary>
        /// writes the thumbnail of the .dgn source file to a temp bitmap and returns its path
        /// </summary>
        private string GetDgnThumbnailPath()
        {
            string previewImagePath = "";
            try
            {
                // Opens and loads the file read-only. The thumbnail bytes after the first four
                // form the DIB passed to CreateBitmapSourceFromHBitmap; they are copied into
                // unmanaged memory, which is freed after conversion and saving.
                DgnFileOwner file = DgnFile.Create(DgnDocument.CreateForLocalFile(m_srcfile), DgnFileOpenMode.ReadOnly);
                StatusInt status;
                file.DgnFile.LoadDgnFile(out status);
                byte[] thumbnail = file.DgnFile.Thumbnail;
                if (thumbnail != null)
                {
                    IntPtr pBIHdr = Marshal.AllocHGlobal(thumbnail.Length - 4);
                    Marshal.Copy(thumbnail, 4, pBIHdr, thumbnail.Length - 4);

                    BitmapSource src = CreateBitmapSourceFromHBitmap(pBIHdr, this.panel.Width, this.panel.Height);
                    if (src != null)
                    {
                        // Every call writes to the same temp.bmp in the temp folder, replacing the
                        // previous file, and the paint handler reads it straight back. An empty
                        // string is returned when there is no thumbnail, when conversion gives
                        // null, or when the file format is rejected.
                        previewImagePath = String.Format("{0}{1}.bmp", System.IO.Path.GetTempPath(), "temp");

                        using (System.IO.FileStream stream =
                           new System.IO.FileStream(previewImagePath, System.IO.FileMode.Create))
                        {
                            BmpBitmapEncoder encoder = new BmpBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(src));
                            encoder.Save(stream);
                            stream.Close();
                        }
                    }
                    Marshal.FreeHGlobal(pBIHdr);
                    
                }
                file.Dispose();
                
            }
            catch (FileFormatException)
            {
            }
            return previewImagePath;
        }
        /// <summary>
        /// Draw-to-file version of panel_Paint with the same guards, flag and cache, but with two
        /// differences. A path containing thumbnail.png is treated as a ready image and reloaded on
        /// every paint, ignoring the cache. The preview size fields are not updated from the
        /// picture.
        /// </summary>
        private void panel_DrawToFilePaint(object sender, PaintEventArgs e)
        {
            if (m_srcfile != string.Empty && Root.App.CommandProcessor.CanPreView && Root.App.IsDrawingAvailable)
            {
                try
                {
                    if (m_lock == 0)
                    {
                        Interlocked.Exchange(ref m_lock, 1);

                        string previewImagePath = "";
                        if (m_srcfile.Contains("thumbnail.png"))
                        {
                            previewImagePath = m_srcfile;
                        }
                        else if (mImage == null)
                        {
                            if (CellName != string.Empty)
                                ECT.ECAD.API.DrawingTool.diagram.CellLibPreviewGet(m_srcfile, CellName, this.panel.Handle.ToInt32(), 0, 0, this.panel.Width, this.panel.Height, ref previewImagePath);
                            else
                                previewImagePath = GetDgnThumbnailPath();
                        }

                        if (previewImagePath != null && previewImagePath.Length != 0)
                        {
                            using (System.IO.FileStream fileStream = new System.IO.FileStream(previewImagePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                            {
                                try
                                {
                                    mImage = System.Drawing.Image.FromStream(fileStream);
                                }
                                catch (ArgumentException ex)
                                {
                                    ECT.ECAD.DAL.ErrorLog.Out("Image.FromStream Error:", ex.Message);
                                }
                            }
                        }
                        // The picture is centred like in panel_Paint: each offset is half the
                        // difference between the panel and picture sizes.
                        if (mImage != null)
                        {
                            // Pointer given in destRect is the upper-left corner of the drawn image.

                            int x = (this.panel.Width - mImage.Width) / 2;
                            int y = (this.panel.Height - mImage.Height) / 2;
                            e.Graphics.DrawImage(mImage, x, y, mImage.Width, mImage.Height);
                        }
                       
                        Interlocked.Exchange(ref m_lock, 0);
                    }
                }
                catch (Exception ex)
                {
                    ECT.ECAD.DAL.ErrorLog.ShowError(ex, __SEVERESTATUS.__SEVERESTATUS_Error);

                    Interlocked.Exchange(ref m_lock, 0);
                }
            }else if (m_srcfile != string.Empty && Root.App.CommandProcessor.CanPreView && (!Root.App.IsDrawingAvailable))
            {
                // Same notice as in panel_Paint when no drawing is available: centred
                // horizontally, at the top of the panel.
                Font font = new Font("Arial", 12);
                SolidBrush brush = new SolidBrush(Color.Black);
                RectangleF rf = new RectangleF(0, 0, this.panel.Width, this.panel.Height);
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                e.Graphics.DrawString("Preview Not Available", font, brush, rf, sf);
            }
        }
       

        private void panel_Resize(object sender, EventArgs e)        
        {

            // Drops the cached picture so the next paint regenerates it for the new panel size;
            // cell previews are requested at the panel's width and height.
            mImage = null;
            this.panel.Invalidate();

        }

        #endregion

        #region Desrciption 
        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }
        #endregion


        public void SetPreViewType(E_PREVIEW_TYPE preViewType)
        {
            m_PreViewType = preViewType;
        }
        /// <summary>
        /// GDI+ entry point that builds a native bitmap from a bitmap-info pointer and a pixel-data
        /// pointer, returning 0 on success.
        /// </summary>
        [DllImport("GdiPlus.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int GdipCreateBitmapFromGdiDib(IntPtr pBIH, IntPtr pPix, out IntPtr pBitmap);
        /// <summary>
        /// Releases the HBITMAP produced by Bitmap.GetHbitmap.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Outside draw-to-file mode, the tile is first held at least at preview size, plus the
        /// caption height when the caption is shown. Setting Width or Height raises SizeChanged
        /// again, and that second pass finds nothing to grow.
        /// </summary>
        private void DgnThumbItem_SizeChanged(object sender, EventArgs e)
        {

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
            }
            // In every mode the panel then fills the tile less 2 pixels on each side, and less the
            // caption height when shown. With a caption its top comes to 4: a 142-high tile with a
            // 20-high caption gets a 118-high panel at top 4; without one the top is 0. If the
            // size changed and SetVisible has attached panel_Resize, the cached picture is
            // cleared.
            this.panel.SetBounds(panel.Left,panel.Top,this.Width-4, mShowCaption ? this.Height-this.lblCaption.Height-4 :this.Height-4);
            this.panel.Top = mShowCaption ? this.Height - this.lblCaption.Height - this.panel.Height : 0;
            this.panel.Left = 2;

        }
    }
}
