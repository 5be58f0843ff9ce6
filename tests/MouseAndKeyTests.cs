/*
 * Drives the annotations with simulated mouse and key input: drawing with each tool, building a
 * polygon click by click and inserting at the mouse. It also covers selecting, moving and resizing
 * by handles, deleting, and cancelling with Escape. Several tests count the events the extension
 * raises. Others check that a drag shows in ObjectBounds at once but reaches Rectangle only on
 * release, and how resizing a group scales its members.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DravoTec.NetIEClient.Annotation;
using Xunit;

namespace Tests
{
	public class MouseAndKeyTests
	{
		/// <summary>
		/// From and To span a 100 x 60 box.
		/// </summary>
		static readonly Point From = new Point(100, 100), To = new Point(200, 160);

		[Fact]
		public void EachToolDrawsOneObjectOfItsTypeOverTheDrag()
		{
			Type[] types = { typeof(AnnotationRectangle), typeof(AnnotationCircle), typeof(AnnotationArrow), typeof(AnnotationArc),
				typeof(AnnotationPicture), typeof(AnnotationText), typeof(AnnotationBalloon) };
			using (TestChart t = new TestChart())
			{
				List<AnnotationObject> created = new List<AnnotationObject>();
				t.Annotations.ObjectCreated += (s, e) => created.Add(e.Object);
				// With no tool picked, a drag must not create anything.
				t.Drag(From, To);
				Assert.Empty(t.List);
				for (int i = 0; i < types.Length; ++i)
				{
					// The tool commands follow NewRectangle in the order of types, so adding i
					// picks the i-th tool.
					t.Pick(AnnCommandID.NewRectangle + i);
					// The drag passes a middle point; only its ends decide the bounds (100, 100,
					// 100, 60).
					t.Drag(From, new Point(150, 130), To);
					AnnotationObject annObj = t.List[i];
					Assert.IsType(types[i], annObj);
					Assert.Equal(new Rectangle(100, 100, 100, 60), annObj.ObjectBounds);
					Assert.Equal(Color.White, annObj.Color);
					Assert.Equal(Color.Black, annObj.Border.Color);
					Assert.Equal(new object[] { annObj }, TestChart.Items(t.List.Selection));
					Assert.Equal(i + 1, created.Count);
					Assert.Same(annObj, created[i]);
					// Each finished drawing disarms the tool, hence the pick on every pass.
					Assert.Null(t.Annotations.NewObjectType);
				}
			}
		}

		[Fact]
		public void APolygonTakesOneVertexPerClickUntilADoubleClick()
		{
			using (TestChart t = new TestChart())
			{
				int createdCount = 0;
				t.Annotations.ObjectCreated += (s, e) => ++createdCount;
				t.Pick(AnnCommandID.NewPolygon);
				Point[] clicks = { new Point(100, 100), new Point(200, 100), new Point(200, 200), new Point(120, 180) };
				foreach (Point p in clicks)
				{
					t.Chart.MoveTo(new Point(p.X - 5, p.Y - 5));
					t.Click(p);
				}
				// Single clicks only gather vertices; no object exists yet.
				Assert.Equal(0, createdCount);
				// A press with click count 2 on the last vertex ends the polygon without adding
				// that vertex again, so the vertices equal the four clicks.
				t.Chart.Down(clicks[3], MouseButtons.Left, 2);
				t.Chart.Up(clicks[3]);
				AnnotationPolygon polygon = Assert.IsType<AnnotationPolygon>(Assert.Single(TestChart.Items(t.List)));
				Assert.Equal(clicks, polygon.Vertices);
				Assert.Equal(1, createdCount);
				Assert.Null(t.Annotations.NewObjectType);
			}
		}

		[Fact]
		public void InsertAddsA50By50ObjectOfTheCurrentTypeAtTheMouse()
		{
			using (TestChart t = new TestChart())
			{
				// With no object type set, Insert adds nothing.
				t.Chart.Key(Keys.Insert);
				Assert.Empty(t.List);
				t.Annotations.NewObjectType = typeof(AnnotationCircle);
				t.Chart.Key(Keys.Insert);
				// The mouse in chart client coordinates is where the new 50 x 50 circle's top-left
				// must lie.
				Point mouse = t.Chart.PointToClient(Control.MousePosition);
				AnnotationObject circle = t.List[0];
				Assert.Equal(1, t.List.Count);
				Assert.IsType<AnnotationCircle>(circle);
				Assert.Equal(new Rectangle(mouse, new Size(50, 50)), circle.ObjectBounds);
				Assert.Equal(new object[] { circle }, TestChart.Items(t.List.Selection));
			}
		}

		[Fact]
		public void ClicksSelectAndDragsMoveOrResizeTheSelection()
		{
			using (TestChart t = new TestChart())
			{
				AnnotationRectangle a = t.Add(new AnnotationRectangle(), new Rectangle(100, 100, 60, 40), Color.Red);
				AnnotationRectangle b = t.Add(new AnnotationRectangle(), new Rectangle(250, 100, 60, 40), Color.Red);
				int selectionChanges = 0, downs = 0, ups = 0, moves = 0;
				t.Annotations.SelectionChanged += (s, e) => ++selectionChanges;
				t.Annotations.MouseDown += (s, e) => ++downs;
				t.Annotations.MouseUp += (s, e) => ++ups;
				t.Annotations.MouseMove += (s, e) => ++moves;

				// HitTest finds b inside it and returns null in the gap between x 160 and 250.
				Assert.Same(b, t.Annotations.HitTest(280, 120));
				Assert.Null(t.Annotations.HitTest(200, 120));
				t.Click(new Point(130, 120));
				Assert.Equal(new object[] { a }, TestChart.Items(t.List.Selection));
				Assert.True(selectionChanges > 0);
				// Once a is selected, its bottom-right corner pixel (160, 140) paints black.
				Assert.Equal(Color.Black.ToArgb(), t.Paint().GetPixel(160, 140).ToArgb());
				t.Chart.MoveTo(new Point(280, 120));
				t.Annotations.TrySelectAt(280, 120, Keys.Shift);
				t.Chart.Up(new Point(280, 120));
				Assert.Equal(new object[] { a, b }, TestChart.Items(t.List.Selection));

				// The body drag moves both; the outline follows before the release commits it.
				t.Chart.MoveTo(new Point(130, 120));
				t.Chart.Down(new Point(130, 120));
				// The move is (10, 30); ObjectBounds follows at once while Rectangle keeps the old
				// place until release.
				t.Chart.MoveTo(new Point(140, 150));
				Assert.Equal(new Rectangle(110, 130, 60, 40), a.ObjectBounds);
				Assert.Equal(new Rectangle(100, 100, 60, 40), a.Rectangle);
				t.Chart.Up(new Point(140, 150));
				Assert.Equal(new Rectangle(110, 130, 60, 40), a.Rectangle);
				Assert.Equal(new Rectangle(110, 130, 60, 40), a.ObjectBounds);
				// b, also selected, moved by the same offset.
				Assert.Equal(new Rectangle(260, 130, 60, 40), b.ObjectBounds);
				Assert.Equal(Cursors.SizeAll, t.Chart.Cursor);

				t.Click(new Point(200, 300));
				Assert.Empty(t.List.Selection);
				// (140, 150) lies in a at its new place, so a alone is selected.
				t.Click(new Point(140, 150));
				// The bottom-right handle sizes the right and bottom edges.
				t.Chart.MoveTo(new Point(170, 170));
				Assert.Equal(Cursors.SizeNWSE, t.Chart.Cursor);
				// Dragging the corner by (20, 30) grows a from 60 x 40 to 80 x 70 while its
				// top-left stays.
				t.Drag(new Point(170, 170), new Point(190, 200));
				Assert.Equal(new Rectangle(110, 130, 80, 70), a.ObjectBounds);
				Assert.True(downs > 0 && ups > 0 && moves > 0);
			}
		}

		[Fact]
		public void DeleteRemovesTheSelectionAndDoesNothingWithoutOne()
		{
			using (TestChart t = new TestChart())
			{
				AnnotationRectangle a = t.Add(new AnnotationRectangle(), new Rectangle(100, 100, 60, 40), Color.Red);
				t.Add(new AnnotationRectangle(), new Rectangle(250, 100, 60, 40), Color.Red);
				int deleted = 0;
				t.Annotations.SelectionDeleted += (s, e) => ++deleted;
				// With nothing selected, Delete neither removes anything nor raises
				// SelectionDeleted.
				t.Chart.Key(Keys.Delete);
				Assert.Equal(2, t.List.Count);
				Assert.Equal(0, deleted);
				t.Click(new Point(130, 120));
				t.Chart.Key(Keys.Delete);
				Assert.DoesNotContain(a, TestChart.Items(t.List));
				Assert.Single(TestChart.Items(t.List));
				Assert.Empty(t.List.Selection);
				Assert.Equal(1, deleted);
			}
		}

		[Fact]
		public void HandlesReportTheEdgesTheyMoveAndTheirCursor()
		{
			using (TestChart t = new TestChart())
			{
				AnnotationRectangle a = t.Add(new AnnotationRectangle(), new Rectangle(100, 100, 60, 40), Color.Red);
				// An unselected object shows no handles, so even its corner is NoHit.
				Assert.Equal(HitFlag.NoHit, a.HitTest(new Point(100, 100)));
				t.Click(new Point(130, 120));
				// Each handle combines FocusObject, the edges it moves and a small number; both
				// corners of one diagonal give the same number, while other corners and edge
				// midpoints give other numbers.
				Assert.Equal(HitFlag.FocusObject | HitFlag.SizeUp | HitFlag.SizeLeft | (HitFlag)4, a.HitTest(new Point(100, 100)));
				Assert.Equal(HitFlag.FocusObject | HitFlag.SizeUp | (HitFlag)3, a.HitTest(new Point(130, 100)));
				Assert.Equal(HitFlag.FocusObject | HitFlag.SizeUp | HitFlag.SizeRight | (HitFlag)5, a.HitTest(new Point(160, 100)));
				Assert.Equal(HitFlag.FocusObject | HitFlag.SizeLeft | (HitFlag)2, a.HitTest(new Point(100, 120)));
				Assert.Equal(HitFlag.FocusObject | HitFlag.SizeDown | HitFlag.SizeRight | (HitFlag)4, a.HitTest(new Point(160, 140)));
				// Flipped across one axis, the diagonal cursors trade places.
				a.Flip(true);
				Assert.Equal(HitFlag.FocusObject | HitFlag.SizeUp | HitFlag.SizeLeft | (HitFlag)5, a.HitTest(new Point(100, 140)));

				AnnotationArrow arrow = new AnnotationArrow();
				arrow.ObjectBounds = new Rectangle(300, 100, 80, 60);
				t.List.Add(arrow);
				t.List.UpdateSelection(arrow, false, false);
				// The arrow's end handle sits at its bottom-right (380, 160); dragging it by (20,
				// 40) gives 100 x 100.
				t.Drag(new Point(380, 160), new Point(400, 200));
				Assert.Equal(new Rectangle(300, 100, 100, 100), arrow.ObjectBounds);

				AnnotationPolygon polygon = new AnnotationPolygon(new[] { new Point(100, 300), new Point(200, 300), new Point(150, 380) });
				t.List.Add(polygon);
				t.List.UpdateSelection(polygon, false, false);
				// Dragging a polygon vertex moves only that vertex, and the bounds are recomputed
				// from all three.
				t.Drag(new Point(150, 380), new Point(160, 400));
				Assert.Equal(new[] { new Point(100, 300), new Point(200, 300), new Point(160, 400) }, polygon.Vertices);
				Assert.Equal(new Rectangle(100, 300, 100, 100), polygon.ObjectBounds);
			}
		}

		[Fact]
		public void EscapePutsADragBackAndPinnedObjectsStay()
		{
			using (TestChart t = new TestChart())
			{
				AnnotationRectangle a = t.Add(new AnnotationRectangle(), new Rectangle(100, 100, 60, 40), Color.Red);
				t.Click(new Point(130, 120));
				t.Chart.Down(new Point(130, 120));
				t.Chart.MoveTo(new Point(180, 170));
				// Escape during the drag puts a back before the release.
				t.Chart.Key(Keys.Escape);
				t.Chart.Up(new Point(180, 170));
				Assert.Equal(new Rectangle(100, 100, 60, 40), a.ObjectBounds);

				// With moving barred but modifying allowed, a body drag leaves a in place and
				// selected, and the test expects no handle at its corner either.
				a.AllowMove = false;
				a.AllowModify = true;
				t.Drag(new Point(130, 120), new Point(180, 170));
				Assert.Equal(new Rectangle(100, 100, 60, 40), a.ObjectBounds);
				Assert.Equal(new object[] { a }, TestChart.Items(t.List.Selection));
				Assert.Equal(HitFlag.NoHit, a.HitTest(new Point(160, 140)));

				// Escape also drops an object being drawn, so only a remains.
				t.Annotations.NewObjectType = typeof(AnnotationRectangle);
				t.Chart.Down(new Point(300, 300));
				t.Chart.MoveTo(new Point(350, 350));
				t.Chart.Key(Keys.Escape);
				Assert.Equal(new object[] { a }, TestChart.Items(t.List));
			}
		}

		[Fact]
		public void ResizingAGroupScalesItsMembersIntoTheNewBounds()
		{
			using (TestChart t = new TestChart())
			{
				AnnotationRectangle a = t.Add(new AnnotationRectangle(), new Rectangle(100, 100, 50, 50), Color.Red);
				AnnotationRectangle b = t.Add(new AnnotationRectangle(), new Rectangle(200, 100, 50, 50), Color.Red);
				t.List.UpdateSelection(a, false, false);
				t.List.UpdateSelection(b, true, false);
				t.List.GroupSelected();
				AnnotationGroup group = Assert.IsType<AnnotationGroup>(Assert.Single(TestChart.Items(t.List)));
				// The group's bounds span both members: x 100..250, y 100..150.
				Assert.Equal(new Rectangle(100, 100, 150, 50), group.ObjectBounds);
				// Dragging the bottom-right handle from (250, 150) to (400, 200) doubles width and
				// height; b's offset of 100 from the left doubles to 200, so b lands at x 300.
				t.Drag(new Point(250, 150), new Point(400, 200));
				Assert.Equal(new Rectangle(100, 100, 300, 100), group.ObjectBounds);
				Assert.Equal(new Rectangle(100, 100, 100, 100), a.ObjectBounds);
				Assert.Equal(new Rectangle(300, 100, 100, 100), b.ObjectBounds);
				// A member added to the left widens the group and keeps its right edge.
				AnnotationRectangle left = new AnnotationRectangle();
				left.ObjectBounds = new Rectangle(50, 120, 20, 20);
				group.AddAndExpandBounds(left);
				// The new member moves the left edge to 50 while the right edge stays at 400, and
				// its y 120..140 fits the existing height.
				Assert.Equal(new Rectangle(50, 100, 350, 100), group.ObjectBounds);

				// Grouped horizontal lines have no height to scale by.
				AnnotationRectangle c = t.Add(new AnnotationRectangle(), new Rectangle(100, 300, 100, 0), Color.Red);
				AnnotationRectangle d = t.Add(new AnnotationRectangle(), new Rectangle(300, 300, 100, 0), Color.Red);
				t.List.UpdateSelection(c, false, false);
				t.List.UpdateSelection(d, true, false);
				t.List.GroupSelected();
				// The right edge goes from 400 to 500, scaling width 300 to 400 by 4/3: c keeps
				// offset 0 and gets width 133 (133.3 truncated), d's offset 200 becomes 266 and d
				// reaches the new right edge at 500, width 134.
				t.Drag(new Point(400, 300), new Point(500, 300));
				Assert.Equal(new Rectangle(100, 300, 133, 0), c.ObjectBounds);
				Assert.Equal(new Rectangle(366, 300, 134, 0), d.ObjectBounds);
			}
		}
	}
}
