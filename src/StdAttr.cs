namespace DravoTec.NetIEClient.Annotation
{
	/// <summary>
	/// The attributes that can be read and set alike on every kind of annotation.
	/// </summary>
	public enum StdAttr
	{
		Color,
		Border,
		BorderColor,
		BorderWidth,
		BorderStyle,
		Attach,
		Link,
		Enable,
		Visible,
		Pattern
	}
}
