// Stand-in for the host chart: the interfaces through which the chart control talks to the
// extensions plugged into it. The real host is not available; this is only what the extension calls.
using System.Drawing;
using System.Windows.Forms;

namespace DravoTec.NetIEClient.Internal
{
	/// <summary>Direction of a conversion between pixels and axis values.</summary>
	public enum AttachOperation
	{
		PixelToLogical,
		LogicalToPixel
	}

	/// <summary>What an extension sees of the chart it is attached to.</summary>
	public interface IContainerX
	{
		object Window { get; }
		CommandCollection Commands { get; }
		void Invalidate(Rectangle rc);
		bool SolveAttach(AttachOperation op, ref int x, ref int y, ref double lx, ref double ly);
		Font DefaultFont();
		Color[] GetPaletteColors();
		void AddBar(IDockableBar bar, bool vertical);
		void RemoveBar(IDockableBar bar);
		void NavigateToHyperlink(Link link, bool hover);
	}

	/// <summary>Name and version an extension reports to the chart.</summary>
	public class ExtensionInfo
	{
		public string Name;
		public int Version;
	}

	/// <summary>A chart extension. Attach(null) detaches it.</summary>
	public interface IExtensionX
	{
		bool Attach(IContainerX container);
		ExtensionInfo ExtensionInfo { get; }
		IUIObject GetUIObjectFromString(string[] probs);
		bool InitializeCommands(CommandCollection commands);
	}

	/// <summary>Paint hooks; an extension returning true stops the rest of that step.</summary>
	public interface IPaintX
	{
		bool PaintBackground(IGraphicsEx g, Rectangle rc, bool invert, int yAxis, int xAxis);
		bool PaintBefore(IGraphicsEx g, Rectangle rc, bool invert, int yAxis, int xAxis);
		bool PaintAfter(IGraphicsEx g, Rectangle rc, bool invert, int yAxis, int xAxis);
		bool PaintRecalc(IGraphicsEx g, Rectangle rc, bool invert);
	}

	/// <summary>Mouse hooks; an extension returning true has handled the event.</summary>
	public interface IMouseX
	{
		bool MouseDown(MouseEventArgs e);
		bool MouseUp(MouseEventArgs e);
		bool MouseMove(MouseEventArgs e);
	}

	/// <summary>Keyboard hooks; an extension returning true has handled the event.</summary>
	public interface IKeyboardX
	{
		bool KeyDown(KeyEventArgs e);
		bool KeyUp(KeyEventArgs e);
		bool SetFocus(bool hasFocus);
	}
}
