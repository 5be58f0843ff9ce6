// Stand-in for the host chart: hyperlinks and the UI-object interfaces by which the chart asks an
// extension about what is under the mouse. The real host is not available; this is only what the
// extension calls.
namespace DravoTec.NetIEClient
{
	/// <summary>A hyperlink on a chart element. Url is its target.</summary>
	public class Link : Internal.ILink, Internal.IPersistable
	{
		object owner;
		Internal.ILinkHost host;

		public string Url { get; set; }

		/// <summary>A postback link reports the click to its owner instead of opening a target.</summary>
		public bool PostBack { get; set; }

		/// <summary>The element the link belongs to and the host that navigates it.</summary>
		public void Init(object owner, Internal.ILinkHost host)
		{
			this.owner = owner;
			this.host = host;
		}

		bool Internal.ILink.IsEmpty
		{
			get { return string.IsNullOrEmpty(Url) && !PostBack; }
		}

		public override string ToString()
		{
			return Url;
		}

		void Internal.IPersistable.Serialize(bool saving, Internal.IPersistBase pers)
		{
			string url = Url;
			bool postBack = PostBack;
			pers.Serialize("Url", ref url);
			pers.Serialize("PostBack", ref postBack, false);
			Url = url;
			PostBack = postBack;
		}
	}
}

namespace DravoTec.NetIEClient.Internal
{
	public interface ILink
	{
		bool IsEmpty { get; }
	}

	/// <summary>Implemented by the host that navigates links.</summary>
	public interface ILinkHost
	{
	}

	public enum HitType
	{
		Annotation
	}

	public enum UIValue
	{
		Link,
		SerializableObject
	}

	public enum UIString
	{
		ContextData
	}

	/// <summary>Something the chart can find under the mouse.</summary>
	public interface IHitTestElement
	{
		HitType HitType { get; }
		object ContextData { get; }
	}

	/// <summary>A chart element that answers the host's questions about itself.</summary>
	public interface IUIObject : IHitTestElement
	{
		object GetValue(UIValue ui);
		int GetCommandMenu();
		string GetString(UIString ui);
		bool MouseTrack(int x, int y);
		void OnCommandEvent(object sender, CommandsEventArgs ev, ref bool handled);
	}
}
