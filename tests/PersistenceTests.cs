/*
 * Round-trips a chart's annotations through an in-memory stream and checks what comes back. The
 * Save helper writes the chart with given contents and flags, then rewinds the stream for the next
 * Load. One test builds one annotation of each kind, plus a group, and saves them. It loads them
 * into a fresh chart with the UI switched off, then compares properties, ownership and a sampled
 * pixel grid. The other tests show two things: contents 0 leaves an existing list in place while
 * still restoring the defaults and the UI switch, and flags 2 produce a shorter stream without a
 * readable "_Build" entry at its start while FileVersion stays as set.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using DravoTec.NetIEClient;
using DravoTec.NetIEClient.Annotation;
using DravoTec.NetIEClient.Internal;
using Xunit;

namespace Tests
{
	public class PersistenceTests
	{
		/// <summary>
		/// Returns the stream rewound to position 0, so a following Load sees the saved bytes
		/// rather than the end of the stream.
		/// </summary>
		static MemoryStream Save(TestChart t, FileContents contents, ObjFlags flags)
		{
			MemoryStream stream = new MemoryStream();
			t.Chart.Save(stream, contents, flags);
			stream.Position = 0;
			return stream;
		}

		[Fact]
		public void AChartSavedAndLoadedGetsTheSameAnnotationsBack()
		{
			MemoryStream stream;
			Bitmap painted;
			// The saving chart has the UI on and the loading chart has it off, so the EnableUI
			// assertion after Load can only pass if the value came from the stream.
			using (TestChart t = new TestChart())
			{
				AnnotationRectangle rect = t.Add(new AnnotationRectangle(), new Rectangle(60, 60, 60, 40), Color.Red);
				rect.Border.Width = 3;
				rect.Border.Style = DashStyle.Dash;
				rect.Pattern = HatchStyle.Cross;
				rect.Link.Url = "http://localhost/rect";
				// The assertions read this back as AttachMode.Point with values 30 and 90; the two
				// alignments passed here are not compared directly.
				t.Add(new AnnotationCircle(), new Rectangle(140, 60, 60, 60), Color.Blue).Attach(StringAlignment.Far, 30, StringAlignment.Near, 90);
				t.Add(new AnnotationArc(), new Rectangle(260, 60, -40, 40), Color.Lime).Attach(40, 90, 50, 80);
				AnnotationArrow arrow = t.Add(new AnnotationArrow(), new Rectangle(60, 150, 100, 30), Color.Transparent);
				arrow.StartCap = new AdjustableArrowCap(7, 4, false);
				AnnotationText text = t.Add(new AnnotationText(), new Rectangle(200, 150, 100, 40), Color.White);
				text.Text = "Saved text";
				text.Font = new Font(FontFamily.GenericSerif, 12, FontStyle.Italic);
				text.TextColor = Color.Navy;
				text.Orientation = 2;
				AnnotationBalloon balloon = t.Add(new AnnotationBalloon(), new Rectangle(320, 150, 120, 60), Color.Yellow);
				balloon.TailCorner = BalloonTailCorner.BottomLeft;
				balloon.Shadow = 5;
				Bitmap image = new Bitmap(12, 8);
				using (Graphics g = Graphics.FromImage(image))
					g.FillRectangle(Brushes.Magenta, 0, 0, 6, 8);
				AnnotationPicture picture = t.Add(new AnnotationPicture(image), new Rectangle(60, 250, 30, 20), Color.White);
				picture.Mode = AnnImageMode.Tile;
				AnnotationPolygon polygon = new AnnotationPolygon(new[] { new Point(200, 250), new Point(260, 250), new Point(230, 300) });
				polygon.Closed = false;
				t.Add(polygon, polygon.ObjectBounds, Color.Orange);
				GraphicsPath ellipse = new GraphicsPath();
				ellipse.AddEllipse(300, 250, 40, 30);
				t.Add(new AnnotationPath(ellipse), new Rectangle(300, 250, 40, 30), Color.Purple);
				// Both members are added first so that Add sets their bounds and colour, then
				// removed and wrapped in a group; the group alone becomes top-level item 9, giving
				// a count of 10 rather than 11.
				AnnotationObject[] members = { t.Add(new AnnotationRectangle(), new Rectangle(400, 250, 20, 20), Color.Brown), t.Add(new AnnotationCircle(), new Rectangle(440, 250, 20, 20), Color.Brown) };
				t.List.Remove(members[0]);
				t.List.Remove(members[1]);
				t.List.Add(new AnnotationGroup(members));
				t.Annotations.DefaultFillColor = Color.Cyan;
				t.Annotations.DefaultBorderColor = Color.Red;
				t.Annotations.ToolBar.Visible = true;
				// Painted before saving, so the pixel comparison after loading shows whether the
				// restored objects draw the same as the originals.
				painted = t.Paint();
				stream = Save(t, (FileContents)512, ObjFlags.None);
			}

			using (TestChart t = new TestChart(false))
			{
				t.Chart.Load(stream);
				Assert.True(t.Annotations.EnableUI);
				Assert.True(t.Annotations.ToolBar.Visible);
				Assert.Equal(Color.Cyan, t.Annotations.DefaultFillColor);
				Assert.Equal(Color.Red, t.Annotations.DefaultBorderColor);
				Assert.Equal(10, t.List.Count);
				AnnotationRectangle rect = (AnnotationRectangle)t.List[0];
				Assert.Equal(new Rectangle(60, 60, 60, 40), rect.ObjectBounds);
				Assert.Equal(3, rect.Border.Width);
				Assert.Equal(DashStyle.Dash, rect.Border.Style);
				Assert.Equal(HatchStyle.Cross, rect.Pattern);
				Assert.Equal("http://localhost/rect", rect.Link.Url);
				Assert.Equal(AttachMode.Point, t.List[1].AttachedPosition);
				Assert.Equal(new[] { 30.0, 90.0 }, t.List[1].AttachValues);
				Assert.Equal(new[] { 40.0, 90.0, 50.0, 80.0 }, t.List[2].AttachValues);
				Assert.Equal(7f, ((AnnotationArrow)t.List[3]).StartCap.Width);
				AnnotationText text = (AnnotationText)t.List[4];
				Assert.Equal("Saved text", text.Text);
				Assert.Equal(FontStyle.Italic, text.Font.Style);
				Assert.Equal(Color.Navy, text.TextColor);
				Assert.Equal(2, text.Orientation);
				AnnotationBalloon balloon = (AnnotationBalloon)t.List[5];
				Assert.Equal(BalloonTailCorner.BottomLeft, balloon.TailCorner);
				Assert.Equal(5, balloon.Shadow);
				Assert.Equal(AnnImageMode.Tile, ((AnnotationPicture)t.List[6]).Mode);
				AnnotationPolygon polygon = (AnnotationPolygon)t.List[7];
				Assert.False(polygon.Closed);
				Assert.Equal(new[] { new Point(200, 250), new Point(260, 250), new Point(230, 300) }, polygon.Vertices);
				Assert.IsType<AnnotationPath>(t.List[8]);
				Assert.Equal(2, ((AnnotationGroup)t.List[9]).List.Count);
				// Each loaded top-level object must point back to the collection that loaded it.
				foreach (AnnotationObject annObj in t.List)
					Assert.Same(t.Annotations, annObj.OwnerCollection);

				Bitmap loaded = t.Paint();
				// Checks every second pixel in each direction, a quarter of the bitmap; both
				// charts fill the same 640x480 client area, so the bitmap sizes match.
				for (int x = 0; x < painted.Width; x += 2)
					for (int y = 0; y < painted.Height; y += 2)
						Assert.True(painted.GetPixel(x, y) == loaded.GetPixel(x, y), "pixel " + x + "," + y);
			}
		}

		[Fact]
		public void WithoutTheListBitTheListStaysAndTheRestIsRead()
		{
			MemoryStream stream;
			using (TestChart t = new TestChart())
			{
				t.Add(new AnnotationRectangle(), new Rectangle(60, 60, 60, 40), Color.Red);
				t.Annotations.DefaultFillColor = Color.Cyan;
				// Contents 0 is used here, unlike the 512 of the round-trip test.
				stream = Save(t, 0, ObjFlags.None);
			}
			using (TestChart t = new TestChart(false))
			{
				// This circle exists before Load and must be the only item afterwards. The default
				// fill colour and EnableUI, which is false in this chart, must still come from the
				// stream.
				AnnotationCircle kept = t.Add(new AnnotationCircle(), new Rectangle(10, 10, 20, 20), Color.Blue);
				t.Chart.Load(stream);
				Assert.Same(kept, Assert.Single(TestChart.Items(t.List)));
				Assert.Equal(Color.Cyan, t.Annotations.DefaultFillColor);
				Assert.True(t.Annotations.EnableUI);
			}
		}

		[Fact]
		public void TheBuildEntryIsSkippedWhenFlag2IsSetAndTheVersionIsPutBack()
		{
			using (TestChart t = new TestChart())
			{
				t.Add(new AnnotationRectangle(), new Rectangle(60, 60, 60, 40), Color.Red);
				MemoryStream with = new MemoryStream(), without = new MemoryStream();
				foreach (MemoryStream stream in new[] { with, without })
				{
					// Both streams are written by Serialize with the same contents and version,
					// differing only in flags: None for the first, 2 for the second.
					PersistStream pers = new PersistStream(stream, true);
					pers.FileContents = (FileContents)512;
					pers.Flags = stream == with ? ObjFlags.None : (ObjFlags)2;
					pers.FileVersion = 7;
					((IPersistable)t.Annotations).Serialize(true, pers);
					// The version set before writing is still 7 afterwards, for either flag value.
					Assert.Equal(7, pers.FileVersion);
				}
				// The flags-2 stream is shorter, so at least one entry is left out of it.
				Assert.True(with.Length > without.Length);
				without.Position = 0;
				PersistStream reader = new PersistStream(without, false);
				reader.FileContents = (FileContents)512;
				reader.Flags = (ObjFlags)2;
				int build = -1;
				// Asking for a "_Build" entry at the start of the flags-2 stream throws
				// InvalidDataException.
				Assert.Throws<InvalidDataException>(() => reader.Serialize("_Build", ref build, 0));

				using (TestChart u = new TestChart())
				{
					// A full save and load through the chart with flags 2 still restores the
					// rectangle's bounds, so leaving that entry out does not stop loading.
					u.Chart.Load(Save(t, (FileContents)512, (ObjFlags)2));
					Assert.Equal(new Rectangle(60, 60, 60, 40), u.List[0].ObjectBounds);
				}
			}
		}
	}
}
