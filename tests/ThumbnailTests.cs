/*
 * Drives ThumbnailView, its items, ThumbPreview and CadThumbItem inside real, shown forms, using
 * small single-colour PNGs in a temp folder as source files. Helpers use reflection to call
 * protected handlers such as OnMouseDown or WndProc and to read the private m_toolTip field.
 * Drawing is checked by rendering a control with DrawToBitmap and reading its pixels, and work
 * that finishes on later ticks is awaited with Pump, which runs the message loop. Some assertions
 * depend on the static Root.App flags of the stub, which one test flips and restores. Test
 * parallelization is off for the assembly, so no two tests use those flags or forms at once.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Bentley.Electrical.Thumbnail;
using ECT.ECAD.API;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bentley.Electrical.Thumbnail.Tests
{
	public class ThumbnailTests
	{
		/// <summary>
		/// The folder is created when the class is first used; CreateDirectory returns it unchanged
		/// if it already exists.
		/// </summary>
		static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "thumbnail-tests")).FullName;
		/// <summary>
		/// Static fields initialise in textual order, so Dir must stay above these two: otherwise
		/// Image would get a null Dir and Path.Combine would throw.
		/// </summary>
		static readonly string Red = Image("red.thumbnail.png", Color.Red);
		/// <summary>
		/// A blue PNG under a .dgn name; the view makes a DgnThumbItem for it, and the tests expect
		/// its panel middle to show Background, not blue.
		/// </summary>
		static readonly string Dgn = Image("pump.dgn", Color.Blue);
		/// <summary>
		/// The colour expected where a panel draws nothing.
		/// </summary>
		static readonly Color Background = SystemColors.Control;

		static string Image(string name, Color color)
		{
			string path = Path.Combine(Dir, name);
			// A fresh 40 x 30 bitmap of one colour, saved as PNG over any earlier file of that
			// name.
			using (Bitmap bitmap = new Bitmap(40, 30))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
					g.Clear(color);
				bitmap.Save(path, ImageFormat.Png);
			}
			return path;
		}

		/// <summary>
		/// a 400 x 300 view of 100 x 80 thumbnails (three a row, rows 116 apart) in a shown form
		/// </summary>
		static ThumbnailView ShowView(Form form)
		{
			// With this size, items come out 100 x 100 and 116 pixels apart, as the layout tests
			// assert.
			ThumbnailView view = new ThumbnailView(new Size(100, 80));
			view.Size = new Size(400, 300);
			form.ClientSize = view.Size;
			form.Controls.Add(view);
			// Control.Visible is false while the parent form is hidden, so the panel visibility
			// checks need the form shown.
			form.Show();
			return view;
		}

		static void Pump(Func<bool> done)
		{
			// done is checked before each DoEvents, with 5 ms sleeps between passes; after 10
			// seconds it returns without failing and leaves the next assertion to report it.
			for (DateTime end = DateTime.Now.AddSeconds(10); !done() && DateTime.Now < end; Thread.Sleep(5))
				Application.DoEvents();
		}

		static void Raise(Control control, string method, object args)
		{
			// A name matching no method gives null from GetMethod and a NullReferenceException
			// from Invoke.
			control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
		}

		static Control Panel(IThumbnailViewItem item)
		{
			// The tests treat child 0 of an item as its drawing panel and child 1 as its caption.
			return item.Control.Controls[0];
		}

		static string ToolTipOf(IThumbnailViewItem item)
		{
			ToolTip tip = (ToolTip)item.GetType().GetField("m_toolTip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(item);
			// An inactive tool tip gives null, so a test can tell no tool tip apart from empty
			// text.
			return tip.Active ? tip.GetToolTip(Panel(item)) : null;
		}

		static Bitmap Draw(Control control)
		{
			// The caller disposes the bitmap.
			Bitmap bitmap = new Bitmap(control.Width, control.Height);
			control.DrawToBitmap(bitmap, new Rectangle(0, 0, control.Width, control.Height));
			return bitmap;
		}

		static Color Middle(Control control)
		{
			// For a 100 x 80 control this reads pixel (50, 40).
			using (Bitmap bitmap = Draw(control))
				return bitmap.GetPixel(control.Width / 2, control.Height / 2);
		}

		static bool HasDarkPixel(Control control)
		{
			// Scans the top 30 rows: index i maps to (i % width, i / width), so with width 100, i
			// = 250 is (50, 2). Brightness under 0.3 counts; pure red has 0.5, so a plain red fill
			// gives false. A control under 30 pixels high makes GetPixel throw.
			using (Bitmap bitmap = Draw(control))
				return Enumerable.Range(0, bitmap.Width * 30).Any(i => bitmap.GetPixel(i % bitmap.Width, i / bitmap.Width).GetBrightness() < 0.3);
		}

		[Fact]
		public void SetDataSource_LaysOutOneCaptionedItemPerPathInRowsThatWrap()
		{
			using (Form form = new Form())
			{
				ThumbnailView view = ShowView(form);
				string[] paths = { Red, Dgn, Red, Dgn };
				view.SetDataSource(paths, 0, true);

				Assert.Equal(4, view.Items.Count);
				// A .dgn path gives a DgnThumbItem, captioned with its file name and extension;
				// without descriptions the tool tip is the full path.
				Assert.IsType<DgnThumbItem>(view.Items[1]);
				Assert.Equal("pump.dgn", view.Items[1].Caption);
				Assert.Equal(Dgn, ToolTipOf(view.Items[1]));
				Assert.Equal(new Rectangle(8, 4, 100, 100), view.Items[0].Control.Bounds);
				// Items start at (8, 4) and step 116 pixels in each direction.
				Assert.Equal(new Point(8 + 2 * 116, 4), view.Items[2].Control.Location);
				// A fourth item in row 0 would start at 8 + 3 * 116 = 356 and end at 456, past the
				// 400 wide view, so it wraps to y = 120.
				Assert.Equal(new Point(8, 4 + 116), view.Items[3].Control.Location);
			}
		}

		[Fact]
		public void SetDataSource_WithDescriptions_GivesEachItemItsDescriptionAsTooltip()
		{
			using (Form form = new Form())
			{
				ThumbnailView view = ShowView(form);
				// Descriptions pair with paths by position and replace the path as tool tip.
				view.SetDataSource(new[] { Red, Dgn }, new[] { "Red pump", "Panel" }, 0, true);

				Assert.Equal("Panel", view.Items[1].Description);
				Assert.Equal("Panel", ToolTipOf(view.Items[1]));
			}
		}

		[Fact]
		public void Previews_FillInOnResizeAtOnceAfterScrollAndOneATickAfterwards()
		{
			using (Form form = new Form())
			{
				ThumbnailView view = ShowView(form);
				view.SetDataSource(Enumerable.Repeat(Red, 90).ToArray(), 0, true);

				// At 520 wide, 356 + 100 = 456 fits, so rows hold four: item 7 sits in row 1 at y
				// = 120, on screen, while item 60 in row 15 at y = 1744 lies below the 300 pixel
				// height.
				form.ClientSize = view.Size = new Size(520, 300);
				Assert.Equal(new Point(8 + 3 * 116, 4), view.Items[3].Control.Location);
				Assert.True(Panel(view.Items[7]).Visible);
				Assert.False(Panel(view.Items[60]).Visible);

				// 90 items make 23 rows, about 2656 pixels, so 10000 scrolls to the bottom.
				view.AutoScrollPosition = new Point(0, 10000);
				// The message is delivered by calling the protected WndProc directly; the test
				// expects rows near the bottom to fill in from it.
				Raise(view, "WndProc", Message.Create(view.Handle, 0x115, IntPtr.Zero, IntPtr.Zero));
				Pump(() => Panel(view.Items[89]).Visible);
				// Item 80 in row 20 is on screen after the scroll and filled at once, while item
				// 60, above the scrolled area, is not yet.
				Assert.True(Panel(view.Items[80]).Visible);
				Assert.False(Panel(view.Items[60]).Visible);

				// The remaining panels turn visible later while the message loop runs.
				Pump(() => view.Items.Cast<IThumbnailViewItem>().All(i => Panel(i).Visible));
				Assert.True(Panel(view.Items[60]).Visible);
			}
		}

		[Fact]
		public void DgnThumbItem_DrawsThumbnailsCellsAndTextAsTheHostAllows()
		{
			using (Form form = new Form())
			{
				ThumbnailView view = ShowView(form);
				view.SetDataSource(new[] { Dgn, Red }, 0, true);
				IThumbnailViewItem dgn = view.Items[0], red = view.Items[1];
				Pump(() => Panel(red).Visible);

				Assert.Equal(Background.ToArgb(), Middle(Panel(dgn)).ToArgb());
				Assert.Equal(Color.Red.ToArgb(), Middle(Panel(red)).ToArgb());

				// With a cell name, the item shows the stub renderer's blank white image.
				dgn.CellName = "Pump";
				Assert.Equal(Color.White.ToArgb(), Middle(Panel(dgn)).ToArgb());
				try
				{
					// Without a drawing available, the red item draws something else: dark pixels
					// in its top rows and no red middle.
					Root.App.IsDrawingAvailable = false;
					Assert.True(HasDarkPixel(Panel(red)));
					Assert.NotEqual(Color.Red.ToArgb(), Middle(Panel(red)).ToArgb());

					// With previews also off, the panel stays plain background.
					Root.App.CommandProcessor.CanPreView = false;
					Assert.False(HasDarkPixel(Panel(red)));
					Assert.Equal(Background.ToArgb(), Middle(Panel(red)).ToArgb());
				}
				finally
				{
					// The flags live on the shared static Root.App, so they are restored even when
					// an assertion fails.
					Root.App.IsDrawingAvailable = true;
					Root.App.CommandProcessor.CanPreView = true;
				}
			}
		}

		[Fact]
		public void Caption_IsDrawnInTheBottomStripHighlightedWhenSelectedAndNamesTheBlock()
		{
			using (Form form = new Form())
			{
				ThumbnailView view = ShowView(form);
				view.SetDataSource(new[] { Dgn }, 0, true);
				IThumbnailViewItem item = view.Items[0];

				using (Bitmap bitmap = Draw(item.Control))
					Assert.Equal(SystemColors.Window.ToArgb(), bitmap.GetPixel(10, 97).ToArgb());
				item.Selected = true;
				using (Bitmap bitmap = Draw(item.Control))
					Assert.Equal(SystemColors.Highlight.ToArgb(), bitmap.GetPixel(10, 97).ToArgb());

				// SetBlock replaces the file name caption with the block name.
				item.SetBlock("P-101", Dgn);
				Assert.Equal("P-101", item.Caption);
			}
		}

		[Fact]
		public void Click_SelectsOneItemAClickOnTheEmptyAreaClearsAndANewSourceStartsUnselected()
		{
			using (Form form = new Form())
			{
				ThumbnailView view = ShowView(form);
				view.SetDataSource(new[] { Red, Dgn, Red }, 0, true);
				int changes = 0;
				// Subscribed after SetDataSource, so loading the source is not counted.
				view.SelectionChanged += delegate { changes++; };

				Raise(Panel(view.Items[0]), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
				Raise(Panel(view.Items[2]), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
				Assert.Equal(new[] { view.Items[2] }, view.SelectedItems);
				Assert.False(view.Items[0].Selected);

				Raise(view, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
				Assert.Empty(view.SelectedItems);
				// Selecting item 0, moving to item 2 and clearing on the empty area raise one
				// event each.
				Assert.Equal(3, changes);

				Raise(Panel(view.Items[1]), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
				Assert.Single(view.SelectedItems);
				view.SetDataSource(new[] { Red }, 0, true);
				// A new data source starts with nothing selected.
				Assert.Empty(view.SelectedItems);
			}
		}

		[Fact]
		public void RightClickAndDoubleClick_AreForwardedToTheViewInViewCoordinates()
		{
			using (Form form = new Form())
			{
				ThumbnailView view = ShowView(form);
				view.SetDataSource(new[] { Red, Dgn }, 0, true);
				IThumbnailViewItem item = view.Items[1];
				MouseEventArgs down = null;
				bool doubleClicked = false;
				view.MouseDown += delegate(object sender, MouseEventArgs e) { down = e; };
				view.DoubleClick += delegate { doubleClicked = true; };

				Raise(Panel(item), "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 5, 6, 0));
				Raise(Panel(item), "OnDoubleClick", EventArgs.Empty);

				// A right click selects the item too.
				Assert.True(item.Selected);
				Assert.Equal(MouseButtons.Right, down.Button);
				// View coordinates are the panel point plus the panel's offset in the item plus
				// the item's location.
				Assert.Equal(new Point(item.Control.Left + Panel(item).Left + 5, item.Control.Top + Panel(item).Top + 6), down.Location);
				Assert.True(doubleClicked);
			}
		}

		[Fact]
		public void Items_AddInsertFindRemoveAndDispose()
		{
			using (Form form = new Form())
			{
				ThumbnailView view = ShowView(form);
				DgnThumbItem first = new DgnThumbItem(Red), second = new DgnThumbItem(Dgn), third = new DgnThumbItem(Red);
				// Added items get the view, their index, a place among the view's child controls
				// and the slot of their index.
				view.Items.AddRange(new IThumbnailViewItem[] { first, second });

				Assert.Same(view, second.ThumbnailView);
				Assert.Equal(1, second.Index);
				Assert.Contains(second, view.Controls.Cast<Control>());
				Assert.Equal(new Point(8 + 116, 4), second.Location);
				// The key PUMP.DGN finds the item whose file is pump.dgn.
				Assert.Same(second, view.Items["PUMP.DGN"]);

				// Insert renumbers the items after it and gives the new one the slot of its index.
				view.Items.Insert(1, third);
				Assert.Equal(1, view.Items.IndexOf(third));
				Assert.Equal(new[] { 0, 1, 2 }, view.Items.Cast<IThumbnailViewItem>().Select(i => i.Index));
				Assert.Equal(new Point(8 + 116, 4), third.Location);

				// Remove takes the item out of the list and the view's controls and renumbers the
				// rest.
				view.Items.Remove(first);
				Assert.False(view.Items.Contains(first));
				Assert.Equal(new[] { 0, 1 }, view.Items.Cast<IThumbnailViewItem>().Select(i => i.Index));
				Assert.DoesNotContain(first, view.Controls.Cast<Control>());

				view.DisposeAll();
				Assert.Empty(view.Items);
				Assert.True(second.IsDisposed);
			}
		}

		[Fact]
		public void ThumbPreview_ShowsTheNamedFileAndDropsOneThatDoesNotExist()
		{
			ThumbPreview preview = new ThumbPreview();
			preview.SrcFile = Red;
			// The preview caption drops the last extension, so red.thumbnail.png shows as
			// red.thumbnail, unlike the view captions above.
			Assert.Equal("red.thumbnail", preview.ViewItem.Control.Controls[1].Text);
			Assert.Equal(Red, preview.SrcFile);

			preview.SrcFile = Path.Combine(Dir, "missing.dgn");
			// A file that does not exist is dropped, leaving SrcFile empty rather than the missing
			// path.
			Assert.Equal(string.Empty, preview.SrcFile);
		}

		[Fact]
		public void ThumbPreview_PlatformPreviewKeepsTheItemAsBigAsThePreview()
		{
			using (Form form = new Form())
			{
				ThumbPreview preview = new ThumbPreview(E_PREVIEW_TYPE.PLATFORM_PREVIEW);
				preview.Size = new Size(300, 200);
				form.Controls.Add(preview);
				form.Show();
				preview.ViewItem.CellName = "Pump";
				preview.SrcFile = Dgn;
				Control item = preview.ViewItem.Control;

				Assert.Equal(Color.White.ToArgb(), Middle(Panel(preview.ViewItem)).ToArgb());
				// PreviewWidth is the panel width plus 4.
				Assert.Equal(Panel(preview.ViewItem).Width + 4, preview.ViewItem.PreviewWidth);
				preview.Size = new Size(100, 80);
				// Shrinking the preview does not make the item narrower than PreviewWidth.
				Assert.True(item.Width >= preview.ViewItem.PreviewWidth);
			}
		}

		[Fact]
		public void CadThumbItem_KeepsItsFileAndDescriptionAndDrawsCaptionAndPreview()
		{
			using (Form form = new Form())
			{
				ThumbnailView view = ShowView(form);
				CadThumbItem item = new CadThumbItem(Dgn, "Pump", true);
				item.ShowCaption = true;
				view.Items.Add(item);
				// SetVisible is called directly here; the checks below expect a white panel middle
				// afterwards.
				item.SetVisible();

				Assert.Equal(Dgn, item.SrcFile);
				Assert.Equal("Pump", item.Description);
				Assert.Equal("Pump", ToolTipOf(item));
				// This item's caption is the file name in upper case, unlike the view's DGN item.
				Assert.Equal("PUMP.DGN", item.Caption);
				// The panel takes the item's height less the caption's height and 4 more pixels.
				Assert.Equal(item.Height - item.Controls[1].Height - 4, Panel(item).Height);
				using (Bitmap bitmap = Draw(item))
					Assert.Equal(SystemColors.Window.ToArgb(), bitmap.GetPixel(10, 97).ToArgb());
				Assert.Equal(Color.White.ToArgb(), Middle(Panel(item)).ToArgb());
			}
		}

		[Fact]
		public void CadThumbItem_MouseMoveIsForwardedToTheViewInViewCoordinates()
		{
			using (Form form = new Form())
			{
				ThumbnailView view = ShowView(form);
				CadThumbItem item = new CadThumbItem(Dgn);
				view.Items.Add(item);
				Point moved = Point.Empty;
				view.MouseMove += delegate(object sender, MouseEventArgs e) { moved = e.Location; };

				Raise(Panel(item), "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 5, 6, 0));

				// Mouse moves are forwarded like clicks, shifted by the panel's offset and the
				// item's location.
				Assert.Equal(new Point(item.Left + Panel(item).Left + 5, item.Top + Panel(item).Top + 6), moved);
			}
		}
	}
}
