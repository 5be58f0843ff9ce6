using System;
using System.Drawing;
using System.Windows.Forms;
using DravoTec.NetIEClient;
using DravoTec.NetIEClient.Annotation;
using Xunit;

// The tests share one display, clipboard and message loop.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// A shown form holding a chart with an Annotations attached, as the example sets it up, with
	/// the chart's mouse and key events raised as the user's would be.
	/// </summary>
	sealed class TestChart : IDisposable
	{
		public readonly Form Form = new Form();
		public readonly DrivenChart Chart = new DrivenChart();
		public readonly Annotations Annotations = new Annotations();

		public TestChart(bool enableUI = true)
		{
			Form.ClientSize = new Size(640, 480);
			Chart.Dock = DockStyle.Fill;
			Form.Controls.Add(Chart);
			Annotations.EnableUI = enableUI;
			Annotations.Chart = Chart;
			Form.Show();
			Application.DoEvents();
		}

		public AnnotationList List { get { return Annotations.List; } }

		public T Add<T>(T annObj, Rectangle bounds, Color fill) where T : AnnotationObject
		{
			List.Add(annObj);
			annObj.ObjectBounds = bounds;
			annObj.Color = fill;
			return annObj;
		}

		public Bitmap Paint()
		{
			Bitmap bmp = new Bitmap(Chart.Width, Chart.Height);
			Chart.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
			return bmp;
		}

		/// <summary>Presses at the first point, moves through the others and releases at the last.</summary>
		public void Drag(params Point[] points)
		{
			Chart.MoveTo(points[0]);
			Chart.Down(points[0]);
			foreach (Point p in points)
				Chart.MoveTo(p);
			Chart.Up(points[points.Length - 1]);
		}

		public void Click(Point p, MouseButtons button = MouseButtons.Left)
		{
			Chart.MoveTo(p);
			Chart.Down(p, button);
			Chart.Up(p, button);
		}

		/// <summary>Picks a command as the user would on the toolbar or menu, by its id.</summary>
		public void Pick(AnnCommandID id, int n = -1)
		{
			ToolStripItem item = FindItem(Annotations.ToolBar.Items, (int)id);
			if (n >= 0)
				((ToolStripDropDownItem)item).DropDownItems[n].PerformClick();
			else
				item.PerformClick();
		}

		/// <summary>Right-clicks p and picks a command of the context menu, or item n of its drop-down.</summary>
		public ToolStripMenuItem PickFromMenu(Point p, AnnCommandID id, int n = -1)
		{
			ToolStripMenuItem item = (ToolStripMenuItem)OpenMenu(p, id);
			if (n >= 0)
				item.DropDownItems[n].PerformClick();
			else
				item.PerformClick();
			return item;
		}

		public ToolStripItem OpenMenu(Point p, AnnCommandID id)
		{
			Click(p, MouseButtons.Right);
			return FindItem(Annotations.Commands.ShownMenu.Items, (int)id);
		}

		public static object[] Items(System.Collections.IEnumerable list)
		{
			return new System.Collections.ArrayList((System.Collections.ICollection)list).ToArray();
		}

		public static ToolStripItem FindItem(ToolStripItemCollection items, int id)
		{
			foreach (ToolStripItem item in items)
			{
				Command cmd = item.Tag as Command;
				if (cmd != null && cmd.Id == id)
					return item;
			}
			return null;
		}

		public void Dispose()
		{
			Annotations.Chart = null;
			Annotations.Dispose();
			Form.Dispose();
		}
	}

	/// <summary>The stand-in chart with its input events raised from the test.</summary>
	sealed class DrivenChart : Chart
	{
		public void Down(Point p, MouseButtons button = MouseButtons.Left, int clicks = 1)
		{
			OnMouseDown(new MouseEventArgs(button, clicks, p.X, p.Y, 0));
		}

		public void Up(Point p, MouseButtons button = MouseButtons.Left)
		{
			OnMouseUp(new MouseEventArgs(button, 1, p.X, p.Y, 0));
		}

		public void MoveTo(Point p)
		{
			OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0));
		}

		public void Key(Keys keyData)
		{
			OnKeyDown(new KeyEventArgs(keyData));
		}
	}
}
