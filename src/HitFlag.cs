using System;

namespace DravoTec.NetIEClient.Annotation
{
	/// <summary>
	/// What lies under the mouse and what a press there does. The low three bits are a cursor
	/// code: 1 move, 2 left-right, 3 up-down, 4 and 5 the two diagonals, 6 cross, 7 text.
	/// </summary>
	[Flags]
	public enum HitFlag
	{
		/// <summary>Nothing is hit.</summary>
		NoHit = 0,
		/// <summary>A line end or vertex; its cursor code is the cross.</summary>
		Border = 6,
		/// <summary>A press moves the selection.</summary>
		Move = 16,
		/// <summary>A press selects the object.</summary>
		Select = 32,
		/// <summary>A grab handle: a drag resizes the object at the edges given by the Size flags.</summary>
		FocusObject = 64,
		/// <summary>The handle belongs to a part of the object, such as a line end or a vertex.</summary>
		FocusSubobject = 128,
		/// <summary>The top edge follows the drag.</summary>
		SizeUp = 256,
		/// <summary>The bottom edge follows the drag.</summary>
		SizeDown = 512,
		/// <summary>The left edge follows the drag.</summary>
		SizeLeft = 1024,
		/// <summary>The right edge follows the drag.</summary>
		SizeRight = 2048,
		/// <summary>The first end's x coordinate.</summary>
		Coord1 = SizeLeft,
		/// <summary>The second end's x coordinate.</summary>
		Coord2 = SizeRight,
		/// <summary>The first end's y coordinate.</summary>
		Coord3 = SizeUp,
		/// <summary>The second end's y coordinate.</summary>
		Coord4 = SizeDown,
		/// <summary>The text area of an editable text: a press on a selected one opens the editor.</summary>
		EditText = 4096 | Select | Modify | 7,
		/// <summary>The object can be modified: a right click opens its context menu.</summary>
		Modify = 16384,
		/// <summary>The object keeps the mouse between clicks, as a polygon does while it is drawn.</summary>
		Capture = 0x8000,
		/// <summary>A polygon vertex, dragged without capturing the mouse.</summary>
		NotCaptureVertex = FocusObject | FocusSubobject | SizeRight | SizeDown | Border
	}
}
