/*
 * Lays out thumbnail items in a scrolling grid and loads their previews lazily. SetDataSource
 * fills Items with one DgnThumbItem per path, and AllocateOne, subscribed to the collection's
 * Inserted event, gives each new item a grid position from its index and the current column count.
 * After the first paint, WndProc starts a 20 ms timer that hands items to SetControl one at a time
 * in index order. Each vertical scroll message restarts a 400 ms timer that, once scrolling
 * pauses, loads the visible range at once before the sequence resumes. Selection lives on the
 * items themselves, with a cached SelectedItems array that AddSelected, ClearSelection and
 * DisposeAll reset.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Bentley.Electrical.UI.Collections;
using ECT.ECAD.DAL;
namespace Bentley.Electrical.Thumbnail
{
	public class ThumbnailView : Panel
	{
		/// <summary>
		/// Pixel spacing for the grid: marginHor and marginVer offset the first column and row from
		/// the panel edge, and gapHor and gapVer separate neighbouring cells; each cell is
		/// ThumbSize plus 20 pixels of height.
		/// </summary>
		const int marginHor = 8;
		const int marginVer = 4;
		const int gapHor = 16;
		const int gapVer = 16;
		public event EventHandler SelectionChanged;

		/// <summary>
		/// Ticks every 20 ms once the first paint has happened and advances m_visibleIndex by one
		/// per tick, so previews load one item at a time until the last source.
		/// </summary>
		private Timer timer = null;
		/// <summary>
		/// Debounces vertical scrolling: each WM_VSCROLL restarts it, so its tick runs only after
		/// 400 ms without scroll messages.
		/// </summary>
		private Timer scrollTimer = null;

		/// <summary>
		/// m_sourceSet keeps WndProc from starting loads while SetDataSource rebuilds Items;
		/// m_firstPainted makes the first-paint setup run once per data source.
		/// </summary>
		private bool m_sourceSet = false;
		private bool m_firstPainted = false;

		/// <summary>
		/// Index of the last item handed to SetControl by the timer; -1 means none yet, and once it
		/// reaches m_srcs.Length the sequence is finished and WndProc stops reacting.
		/// </summary>
		private int m_visibleIndex = -1;
		private string[] m_srcs = new string[0];
		/// <summary>
		/// Inclusive item range from CalculateVisibleIndex; the start can be negative, which
		/// ForcePopulateVisibleArea skips.
		/// </summary>
		private int m_visibleStartIndex = -1;
		private int m_visibleEndIndex = -1;

		private ThumbnailViewItemCollection items;

		public ThumbnailView()
			: this(new Size(160, 120))
		{
		}

		/// <summary>
		/// Columns per row, used by AllocateOne and CalculateVisibleIndex. Both places that set it
		/// yield at least 1 for a non-negative thumb width. Example: width 600 and thumb width 160
		/// give floor(600 / 176) = 3.
		/// </summary>
		private int m_rowCapacity = 1;
		public ThumbnailView(Size size)
		{
			this.SetStyle(ControlStyles.ContainerControl | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);


			items = new ThumbnailViewItemCollection(this);
			// AllocateOne is subscribed to the collection's Inserted event so newly added items
			// get a grid position.
			items.Inserted += new CollectionChange(AllocateOne);
			this.AutoScroll = true;
			ThumbSize = size;

			timer = new Timer();
			timer.Interval = 20;
			timer.Tick += new EventHandler(timer_Tick);

			scrollTimer = new Timer();
			scrollTimer.Interval = 400;
			scrollTimer.Tick += new EventHandler(scrollTimer_Tick);

		}

		private Size thumbSize = Size.Empty;
		public Size ThumbSize
		{
			get
			{
				return thumbSize;
			}
			set
			{
				if (thumbSize != value)
				{
					thumbSize = value;
					// Same column rule as OnResize; when only one column fits, existing items are
					// not laid out again here.
					if (this.Width - gapHor <= ThumbSize.Width)
					{
						m_rowCapacity = 1;
					}
					else
					{
						m_rowCapacity = (int)Math.Floor((double)this.Width / (ThumbSize.Width + gapHor));
						AllocateAll();
					}
				}
			}
		}

		private bool multiSelectable = true;
		public bool MultiSelectable
		{
			get { return multiSelectable; }
			set { multiSelectable = value; }
		}

		public ThumbnailViewItemCollection Items
		{
			get
			{
				return items;
			}
		}



		private IThumbnailViewItem[] selItems;
		public IThumbnailViewItem[] SelectedItems
		{
			get
			{
				// Built lazily from the items' Selected flags and cached; changing an item's
				// Selected directly does not refresh it, only AddSelected, ClearSelection and
				// DisposeAll reset selItems to null.
				if (selItems == null)
				{
					System.Collections.ArrayList al = new System.Collections.ArrayList();
					foreach (IThumbnailViewItem item in Items)
					{
						if (item.Selected)
						{
							al.Add(item);
						}
					}
					selItems = new IThumbnailViewItem[al.Count];
					for (int i = 0; i < al.Count; i++)
					{
						selItems[i] = al[i] as IThumbnailViewItem;
					}
				}
				return selItems;
			}
		}

		protected virtual void OnSelectionChanged(EventArgs e)
		{
			if (SelectionChanged != null)
				SelectionChanged(this, e);
		}

		public IThumbnailViewItem GetItemByPoint(System.Windows.Forms.MouseEventArgs e)
		{
			return GetChildAtPoint(new Point(e.X, e.Y)) as IThumbnailViewItem;
		}

		public void SetDataSource(string[] srcs, int type, bool showTooltip)
		{
			// Flags are reset first so WndProc does nothing while items are rebuilt; m_sourceSet
			// turns true only at the end, and the next paint then restarts lazy loading from index
			// 0.
			m_sourceSet = false;
			m_firstPainted = false;
			m_srcs = srcs;
			m_visibleIndex = -1;
			DateTime dt = System.DateTime.Now;

			DisposeAll();

			foreach (string p in srcs)
			{
				IThumbnailViewItem item = new DgnThumbItem(p);
				item.ShowCaption = true;

				Items.Add(item);
			}

			TimeSpan ts = System.DateTime.Now.Subtract(dt);
			ErrorLog.Out("Set Source During Time=", ts.TotalMilliseconds.ToString(), true);

			m_sourceSet = true;
		}

		public void SetDataSource(string[] srcs, string[] descriptions, int type, bool showTooltip)
		{
			m_sourceSet = false;
			m_firstPainted = false;
			m_srcs = srcs;
			m_visibleIndex = -1;
			DateTime dt = System.DateTime.Now;

			DisposeAll();


			// Pairs srcs[i] with descriptions[i]; descriptions must be at least as long as srcs or
			// the loop throws IndexOutOfRangeException.
			for (int i = 0; i < srcs.Length; i++)
			{
				IThumbnailViewItem item = new DgnThumbItem(srcs[i], descriptions[i]);
				item.ShowCaption = true;

				Items.Add(item);
			}
			TimeSpan ts = System.DateTime.Now.Subtract(dt);

			ErrorLog.Out("Set Source During Time=", ts.TotalMilliseconds.ToString(), true);

			m_sourceSet = true;
		}

		/// <summary>
		/// Disposes every item before Items.Clear, which also clears all of this panel's Controls,
		/// then drops the selection cache and the Shift anchor and forces a garbage collection.
		/// </summary>
		public void DisposeAll()
		{
			for (int i = 0; i < Items.Count; i++)
			{
				Items[i].Dispose();
			}

			Items.Clear();
			selItems = null;
			lastSelected = null;

			System.GC.Collect();
		}

		public void AddSelected(IThumbnailViewItem item)
		{
			if (item == null)
				return;
			// Comparing the whole ModifierKeys value means Ctrl or Shift counts only when pressed
			// alone; Ctrl+Shift falls through to a plain single selection.
			bool ctrl = (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control);
			bool shift = (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift);
			// Shift selects the inclusive index range between the anchor and item without clearing
			// earlier selections; with no anchor it starts at Items[0]. Example: anchor 2, click
			// on 5 selects 2, 3, 4 and 5.
			if (shift)
			{
				if (lastSelected == null)
				{
					lastSelected = Items[0];
				}
				int start = Math.Min(lastSelected.Index, item.Index);
				int end = Math.Max(lastSelected.Index, item.Index);

				for (int i = start; i <= end; i++)
				{
					Items[i].Selected = true;
				}
			}
			else
				if (ctrl)
				{
					item.Selected = !item.Selected;
				}
				else
				{
					// Plain click: deselects the cached selection, then selects only item.
					IThumbnailViewItem[] items = SelectedItems;
					foreach (IThumbnailViewItem i in items)
					{
						i.Selected = false;
					}
					item.Selected = true;
				}
			// Every path makes item the new anchor, invalidates the cache and raises
			// SelectionChanged, even when Ctrl toggled it off.
			lastSelected = item;
			selItems = null;
			this.OnSelectionChanged(EventArgs.Empty);
		}

		public void ClearSelection()
		{
			// Raises SelectionChanged only when something was selected, so repeated clicks on
			// empty space do not fire it.
			if (SelectedItems.Length != 0)
			{
				IThumbnailViewItem[] items = SelectedItems;
				foreach (IThumbnailViewItem i in items)
				{
					i.Selected = false;
				}
				selItems = null;
				this.OnSelectionChanged(EventArgs.Empty);
			}
		}

		private void CalculateVisibleIndex()
		{
			// AutoScrollPosition.Y is zero or negative, so its absolute value is the content y at
			// the top of the client area.
			Rectangle clip = new Rectangle(0, Math.Abs(this.AutoScrollPosition.Y), this.ClientRectangle.Width, this.ClientRectangle.Height);
			// Example with ThumbSize 160x120, three columns, unscrolled and 400 pixels high: start
			// row floor((0 - 4) / 156) = -1, so start is -3; end row ceil(400 / 140) = 3, so end
			// is 8 before clamping to the last source.
			int index = (int)Math.Floor((double)(clip.Top - marginVer) / (ThumbSize.Height + 20 + gapVer));
			m_visibleStartIndex = index * m_rowCapacity;

			index = (int)Math.Ceiling((double)(clip.Top + clip.Height) / (ThumbSize.Height + 20));
			m_visibleEndIndex = index * m_rowCapacity - 1;
			m_visibleEndIndex = Math.Min(m_visibleEndIndex, m_srcs.Length - 1);
		}

		private void timer_Tick(object sender, System.EventArgs e)
		{
			if (timer == null)
				return;
			m_visibleIndex = m_visibleIndex + 1;
			if (m_visibleIndex >= m_srcs.Length)
			{
				timer.Stop();
				return;
			}

			// BeginInvoke queues the load for this index on the control's thread, one index per
			// tick.
			this.BeginInvoke(new SetControlHandler(SetControl), new object[] { m_visibleIndex });

		}

		private delegate void SetControlHandler(int index);

		/// <summary>
		/// Runs once per scroll pause: stops itself, then loads the items now in view ahead of the
		/// sequential timer.
		/// </summary>
		private void scrollTimer_Tick(object sender, System.EventArgs e)
		{
			if (scrollTimer == null)
				return;
			scrollTimer.Stop();
			CalculateVisibleIndex();
			ForcePopulateVisibleArea();
		}

		/// <summary>
		/// Anchor for Shift range selection; set by every AddSelected call and cleared by
		/// DisposeAll.
		/// </summary>
		private IThumbnailViewItem lastSelected; //最近一次选中的项

		/// <summary>
		/// Let other code raise this panel's protected mouse and double-click handlers, so
		/// OnMouseDown's selection clearing and any event subscribers run.
		/// </summary>
		public void FireMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			this.OnMouseDown(e);
		}
		public void FireMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			this.OnMouseMove(e);
		}
		public void FireDoubleClick(System.EventArgs e)
		{
			this.OnDoubleClick(e);
		}

		//layout the target item because an item adding onto the collection.
		private void AllocateOne(int index, object item)
		{
			if (m_rowCapacity == 0)
				return;
			// Example with three columns and ThumbSize 160x120, unscrolled: index 4 is row 1,
			// column 1, at x = 8 + 176 = 184, y = 4 + 156 = 160. Adding AutoScrollPosition.Y,
			// negative when scrolled, turns content coordinates into client coordinates.
			int iRow = index / m_rowCapacity;
			int iCol = index % m_rowCapacity;

			(item as Control).Location = new Point(marginHor + iCol * (ThumbSize.Width + gapHor),
				marginVer + iRow * (ThumbSize.Height + 20 + gapVer) + this.AutoScrollPosition.Y);
			(item as Control).Size = new Size(ThumbSize.Width, ThumbSize.Height + 20);
		}



		/// <summary>
		/// Re-positions every item after the column count changes.
		/// </summary>
		private void AllocateAll()
		{
			for (int i = 0; i < items.Count; i++)
			{
				AllocateOne(i, items[i]);
			}
		}
		/// <summary>
		/// Stops the sequential timer while loading the visible range directly, then restarts it;
		/// indexes outside 0..Count-1 are skipped, and items the timer already reached get
		/// SetControl again.
		/// </summary>
		private void ForcePopulateVisibleArea()
		{
			timer.Stop();
			for (int i = m_visibleStartIndex; i <= m_visibleEndIndex; i++)
			{
				if (i > -1 && i < items.Count)
					SetControl(i);
			}
			timer.Start();
		}
		private void SetControl(int index)
		{
			lock (this)
			{
				items[index].SetPreViewType(E_PREVIEW_TYPE.DRAWTOFILE_PREVIEW);
				items[index].SetVisible();
			}
		}


		protected override void Dispose(bool disposing)
		{
			if (timer != null)
			{
				timer.Stop();
				timer.Dispose();
			}
			if (scrollTimer != null)
			{
				scrollTimer.Stop();
				scrollTimer.Dispose();
			}
			// Timers are released on either dispose path; items are disposed only when disposing
			// is true.
			if (disposing)
				DisposeAll();
			base.Dispose(disposing);
		}

		protected override void OnResize(System.EventArgs e)
		{
			base.OnResize(e);
			// In the single-column case it returns before re-layout and loading; otherwise it lays
			// out all items again, cancels a pending scroll load and loads the visible range at
			// once.
			if (this.Width - gapHor <= ThumbSize.Width)
			{
				m_rowCapacity = 1;
				return;
			}
			m_rowCapacity = (int)Math.Floor((double)this.Width / (ThumbSize.Width + gapHor));
			AllocateAll();
			scrollTimer.Stop();
			CalculateVisibleIndex();
			ForcePopulateVisibleArea();
		}


		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			//查看是否点中 DgnThumbItem，如果没有，进行清空
			if (!(this.GetChildAtPoint(new Point(e.X, e.Y)) is IThumbnailViewItem))
			{
				ClearSelection();
			}
			base.OnMouseDown(e);
		}


		protected override void OnMouseMove(MouseEventArgs e)
		{
			this.GetChildAtPoint(new Point(e.X, e.Y));
			base.OnMouseMove(e);
		}

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);

			try
			{
				if (DesignMode)
					return;
				// Nothing happens until a data source is set, and nothing after the timer has
				// reached the last item.
				if (!m_sourceSet || m_visibleIndex == m_srcs.Length)
					return;
				switch (m.Msg)
				{
					case 0xf://paint
						// On the first paint after SetDataSource the visible range is computed and
						// the sequential timer starts; later paints are ignored.
						if (!m_firstPainted)
						{
							CalculateVisibleIndex();
							if (this.AutoScrollPosition.X > 0)
							{
								ForcePopulateVisibleArea();
							}
							timer.Start();
							m_firstPainted = true;
						}
						break;
					case 0x115://vertical scroll
						// Restarting on every scroll message delays the visible-range load until
						// scrolling pauses for 400 ms.
						scrollTimer.Stop();
						scrollTimer.Start();
						break;
				}
			}
			catch (Exception ecp) { ErrorLog.ShowError(ecp, dt_level.Exception, null); }
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed(e);
			// After this neither timer ticks, so timer_Tick no longer calls BeginInvoke once the
			// handle is gone.
			if (timer != null)
			{
				timer.Stop();
				timer.Dispose();
			}
			if (scrollTimer != null)
			{
				scrollTimer.Stop();
				scrollTimer.Dispose();
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ThumbnailView
			// 
			this.ResumeLayout(false);

		}
		#endregion
	}
}
