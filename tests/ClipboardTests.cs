/*
 * Checks copying, cutting and pasting annotation objects through the Ctrl key shortcuts and
 * through the context menu commands, and that paste ignores clipboard data in any other format.
 */
using System.Drawing;
using System.Windows.Forms;
using DravoTec.NetIEClient.Annotation;
using Xunit;

namespace Tests
{
	public class ClipboardTests
	{
		[Fact]
		public void CopyAndPasteAddEqualObjectsSelectedInPlace()
		{
			using (TestChart t = new TestChart())
			{
				t.Pick(AnnCommandID.NewBalloon);
				t.Drag(new Point(100, 100), new Point(220, 160));
				AnnotationBalloon balloon = (AnnotationBalloon)t.List[0];
				balloon.Text = "Copied";
				balloon.TailCorner = BalloonTailCorner.BottomLeft;
				balloon.Color = Color.Yellow;
				AnnotationPolygon polygon = new AnnotationPolygon(new[] { new Point(300, 100), new Point(400, 120), new Point(330, 200) });
				// Objects added from code lack flags that the commands need, so the polygon
				// borrows the balloon's flags in order to be copied.
				polygon.AllowFlags = balloon.AllowFlags;
				t.List.Add(polygon);
				// Passing true adds the polygon to the selection the balloon got when it was
				// drawn, so both are copied.
				t.List.UpdateSelection(polygon, true, false);

				t.Chart.Key(Keys.Control | Keys.C);
				t.Chart.Key(Keys.Control | Keys.V);
				// The copies are appended after the originals in selection order and become the
				// new selection, with the same bounds, so they lie exactly on top of them.
				Assert.Equal(4, t.List.Count);
				AnnotationBalloon balloonCopy = Assert.IsType<AnnotationBalloon>(t.List[2]);
				AnnotationPolygon polygonCopy = Assert.IsType<AnnotationPolygon>(t.List[3]);
				Assert.Equal(new object[] { balloonCopy, polygonCopy }, TestChart.Items(t.List.Selection));
				Assert.Equal(balloon.ObjectBounds, balloonCopy.ObjectBounds);
				Assert.Equal("Copied", balloonCopy.Text);
				Assert.Equal(BalloonTailCorner.BottomLeft, balloonCopy.TailCorner);
				Assert.Equal(Color.Yellow, balloonCopy.Color);
				Assert.Equal(polygon.Vertices, polygonCopy.Vertices);

				t.Chart.Key(Keys.Control | Keys.V);
				Assert.Equal(6, t.List.Count);
				// The second paste added two more copies; the cut removes the two selected ones
				// and leaves nothing selected.
				t.Chart.Key(Keys.Control | Keys.X);
				Assert.Equal(4, t.List.Count);
				Assert.Empty(t.List.Selection);

				// The commands do the same; Paste is enabled once something was copied.
				t.Click(new Point(120, 110));
				t.PickFromMenu(new Point(120, 110), AnnCommandID.Copy);
				Assert.True(t.Annotations.Commands[(int)AnnCommandID.Paste].Enabled);
				t.PickFromMenu(new Point(120, 110), AnnCommandID.Paste);
				Assert.Equal(5, t.List.Count);
				t.PickFromMenu(new Point(120, 110), AnnCommandID.Cut);
				Assert.Equal(4, t.List.Count);
			}
		}

		[Fact]
		public void PastingWithNothingOfOursOnTheClipboardDoesNothing()
		{
			using (TestChart t = new TestChart())
			{
				t.Pick(AnnCommandID.NewRectangle);
				t.Drag(new Point(100, 100), new Point(220, 160));
				// Only plain text is on the clipboard, so both the key and the menu paste find
				// nothing in their own format and the Paste command stays disabled.
				Clipboard.SetDataObject(new DataObject(DataFormats.Text, "plain text"));
				t.Chart.Key(Keys.Control | Keys.V);
				t.PickFromMenu(new Point(120, 110), AnnCommandID.Paste);
				Assert.Equal(1, t.List.Count);
				Assert.False(t.Annotations.Commands[(int)AnnCommandID.Paste].Enabled);
			}
		}
	}
}
