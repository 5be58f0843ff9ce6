using System;

namespace DravoTec.NetIEClient.Annotation
{
	/// <summary>
	/// What the user may do with an annotation.
	/// </summary>
	[Flags]
	public enum AnnotationFlags
	{
		/// <summary>The annotation can be moved and resized.</summary>
		Selected = 1,
		/// <summary>The annotation can be deleted.</summary>
		Deletable = 2,
		/// <summary>The annotation can be modified through its context menu.</summary>
		Modifiable = 4,
		/// <summary>
		/// The annotation's colours and the other object commands apply to it; such an annotation
		/// is modifiable, so it keeps its context menu when Lock leaves only this flag.
		/// </summary>
		Color = 8 | Modifiable,
		/// <summary>The annotation's text can be edited in place.</summary>
		Edit = 16
	}
}
