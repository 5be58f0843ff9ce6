/*
 * Drives text editing and links through simulated mouse input on a TestChart. Editor finds the
 * in-place TextBox by scanning the chart's child controls and returns null when none is open. The
 * first test creates a balloon from the toolbar. It then opens and closes the editor by clicks, by
 * setting Active, and by detaching the chart, and checks that restoring from a zoom clears the
 * font. The second test runs with the UI off and redirects Console.Out to capture what a link
 * click writes. It also checks the hover cursors and the string-based lookup of annotations.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DravoTec.NetIEClient.Annotation;
using DravoTec.NetIEClient.Internal;
using Xunit;

namespace Tests
{
	public class TextAndLinkTests
	{
		static TextBox Editor(TestChart t)
		{
			foreach (Control control in t.Chart.Controls)
			{
				TextBox box = control as TextBox;
				if (box != null)
					return box;
			}
			return null;
		}

		[Fact]
		public void APressOnASelectedTextOpensTheEditorAndAClickElsewhereKeepsTheText()
		{
			using (TestChart t = new TestChart())
			{
				t.Pick(AnnCommandID.NewBalloon);
				t.Drag(new Point(100, 100), new Point(260, 180));
				AnnotationText balloon = (AnnotationText)t.List[0];
				Assert.Null(Editor(t));
				// No editor exists right after drawing; this click inside the balloon activates it
				// and opens the editor pre-filled with "Text".
				t.Click(new Point(180, 140));
				Assert.True(balloon.Active);
				TextBox editor = Editor(t);
				Assert.Equal("Text", editor.Text);
				editor.Text = "Edited in place";
				// Clicking empty space deactivates the balloon, removes the editor and keeps the
				// edited text.
				t.Click(new Point(400, 300));
				Assert.False(balloon.Active);
				Assert.Null(Editor(t));
				Assert.Equal("Edited in place", balloon.Text);

				balloon.Active = true;
				Editor(t).Text = "From code";
				balloon.Active = false;
				Assert.Equal("From code", balloon.Text);

				// An undone zoom gives the label back the default font.
				balloon.ApplyZoom(new Point(100, 100), new Point(200, 200));
				Assert.NotNull(balloon.Font);
				balloon.RestoreBounds();
				Assert.Null(balloon.Font);

				// Letting the chart go closes an open editor.
				balloon.Active = true;
				t.Annotations.Chart = null;
				Assert.False(balloon.Active);
				Assert.Null(Editor(t));
			}
		}

		[Fact]
		public void WithoutTheUIALinkShowsOnHoverAndOpensOnClick()
		{
			using (TestChart t = new TestChart(false))
			{
				AnnotationRectangle linked = new AnnotationRectangle();
				linked.ObjectBounds = new Rectangle(100, 100, 60, 40);
				linked.Color = Color.Red;
				linked.Link.Url = "http://localhost/target";
				t.List.Add(linked);
				AnnotationRectangle plain = new AnnotationRectangle();
				plain.ObjectBounds = new Rectangle(300, 100, 60, 40);
				plain.Color = Color.Red;
				t.List.Add(plain);
				StringWriter output = new StringWriter();
				// Console.Out is put back in the finally block, so a failing assertion does not
				// leave later tests writing into this StringWriter.
				TextWriter saved = System.Console.Out;
				System.Console.SetOut(output);
				try
				{
					t.Chart.MoveTo(new Point(330, 120));
					Assert.Equal(Cursors.Default, t.Chart.Cursor);
					t.Click(new Point(330, 120));
					t.Chart.MoveTo(new Point(130, 120));
					Assert.Equal(Cursors.Hand, t.Chart.Cursor);
					Assert.Equal("", output.ToString());
					t.Click(new Point(130, 120));
				}
				finally
				{
					System.Console.SetOut(saved);
				}
				Assert.Equal("Navigate to http://localhost/target", output.ToString().Trim());

				t.Paint();
				// After painting, the string "1" resolves to the second list entry, and the first
				// entry reports "0" as its context data.
				IUIObject second = ((IExtensionX)t.Annotations).GetUIObjectFromString(new[] { "1" });
				Assert.Same(plain, second);
				Assert.Equal("0", ((IUIObject)linked).GetString(UIString.ContextData));
			}
		}
	}
}
