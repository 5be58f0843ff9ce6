/*
 * Checks that annotations attached to chart values follow the plot area when the chart form
 * changes size, while loose objects and polygons scale with the chart. It also checks that the
 * attach commands on the context menu record the values under the selection. Resize sets the
 * client size, pumps pending window messages and repaints before any bounds are read.
 */
using System.Drawing;
using System.Windows.Forms;
using DravoTec.NetIEClient.Annotation;
using Xunit;

namespace Tests
{
	/// <summary>
	/// On the 640 x 480 test chart the plot area runs from (50, 40) to (620, 450), so value x lies
	/// at pixel 50 + 5.7x and value y at 40 + 4.1(100 - y); at 1210 x 890 it is twice the size.
	/// </summary>
	public class AttachTests
	{
		static void Resize(TestChart t, Size size)
		{
			t.Form.ClientSize = size;
			Application.DoEvents();
			t.Paint();
		}

		[Fact]
		public void AttachedAnnotationsKeepTheirValuesWhenTheChartChangesSize()
		{
			using (TestChart t = new TestChart())
			{
				t.Paint();
				AnnotationRectangle near = t.Add(new AnnotationRectangle(), new Rectangle(0, 0, 40, 20), Color.Transparent);
				// Near, Near puts the top-left corner at value (20, 80): x = 50 + 5.7 * 20 = 164
				// and y = 40 + 4.1 * 20 = 122.
				near.Attach(StringAlignment.Near, 20, StringAlignment.Near, 80);
				near.Refresh();
				Assert.Equal(new Rectangle(164, 122, 40, 20), near.ObjectBounds);
				AnnotationRectangle far = t.Add(new AnnotationRectangle(), new Rectangle(0, 0, 40, 20), Color.Transparent);
				// Far, Far puts the bottom-right corner there instead, so the 40 x 20 box starts
				// at (124, 102).
				far.Attach(StringAlignment.Far, 20, StringAlignment.Far, 80);
				far.Refresh();
				Assert.Equal(new Rectangle(124, 102, 40, 20), far.ObjectBounds);
				AnnotationRectangle elastic = t.Add(new AnnotationRectangle(), new Rectangle(0, 0, 10, 10), Color.Transparent);
				// The values are left x, top y, right x, bottom y: 10 gives 107, 90 gives 81, 30
				// gives 221 and 70 gives 163.
				elastic.Attach(10, 90, 30, 70);
				elastic.Refresh();
				Assert.Equal(Rectangle.FromLTRB(107, 81, 221, 163), elastic.ObjectBounds);
				AnnotationRectangle loose = t.Add(new AnnotationRectangle(), new Rectangle(100, 300, 50, 40), Color.Transparent);
				AnnotationPolygon polygon = new AnnotationPolygon(new[] { new Point(300, 300), new Point(400, 300), new Point(350, 400) });
				t.List.Add(polygon);

				Resize(t, new Size(1210, 890));
				// At double size the scale doubles but the origin stays at (50, 40): x = 50 + 11.4
				// * 20 = 278 and y = 40 + 8.2 * 20 = 204, and the box doubles to 80 x 40.
				Assert.Equal(new Rectangle(278, 204, 80, 40), near.ObjectBounds);
				Assert.Equal(new Rectangle(198, 164, 80, 40), far.ObjectBounds);
				Assert.Equal(Rectangle.FromLTRB(164, 122, 392, 286), elastic.ObjectBounds);
				Assert.Equal(new Rectangle(200, 600, 100, 80), loose.ObjectBounds);
				Assert.Equal(new[] { new Point(600, 600), new Point(800, 600), new Point(700, 800) }, polygon.Vertices);

				near.Detach();
				Resize(t, new Size(640, 480));
				// Once detached, near scales with the chart back from (278, 204, 80, 40) to half,
				// while far is solved again from its values.
				Assert.Equal(new Rectangle(139, 102, 40, 20), near.ObjectBounds);
				Assert.Equal(new Rectangle(124, 102, 40, 20), far.ObjectBounds);
			}
		}

		[Fact]
		public void TheAttachCommandsTieTheSelectionToTheValuesUnderIt()
		{
			using (TestChart t = new TestChart())
			{
				t.Paint();
				t.Pick(AnnCommandID.NewRectangle);
				t.Drag(new Point(164, 122), new Point(221, 163));
				AnnotationObject rect = t.List[0];
				// The dragged box (164, 122)..(221, 163) gives the elastic values 20, 80, 30, 70
				// of the attach example above.
				t.PickFromMenu(new Point(190, 140), AnnCommandID.AttachElastic);
				Assert.Equal(AttachMode.Elastic, rect.AttachedPosition);
				Assert.Equal(new[] { 20.0, 80.0, 30.0, 70.0 }, rect.AttachValues);
				Assert.True(((ToolStripMenuItem)t.OpenMenu(new Point(190, 140), AnnCommandID.AttachElastic)).Checked);

				// A point attachment solves the aligned point, here the centre.
				t.PickFromMenu(new Point(190, 140), AnnCommandID.AttachPoint);
				// The centre comes from integer halving, 164 + 57 / 2 = 192 and 122 + 41 / 2 =
				// 142, turned back into values of about 24.91 and 75.12.
				Assert.Equal((192 - 50) * 100.0 / 570, rect.AttachValues[0], 9);
				Assert.Equal(100 - (142 - 40) * 100.0 / 410, rect.AttachValues[1], 9);
				t.PickFromMenu(new Point(190, 140), AnnCommandID.Detach);
				Assert.Equal(AttachMode.None, rect.AttachedPosition);
				Assert.Null(rect.AttachValues);
			}
		}
	}
}
