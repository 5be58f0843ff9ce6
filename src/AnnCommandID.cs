namespace DravoTec.NetIEClient.Annotation
{
	/// <summary>
	/// The annotation commands. The order matters: the tools follow FirstCommand in the order of
	/// the toolbar, the attach modes follow Detach in AttachMode order, BringToFront..AttachElastic
	/// and Delete..LoadPicture are the two ranges that a selection enables, and Paste, FillColor and
	/// BorderColor lie outside both.
	/// </summary>
	public enum AnnCommandID
	{
		/// <summary>The tool group; on its own, no drawing tool.</summary>
		FirstCommand = 26081,
		NewRectangle,
		NewCircle,
		NewArrow,
		NewArc,
		NewPicture,
		NewText,
		NewBalloon,
		NewPolygon,
		BringToFront,
		SendToBack,
		Group,
		Ungroup,
		FlipVertical,
		FlipHorizontal,
		RotateRight,
		RotateLeft,
		Lock,
		BorderWidth,
		BorderStyle,
		Detach,
		AttachPoint,
		AttachElastic,
		Delete,
		Cut,
		Copy,
		ChangeFont,
		LoadPicture,
		Paste,
		FillColor,
		BorderColor
	}
}
