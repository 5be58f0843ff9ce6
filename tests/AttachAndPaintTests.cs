/*
 * Checks an annotation extension on a chart from two sides: how its toolbar docks and is toggled
 * through the chart's bars menu, and where each kind of annotation object lands on a painted
 * bitmap. Each test builds a TestChart in a using block and adds objects through t.Add or t.List.
 * It then renders with t.Paint and probes single pixels or the extent of one colour.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DravoTec.NetIEClient;
using DravoTec.NetIEClient.Annotation;
using DravoTec.NetIEClient.Internal;
using Xunit;
using ToolBar = DravoTec.NetIEClient.ToolBar;

namespace Tests
{
	public class AttachAndPaintTests
	{
		[Fact]
		public void AttachingDocksTheToolbarAndTheBarsMenuTogglesIt()
		{
			using (TestChart t = new TestChart())
			{
				Assert.Equal("Annotation", ((IExtensionX)t.Annotations).ExtensionInfo.Name);
				ToolBar bar = t.Annotations.ToolBar;
				Assert.Same(t.Chart, bar.Parent);
				// The toolbar is expected to hold 23 items, 4 of them separators, and to start
				// hidden.
				Assert.Equal(23, bar.Items.Count);
				Assert.Equal(4, CountSeparators(bar));
				Assert.False(bar.Visible);

				// With the UI switched off, a right click on an empty spot opens the chart menu,
				// whose first entry is the bars submenu; its first entry toggles this toolbar and
				// must also turn EnableUI back on.
				t.Annotations.EnableUI = false;
				t.Click(new Point(300, 300), MouseButtons.Right);
				ToolStripMenuItem bars = (ToolStripMenuItem)t.Chart.Commands.ShownMenu.Items[0];
				ToolStripItem toggle = bars.DropDownItems[0];
				Assert.Equal("Annotation toolbar", toggle.Text);
				toggle.PerformClick();
				Assert.True(bar.Visible);
				Assert.True(t.Annotations.EnableUI);

				// Clearing Chart must undock the toolbar and remove the entry it added under the
				// bars menu.
				t.Annotations.Chart = null;
				Assert.Null(bar.Parent);
				Assert.Empty(t.Chart.Commands[Chart.BarsMenu].SubCommands);
			}
		}

		/// <summary>
		/// Counts ToolStripSeparator items; an empty toolbar gives zero.
		/// </summary>
		static int CountSeparators(ToolBar bar)
		{
			int n = 0;
			foreach (ToolStripItem item in bar.Items)
				if (item is ToolStripSeparator)
					++n;
			return n;
		}

		/// <summary>
		/// Compares by ARGB because Color equality also weighs the colour's name, so Color.Red
		/// would not equal the same red read back from the bitmap; the message carries both colours
		/// and the spot.
		/// </summary>
		static void AssertColor(Color expected, Bitmap bmp, int x, int y)
		{
			Color actual = bmp.GetPixel(x, y);
			Assert.True(expected.ToArgb() == actual.ToArgb(), expected + " expected at " + x + "," + y + ", found " + actual);
		}

		[Fact]
		public void EveryKindIsPaintedWhereItLies()
		{
			using (TestChart t = new TestChart())
			{
				// Each probe below pairs an inside point with a nearby one that must stay white,
				// e.g. (130, 80) lies between the rectangle's right edge at 120 and the circle's
				// left edge at 140.
				t.Add(new AnnotationRectangle(), new Rectangle(60, 60, 60, 40), Color.Red);
				t.Add(new AnnotationCircle(), new Rectangle(140, 60, 60, 60), Color.Blue);
				// The arc's pie has its centre at the end's x and the start's y, whatever the direction.
				t.Add(new AnnotationArc(), new Rectangle(220, 60, 40, 40), Color.Lime);
				// Trace for this one: start (320, 60) and end (280, 100) put the centre at (280,
				// 60), so (290, 70) lies inside the 40 radius and (317, 97), about 52 away, lies
				// outside.
				t.Add(new AnnotationArc(), new Rectangle(320, 60, -40, 40), Color.Lime);
				t.Add(new AnnotationArc(), new Rectangle(380, 100, -40, -40), Color.Lime);
				t.Add(new AnnotationArc(), new Rectangle(400, 100, 40, -40), Color.Lime);
				// A zero-height arrow from (60, 150) to (160, 150) with a transparent fill is
				// expected to come without a start cap.
				Assert.Null(t.Add(new AnnotationArrow(), new Rectangle(60, 150, 100, 0), Color.Transparent).StartCap);
				// This polygon is closed and so filled; the open twin at x 280..340 must show only
				// its outline, black on its top edge at y 150.
				AnnotationPolygon closed = t.Add(new AnnotationPolygon(new Point[] { new Point(200, 150), new Point(260, 150), new Point(230, 200) }), Rectangle.FromLTRB(200, 150, 260, 200), Color.Orange);
				AnnotationPolygon open = new AnnotationPolygon(new Point[] { new Point(280, 150), new Point(340, 150), new Point(310, 200) });
				open.Closed = false;
				open.Color = Color.Orange;
				t.List.Add(open);
				GraphicsPath ellipse = new GraphicsPath();
				ellipse.AddEllipse(360, 150, 40, 40);
				AnnotationPath path = new AnnotationPath(ellipse);
				path.Color = Color.Purple;
				t.List.Add(path);
				GraphicsPath line = new GraphicsPath();
				line.AddLine(360, 215, 400, 215);
				t.List.Add(new AnnotationPath(line));
				// The two rectangles are taken back out of the list so that only the group holds
				// them; the group paints both and leaves the gap at x 450 white.
				AnnotationObject[] members = { t.Add(new AnnotationRectangle(), new Rectangle(420, 150, 20, 20), Color.Brown), t.Add(new AnnotationRectangle(), new Rectangle(460, 150, 20, 20), Color.Brown) };
				t.List.Remove(members[0]);
				t.List.Remove(members[1]);
				t.List.Add(new AnnotationGroup(members));
				// One rectangle over the gridline x = 107 before the chart, one after; one hidden.
				t.Add(new AnnotationRectangle(), new Rectangle(90, 230, 30, 30), Color.Gray).PaintBefore = true;
				t.Add(new AnnotationRectangle(), new Rectangle(90, 280, 30, 30), Color.Red);
				t.Add(new AnnotationRectangle(), new Rectangle(140, 230, 30, 30), Color.Pink).Visible = false;

				Bitmap bmp = t.Paint();
				AssertColor(Color.Red, bmp, 90, 80);
				AssertColor(Color.White, bmp, 130, 80);
				AssertColor(Color.Blue, bmp, 170, 90);
				AssertColor(Color.White, bmp, 143, 63);
				AssertColor(Color.Lime, bmp, 250, 70);
				AssertColor(Color.White, bmp, 223, 97);
				AssertColor(Color.Lime, bmp, 290, 70);
				AssertColor(Color.White, bmp, 317, 97);
				AssertColor(Color.Lime, bmp, 350, 90);
				AssertColor(Color.White, bmp, 377, 63);
				AssertColor(Color.Lime, bmp, 430, 90);
				AssertColor(Color.White, bmp, 403, 63);
				// The line, and its end cap wider than the line.
				AssertColor(Color.Black, bmp, 110, 150);
				// (156, 148) lies two pixels above the line near its end, so only a cap wider than
				// the line reaches it, while (110, 153) beside the middle stays white.
				AssertColor(Color.Black, bmp, 156, 148);
				AssertColor(Color.White, bmp, 110, 153);
				AssertColor(Color.Orange, bmp, 230, 165);
				AssertColor(Color.White, bmp, 310, 165);
				AssertColor(Color.Black, bmp, 300, 150);
				AssertColor(Color.Purple, bmp, 380, 170);
				AssertColor(Color.Black, bmp, 380, 215);
				AssertColor(Color.Brown, bmp, 430, 160);
				AssertColor(Color.Brown, bmp, 470, 160);
				AssertColor(Color.White, bmp, 450, 160);
				// Value 10 lies at pixel 50 + 5.7 * 10 = 107, a gridline; the test expects its
				// Gainsboro over the gray rectangle painted before the chart, and red at y 295
				// where the rectangle is painted after.
				AssertColor(Color.Gainsboro, bmp, 107, 245);
				AssertColor(Color.Red, bmp, 107, 295);
				// The hidden pink rectangle must leave its spot white.
				AssertColor(Color.White, bmp, 155, 240);
			}
		}

		/// <summary>
		/// Walks every pixel of area column by column and grows the union of one-pixel boxes whose
		/// ARGB equals ink's; it returns Rectangle.Empty when nothing matches, and an area of
		/// negative size is not scanned at all.
		/// </summary>
		static Rectangle InkBounds(Bitmap bmp, Rectangle area, Color ink)
		{
			Rectangle found = Rectangle.Empty;
			for (int x = area.Left; x < area.Right; ++x)
				for (int y = area.Top; y < area.Bottom; ++y)
					if (bmp.GetPixel(x, y).ToArgb() == ink.ToArgb())
						found = found.IsEmpty ? new Rectangle(x, y, 1, 1) : Rectangle.Union(found, new Rectangle(x, y, 1, 1));
			return found;
		}

		[Fact]
		public void TextBalloonAndPictureArePaintedWithTheirSettings()
		{
			using (TestChart t = new TestChart())
			{
				AnnotationText across = new AnnotationText("Across");
				t.List.Add(across);
				across.Font = new Font(FontFamily.GenericSansSerif, 14);
				across.TextColor = Color.Blue;
				across.Left = 60;
				across.Top = 60;
				AnnotationText up = new AnnotationText("Upward");
				t.List.Add(up);
				up.Font = new Font(FontFamily.GenericSansSerif, 14);
				up.TextColor = Color.Blue;
				// Orientation 1 in a tall 40 x 120 box should draw the text upright.
				up.Orientation = 1;
				up.ObjectBounds = new Rectangle(200, 60, 40, 120);

				AnnotationBalloon balloon = new AnnotationBalloon();
				balloon.ObjectBounds = new Rectangle(300, 60, 120, 60);
				balloon.Color = Color.Yellow;
				balloon.TailCorner = BalloonTailCorner.BottomRight;
				t.List.Add(balloon);

				Bitmap image = new Bitmap(10, 10);
				using (Graphics g = Graphics.FromImage(image))
				{
					g.FillRectangle(Brushes.Magenta, 0, 0, 5, 10);
					g.FillRectangle(Brushes.Cyan, 5, 0, 5, 10);
				}
				AnnotationPicture original = new AnnotationPicture(image);
				// A transparent border keeps border pixels out of the colour probes.
				original.Border.Color = Color.Transparent;
				original.ObjectBounds = new Rectangle(60, 250, 10, 10);
				// Setting the picture to itself must leave it drawn as before.
				original.Picture = original.Picture;
				t.List.Add(original);
				AnnotationPicture flipped = new AnnotationPicture(image);
				flipped.Border.Color = Color.Transparent;
				// A negative width mirrors the picture: its box spans x 90..100 and cyan, the
				// right half of the source, shows at the left.
				flipped.ObjectBounds = new Rectangle(100, 250, -10, 10);
				t.List.Add(flipped);
				AnnotationPicture stretched = new AnnotationPicture(image);
				stretched.Border.Color = Color.Transparent;
				stretched.Mode = AnnImageMode.Stretch;
				// Stretched over 40 x 40, x 120..139 shows magenta and x 140..159 cyan.
				stretched.ObjectBounds = new Rectangle(120, 250, 40, 40);
				t.List.Add(stretched);
				AnnotationPicture tiled = new AnnotationPicture(image);
				tiled.Border.Color = Color.Transparent;
				tiled.Mode = AnnImageMode.Tile;
				// Tiled over 40 x 20, the 10 x 10 tiles repeat, so x 190..194 is the magenta half
				// of the second tile and 195..199 its cyan half.
				tiled.ObjectBounds = new Rectangle(180, 250, 40, 20);
				t.List.Add(tiled);

				Bitmap bmp = t.Paint();
				Rectangle ink = InkBounds(bmp, across.ObjectBounds, Color.Blue);
				// Only the aspect of the ink box matters: horizontal text is more than twice as
				// wide as high, upright text the reverse.
				Assert.True(ink.Width > 2 * ink.Height, "horizontal text " + ink);
				ink = InkBounds(bmp, up.ObjectBounds, Color.Blue);
				Assert.True(ink.Height > 2 * ink.Width, "upright text " + ink);
				// The tail at the bottom right takes a strip off the body's right side, not its left.
				AssertColor(Color.Yellow, bmp, 306, 90);
				AssertColor(Color.White, bmp, 414, 70);
				AssertColor(Color.White, bmp, 303, 63);
				// Near the bottom of the body, (350, 115) is expected to be neither full yellow
				// nor white, its red channel between 100 and 160.
				Assert.InRange(bmp.GetPixel(350, 115).R, 100, 160);
				AssertColor(Color.Magenta, bmp, 61, 255);
				AssertColor(Color.Cyan, bmp, 91, 255);
				AssertColor(Color.Magenta, bmp, 125, 270);
				AssertColor(Color.Cyan, bmp, 155, 270);
				AssertColor(Color.Magenta, bmp, 191, 255);
				AssertColor(Color.Cyan, bmp, 196, 255);
			}
		}
	}
}
