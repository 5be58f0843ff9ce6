// Stand-in for the host chart: a plain chart control (a grid with axes from 0 to 100) that loads
// extensions, hands them its paint, mouse and key events, docks their bars, shows its own
// right-click menu with the bars menu, and saves and loads its extensions. The real host is not
// available; this is only what the extension calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DravoTec.NetIEClient.Internal;

namespace DravoTec.NetIEClient
{
	public class Chart : Control, IContainerX, ILinkHost
	{
		/// <summary>The menu whose sub-commands show and hide the bars.</summary>
		public const int BarsMenu = 29478;
		const int ChartMenu = 1;
		const double AxisMin = 0, AxisMax = 100;

		static readonly Color[] palette =
		{
			Color.Black, Color.White, Color.Red, Color.Green, Color.Blue, Color.Yellow, Color.Orange, Color.Purple,
			Color.Gray, Color.LightGray, Color.Cyan, Color.Magenta, Color.Brown, Color.Pink, Color.Navy, Color.Transparent
		};

		readonly CommandCollection commands = new CommandCollection();
		readonly ExtensionCollection extensions;
		readonly ToolTip linkTip = new ToolTip();
		string shownLink;

		public Chart()
		{
			SetStyle(ControlStyles.Selectable | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, true);
			TabStop = true;
			BackColor = Color.White;
			extensions = new ExtensionCollection(this);
			Command bars = new Command(BarsMenu);
			bars.Text = "Toolbars";
			commands.Add(bars);
			commands.menus[ChartMenu] = new int[] { BarsMenu };
		}

		public ExtensionCollection Extensions { get { return extensions; } }
		public CommandCollection Commands { get { return commands; } }

		/// <summary>The area inside the axes.</summary>
		public Rectangle PlotArea
		{
			get { return Rectangle.FromLTRB(50, 40, Math.Max(51, ClientSize.Width - 20), Math.Max(41, ClientSize.Height - 30)); }
		}

		object IContainerX.Window { get { return this; } }

		/// <summary>Maps pixels to axis values and back, linearly over the plot area.</summary>
		public bool SolveAttach(AttachOperation op, ref int x, ref int y, ref double lx, ref double ly)
		{
			Rectangle rc = PlotArea;
			double span = AxisMax - AxisMin;
			if (op == AttachOperation.PixelToLogical)
			{
				lx = AxisMin + (x - rc.Left) * span / rc.Width;
				ly = AxisMax - (y - rc.Top) * span / rc.Height;
				return true;
			}
			if (double.IsNaN(lx) || double.IsNaN(ly) || double.IsInfinity(lx) || double.IsInfinity(ly))
				return false;
			x = rc.Left + (int)Math.Round((lx - AxisMin) * rc.Width / span);
			y = rc.Top + (int)Math.Round((AxisMax - ly) * rc.Height / span);
			return true;
		}

		Font IContainerX.DefaultFont()
		{
			return Font;
		}

		public Color[] GetPaletteColors()
		{
			return (Color[])palette.Clone();
		}

		public void AddBar(IDockableBar bar, bool vertical)
		{
			Control control = (Control)bar;
			control.Dock = vertical ? DockStyle.Left : DockStyle.Top;
			Controls.Add(control);
		}

		public void RemoveBar(IDockableBar bar)
		{
			Controls.Remove((Control)bar);
		}

		/// <summary>Hovering shows the target in a tooltip; clicking opens it, which here prints it.</summary>
		public void NavigateToHyperlink(Link link, bool hover)
		{
			if (!hover)
				Console.WriteLine("Navigate to " + link.Url);
			else if (shownLink != link.Url)
			{
				shownLink = link.Url;
				Point p = PointToClient(MousePosition);
				linkTip.Show(link.Url, this, p.X + 12, p.Y + 16);
			}
		}

		/// <summary>Writes every extension that can be saved.</summary>
		public void Save(Stream stream, FileContents contents, ObjFlags flags)
		{
			PersistStream pers = new PersistStream(stream, true);
			pers.FileContents = contents;
			pers.Flags = flags;
			Exchange(pers, true);
		}

		/// <summary>Reads the extensions' settings back into the extensions of the same names.</summary>
		public void Load(Stream stream)
		{
			Exchange(new PersistStream(stream, false), false);
			Invalidate();
		}

		void Exchange(PersistStream pers, bool saving)
		{
			int contents = (int)pers.FileContents, flags = (int)pers.Flags;
			pers.Serialize("Contents", ref contents, 0);
			pers.Serialize("Flags", ref flags, 0);
			pers.FileContents = (FileContents)contents;
			pers.Flags = (ObjFlags)flags;
			pers.FileVersion = 1;
			string name = "";
			if (saving)
			{
				foreach (IExtensionX ext in extensions)
				{
					if (!(ext is IPersistable))
						continue;
					name = ext.ExtensionInfo.Name;
					pers.Serialize("Extension", ref name);
					((IPersistable)ext).Serialize(true, pers);
				}
				name = "";
				pers.Serialize("Extension", ref name);
				return;
			}
			for (pers.Serialize("Extension", ref name); name.Length > 0; pers.Serialize("Extension", ref name))
			{
				IPersistable ext = extensions.Find(name) as IPersistable;
				if (ext == null)
					throw new InvalidDataException("The chart has no extension " + name + ".");
				ext.Serialize(false, pers);
			}
		}

		bool Dispatch<T>(Func<T, bool> handler) where T : class
		{
			foreach (IExtensionX ext in extensions)
			{
				T target = ext as T;
				if (target != null && handler(target))
					return true;
			}
			return false;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// The Graphics belongs to the paint event, so the wrapper is not disposed.
			IGraphicsEx g = new GraphicsEx(e.Graphics);
			Rectangle rc = PlotArea;
			Dispatch<IPaintX>(x => x.PaintRecalc(g, rc, false));
			if (!Dispatch<IPaintX>(x => x.PaintBackground(g, rc, false, 0, 0)))
				e.Graphics.FillRectangle(Brushes.White, rc);
			Dispatch<IPaintX>(x => x.PaintBefore(g, rc, false, 0, 0));
			for (int i = 0; i <= 10; ++i)
			{
				int x = rc.Left + i * rc.Width / 10, y = rc.Bottom - i * rc.Height / 10;
				string label = (AxisMin + i * (AxisMax - AxisMin) / 10).ToString();
				e.Graphics.DrawLine(Pens.Gainsboro, x, rc.Top, x, rc.Bottom);
				e.Graphics.DrawLine(Pens.Gainsboro, rc.Left, y, rc.Right, y);
				e.Graphics.DrawString(label, Font, Brushes.Black, x - 8, rc.Bottom + 4);
				e.Graphics.DrawString(label, Font, Brushes.Black, rc.Left - 30, y - 7);
			}
			e.Graphics.DrawRectangle(Pens.Black, rc);
			Dispatch<IPaintX>(x => x.PaintAfter(g, rc, false, 0, 0));
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			Focus();
			base.OnMouseDown(e);
			Dispatch<IMouseX>(x => x.MouseDown(e));
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (!Dispatch<IMouseX>(x => x.MouseUp(e)) && e.Button == MouseButtons.Right)
				((ICommandCollection)commands).ShowCommandMenu(null, ChartMenu, this, e.Location, null, CommandMenuFlags.None, null);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (Dispatch<IMouseX>(x => x.MouseMove(e)))
				return;
			Cursor = Cursors.Default;
			if (shownLink != null)
				linkTip.Hide(this);
			shownLink = null;
		}

		protected override bool IsInputKey(Keys keyData)
		{
			return true;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			e.Handled = Dispatch<IKeyboardX>(x => x.KeyDown(e));
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			e.Handled = Dispatch<IKeyboardX>(x => x.KeyUp(e));
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			Dispatch<IKeyboardX>(x => x.SetFocus(true));
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			Dispatch<IKeyboardX>(x => x.SetFocus(false));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				commands.Dispose();
				linkTip.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>The extensions plugged into a chart. Adding attaches one, removing detaches it.</summary>
	public class ExtensionCollection : IEnumerable<IExtensionX>
	{
		readonly Chart chart;
		readonly List<IExtensionX> list = new List<IExtensionX>();

		internal ExtensionCollection(Chart chart)
		{
			this.chart = chart;
		}

		public void Add(IExtensionX ext)
		{
			list.Add(ext);
			ext.Attach(chart);
			ext.InitializeCommands(chart.Commands);
			chart.Invalidate();
		}

		public void Remove(IExtensionX ext)
		{
			if (!list.Remove(ext))
				return;
			ext.Attach(null);
			chart.Invalidate();
		}

		internal IExtensionX Find(string name)
		{
			return list.Find(ext => ext.ExtensionInfo.Name == name);
		}

		public IEnumerator<IExtensionX> GetEnumerator()
		{
			return list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}
}
