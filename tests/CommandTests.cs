/*
 * Drives the annotation commands, picked from the toolbar or the right-click menu. It checks their
 * effect on the selected objects, the list order and the default colours, and on which menu items
 * are enabled and checked. Draw creates an object with a tool drag and returns the last list
 * entry, where a new object lands. SelectAlso shift-selects to extend the selection. The last test
 * shows the InternalCommand event seeing each command first and able to stop it.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DravoTec.NetIEClient;
using DravoTec.NetIEClient.Annotation;
using Xunit;

namespace Tests
{
	public class CommandTests
	{
		/// <summary>
		/// Drags from the rectangle's top-left to its bottom-right corner; the new object is left
		/// last in the list and selected.
		/// </summary>
		static AnnotationObject Draw(TestChart t, AnnCommandID tool, Rectangle r)
		{
			t.Pick(tool);
			t.Drag(r.Location, new Point(r.Right, r.Bottom));
			return t.List[t.List.Count - 1];
		}

		/// <summary>
		/// Moves the mouse first, selects with Shift so the object is added rather than replacing
		/// the selection, then releases over the same spot.
		/// </summary>
		static void SelectAlso(TestChart t, Point p)
		{
			t.Chart.MoveTo(p);
			t.Annotations.TrySelectAt(p.X, p.Y, Keys.Shift);
			t.Chart.Up(p);
		}

		[Fact]
		public void StyleCommandsSetTheSelectionOrTheDefaultColours()
		{
			using (TestChart t = new TestChart())
			{
				Color[] palette = ((DravoTec.NetIEClient.Internal.IContainerX)t.Chart).GetPaletteColors();
				// With nothing selected, a palette pick sets the default fill, which the next
				// drawn rectangle takes.
				t.Pick(AnnCommandID.FillColor, 2);
				Assert.Equal(palette[2], t.Annotations.DefaultFillColor);
				AnnotationObject rect = Draw(t, AnnCommandID.NewRectangle, new Rectangle(100, 100, 80, 60));
				Assert.Equal(palette[2], rect.Color);
				// The new rectangle is still selected, so the border pick changes only it and the
				// default border stays black.
				t.Pick(AnnCommandID.BorderColor, 4);
				Assert.Equal(palette[4], rect.Border.Color);
				Assert.Equal(Color.Black, t.Annotations.DefaultBorderColor);

				Point inside = new Point(140, 130);
				// Width sub-items count from width 1, so index 2 means width 3; the context menu
				// test reads index 3 back for width 4.
				t.PickFromMenu(inside, AnnCommandID.BorderWidth, 2);
				Assert.Equal(3, rect.Border.Width);
				t.PickFromMenu(inside, AnnCommandID.BorderStyle, 1);
				Assert.Equal(DashStyle.Dash, rect.Border.Style);

				// Lock clears AllowMove and shows as checked; a second pick undoes both.
				t.PickFromMenu(inside, AnnCommandID.Lock);
				Assert.False(rect.AllowMove);
				Assert.True(((ToolStripMenuItem)t.OpenMenu(inside, AnnCommandID.Lock)).Checked);
				t.PickFromMenu(inside, AnnCommandID.Lock);
				Assert.True(rect.AllowMove);
			}
		}

		[Fact]
		public void ArrangeCommandsReorderGroupAndTurnTheSelectionInPlace()
		{
			using (TestChart t = new TestChart())
			{
				AnnotationObject a = Draw(t, AnnCommandID.NewRectangle, new Rectangle(100, 100, 80, 60));
				AnnotationObject b = Draw(t, AnnCommandID.NewCircle, new Rectangle(150, 130, 80, 60));
				// (110, 110) lies only in the rectangle, so a alone is selected; the list runs
				// back to front, so bringing a forward moves it to the end.
				t.Click(new Point(110, 110));
				t.Pick(AnnCommandID.BringToFront);
				Assert.Equal(new object[] { b, a }, TestChart.Items(t.List));
				t.Pick(AnnCommandID.SendToBack);
				Assert.Equal(new object[] { a, b }, TestChart.Items(t.List));

				// (220, 160) lies in the circle but right of the rectangle's edge at 180.
				SelectAlso(t, new Point(220, 160));
				t.Pick(AnnCommandID.Group);
				AnnotationGroup group = Assert.IsType<AnnotationGroup>(Assert.Single(TestChart.Items(t.List)));
				Assert.Equal(new object[] { group }, TestChart.Items(t.List.Selection));
				// Ungrouping restores the members in their old order and selects both.
				t.Pick(AnnCommandID.Ungroup);
				Assert.Equal(new object[] { a, b }, TestChart.Items(t.List));
				Assert.Equal(new object[] { a, b }, TestChart.Items(t.List.Selection));

				t.Click(new Point(300, 300));
				t.Click(new Point(110, 110));
				// FlipVertical swaps the left and right edges, leaving a box of negative width
				// over the same area.
				t.Pick(AnnCommandID.FlipVertical);
				Assert.Equal(Rectangle.FromLTRB(180, 100, 100, 160), a.ObjectBounds);
				t.Pick(AnnCommandID.FlipVertical);
				// A quarter turn keeps the centre (140, 130) and swaps the 80 x 60 size, giving
				// left 140 - 30 = 110 and top 130 - 40 = 90.
				t.Pick(AnnCommandID.RotateRight);
				Assert.Equal(new Rectangle(110, 90, 60, 80), new Rectangle(a.Left, a.Top, a.Width, a.Height));
				t.Pick(AnnCommandID.RotateLeft);
				Assert.Equal(new Rectangle(100, 100, 80, 60), a.ObjectBounds);
			}
		}

		[Fact]
		public void APolygonFlipsInPlaceAloneAndInsideAGroup()
		{
			using (TestChart t = new TestChart())
			{
				AnnotationPolygon polygon = new AnnotationPolygon(new[] { new Point(100, 100), new Point(200, 100), new Point(120, 180) });
				t.List.Add(polygon);
				// Flips about the middle of the bounds: x 100..200 maps x to 300 - x, so 120
				// becomes 180; the vertical flip maps y over 100..180 to 280 - y.
				polygon.Flip(false);
				Assert.Equal(new[] { new Point(200, 100), new Point(100, 100), new Point(180, 180) }, polygon.Vertices);
				polygon.Flip(true);
				Assert.Equal(new[] { new Point(200, 180), new Point(100, 180), new Point(180, 100) }, polygon.Vertices);

				AnnotationRectangle rect = new AnnotationRectangle();
				rect.ObjectBounds = new Rectangle(250, 100, 50, 50);
				t.List.Add(rect);
				t.List.UpdateSelection(polygon, false, false);
				t.List.UpdateSelection(rect, true, false);
				t.List.GroupSelected();
				AnnotationGroup group = (AnnotationGroup)t.List[0];
				// Inside a group the flip uses the group's box, x 100..300, so x maps to 400 - x
				// and the rectangle's 250..300 lands at 100..150.
				group.Flip(false);
				Assert.Equal(new[] { new Point(200, 180), new Point(300, 180), new Point(220, 100) }, polygon.Vertices);
				Assert.Equal(new Rectangle(100, 100, 50, 50), rect.ObjectBounds);
			}
		}

		[Fact]
		public void TurningMovesTextOrientationAndBalloonTail()
		{
			using (TestChart t = new TestChart())
			{
				AnnotationBalloon balloon = new AnnotationBalloon();
				balloon.ObjectBounds = new Rectangle(100, 100, 120, 60);
				t.List.Add(balloon);
				// Turning right sets orientation 3 and carries the tail corner with it; each flip
				// then mirrors the tail across its axis.
				balloon.Rotate(true);
				Assert.Equal(3, balloon.Orientation);
				Assert.Equal(BalloonTailCorner.TopRight, balloon.TailCorner);
				balloon.Flip(true);
				Assert.Equal(BalloonTailCorner.BottomRight, balloon.TailCorner);
				balloon.Flip(false);
				Assert.Equal(BalloonTailCorner.BottomLeft, balloon.TailCorner);
				balloon.Rotate(false);
				Assert.Equal(0, balloon.Orientation);
				Assert.Equal(BalloonTailCorner.BottomRight, balloon.TailCorner);

				AnnotationPolygon polygon = new AnnotationPolygon(new[] { new Point(100, 100), new Point(200, 100), new Point(120, 180) });
				t.List.Add(polygon);
				// Each vertex turns a quarter about the box centre (150, 140), an offset (dx, dy)
				// becoming (-dy, dx): (100, 100), offset (-50, -40), goes to (190, 90).
				polygon.Rotate(true);
				Assert.Equal(new[] { new Point(190, 90), new Point(190, 190), new Point(110, 110) }, polygon.Vertices);
				Assert.Equal(new Rectangle(110, 90, 80, 100), polygon.ObjectBounds);
			}
		}

		[Fact]
		public void TheContextMenuShowsTheStatesOfTheSelection()
		{
			using (TestChart t = new TestChart())
			{
				AnnotationObject rect = Draw(t, AnnCommandID.NewRectangle, new Rectangle(100, 100, 80, 60));
				AnnotationObject text = Draw(t, AnnCommandID.NewText, new Rectangle(300, 100, 80, 60));
				AnnotationObject picture = Draw(t, AnnCommandID.NewPicture, new Rectangle(100, 300, 80, 60));
				// After each drawing the toolbar's first button is checked again.
				Assert.True(t.Annotations.ToolBar.Items[0].Enabled);
				Assert.True(((ToolStripButton)t.Annotations.ToolBar.Items[0]).Checked);

				rect.Border.Width = 4;
				// The menu is opened over the rectangle and Lock only serves to reach the menu's
				// items.
				ToolStripItemCollection menu = t.OpenMenu(new Point(140, 130), AnnCommandID.Lock).Owner.Items;
				// For one plain rectangle there is nothing to group or ungroup, no font and no
				// picture, and Detach is checked as it is not attached.
				Assert.False(TestChart.FindItem(menu, (int)AnnCommandID.Group).Enabled);
				Assert.False(TestChart.FindItem(menu, (int)AnnCommandID.Ungroup).Enabled);
				Assert.False(TestChart.FindItem(menu, (int)AnnCommandID.ChangeFont).Enabled);
				Assert.False(TestChart.FindItem(menu, (int)AnnCommandID.LoadPicture).Enabled);
				Assert.True(((ToolStripMenuItem)TestChart.FindItem(menu, (int)AnnCommandID.Detach)).Checked);
				Assert.Equal(3, t.Annotations.Commands[(int)AnnCommandID.BorderWidth].SubCommands.SelectedIndex);
				Assert.True(TestChart.FindItem(t.OpenMenu(new Point(340, 130), AnnCommandID.Lock).Owner.Items, (int)AnnCommandID.ChangeFont).Enabled);
				Assert.True(TestChart.FindItem(t.OpenMenu(new Point(140, 330), AnnCommandID.Lock).Owner.Items, (int)AnnCommandID.LoadPicture).Enabled);

				// The last menu left the picture selected; adding the rectangle makes two objects,
				// which enables Group.
				SelectAlso(t, new Point(140, 130));
				menu = t.OpenMenu(new Point(140, 130), AnnCommandID.Lock).Owner.Items;
				Assert.True(TestChart.FindItem(menu, (int)AnnCommandID.Group).Enabled);
				t.PickFromMenu(new Point(140, 130), AnnCommandID.Group);
				menu = t.OpenMenu(new Point(140, 130), AnnCommandID.Lock).Owner.Items;
				Assert.True(TestChart.FindItem(menu, (int)AnnCommandID.Ungroup).Enabled);

				// An object added from code lacks the Color flag, which disables the object commands.
				AnnotationRectangle plain = new AnnotationRectangle();
				plain.ObjectBounds = new Rectangle(400, 300, 50, 50);
				t.List.Add(plain);
				t.List.UpdateSelection(plain, false, false);
				t.Annotations.NewObjectType = null;
				Assert.False(t.Annotations.Commands[(int)AnnCommandID.Delete].Enabled);
				Assert.False(t.Annotations.Commands[(int)AnnCommandID.FillColor].Enabled);
			}
		}

		[Fact]
		public void InternalCommandComesFirstAndHandledStopsTheCommand()
		{
			using (TestChart t = new TestChart())
			{
				AnnotationObject rect = Draw(t, AnnCommandID.NewRectangle, new Rectangle(100, 100, 80, 60));
				// The handler records each command ID and marks only Delete as handled.
				int seen = 0;
				t.Annotations.InternalCommand += (s, e) =>
				{
					seen = e.ID;
					e.Handled = e.ID == (int)AnnCommandID.Delete;
				};
				t.PickFromMenu(new Point(140, 130), AnnCommandID.Delete);
				Assert.Equal((int)AnnCommandID.Delete, seen);
				// The handled Delete left the rectangle in place; the other commands are still
				// reported, and NewCircle still arms its button.
				Assert.Same(rect, t.List[0]);
				t.PickFromMenu(new Point(140, 130), AnnCommandID.AttachPoint);
				Assert.Equal((int)AnnCommandID.AttachPoint, seen);
				t.Pick(AnnCommandID.NewCircle);
				Assert.Equal((int)AnnCommandID.NewCircle, seen);
				Assert.True(((ToolStripButton)TestChart.FindItem(t.Annotations.ToolBar.Items, (int)AnnCommandID.NewCircle)).Checked);
				Assert.False(((ToolStripButton)t.Annotations.ToolBar.Items[0]).Checked);
			}
		}
	}
}
