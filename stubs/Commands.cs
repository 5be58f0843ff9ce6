// Stand-in for the host chart: its commands, which the toolbars and context menus show and which
// raise CommandEvent when the user picks one. The real host is not available; this is only what
// the extension calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using DravoTec.NetIEClient.Internal;

namespace DravoTec.NetIEClient
{
	public enum CommandStyles
	{
		Push,
		CheckBox
	}

	/// <summary>The ids under a command, and which of its items is selected (-1 for none).</summary>
	public class SubCommandCollection : List<int>
	{
		public SubCommandCollection()
		{
			SelectedIndex = -1;
		}

		public int SelectedIndex { get; set; }
	}

	/// <summary>One command. A command in a group is raised as the group's first id plus its position.</summary>
	public class Command
	{
		internal CommandCollection owner;
		internal int groupBase;
		internal int groupIndex;
		internal string dropDown;
		bool isChecked;
		bool enabled = true;

		public Command(int id)
		{
			Id = id;
			SubCommands = new SubCommandCollection();
		}

		public int Id { get; private set; }
		public string Text { get; set; }
		public CommandStyles Style { get; set; }
		public int ImageIndex { get; set; }

		/// <summary>The bars and menus showing the command follow a change at once.</summary>
		public bool Enabled
		{
			get { return enabled; }
			set
			{
				enabled = value;
				if (owner != null)
					owner.OnCommandChange(this, Id, 0, 0, 0);
			}
		}
		public SubCommandCollection SubCommands { get; private set; }

		/// <summary>Checking a command of a group unchecks the others; the bars follow at once.</summary>
		public bool Checked
		{
			get { return isChecked; }
			set
			{
				if (value && groupBase != 0 && owner != null)
					foreach (Command cmd in owner.commands.Values)
						if (cmd.groupBase == groupBase)
							cmd.isChecked = false;
				isChecked = value;
				if (owner != null)
					owner.OnCommandChange(this, Id, 0, 0, 0);
			}
		}
	}

	/// <summary>
	/// The commands of a chart or of an extension, by id, with the menus built from them. Init reads
	/// a resource set in which each command id maps to "Text", "Text|check", "Text|&lt;first id of its
	/// group&gt;", "Text|palette" (a drop-down of the chart's palette colours) or "Text|measure" (a
	/// drop-down whose item count the owner gives), and each key "Menu&lt;id&gt;" maps to the
	/// comma-separated ids of a menu, -1 for a separator.
	/// </summary>
	public class CommandCollection : ICommandCollection, IDisposable
	{
		internal readonly Dictionary<int, Command> commands = new Dictionary<int, Command>();
		internal readonly Dictionary<int, int[]> menus = new Dictionary<int, int[]>();
		int nextFreeId = 30000;
		int imageSize = 16;
		bool imagesPending;
		ContextMenuStrip shownMenu;

		public event CommandEventHandler CommandEvent;
		public event DrawItemCmdEventHandler DrawItem;
		public event MeasureItemCmdEventHandler MeasureItem;
		internal event EventHandler Changed;

		public bool Interactive { get; set; }
		public bool IgnoreDirty { get; set; }
		internal ImageList Images { get; private set; }

		/// <summary>The context menu shown last.</summary>
		public ContextMenuStrip ShownMenu { get { return shownMenu; } }

		public Command this[int id]
		{
			get { return commands[id]; }
		}

		public void Add(Command cmd)
		{
			cmd.owner = this;
			commands[cmd.Id] = cmd;
		}

		public void Init(ResourceSet resources, int imageSize, int firstId, int firstFreeId, int lastId, ILinkHost host)
		{
			this.imageSize = imageSize;
			nextFreeId = firstFreeId;
			for (int id = firstId; id <= lastId; ++id)
			{
				string text = resources.GetString(id.ToString(CultureInfo.InvariantCulture));
				if (text == null)
					continue;
				string[] parts = text.Split('|');
				Command cmd = new Command(id);
				cmd.Text = parts[0];
				cmd.ImageIndex = id - firstId;
				if (parts.Length > 1 && parts[1] == "check")
					cmd.Style = CommandStyles.CheckBox;
				else if (parts.Length > 1 && !int.TryParse(parts[1], out cmd.groupBase))
					cmd.dropDown = parts[1];
				cmd.groupIndex = id - cmd.groupBase;
				Add(cmd);
			}
			foreach (DictionaryEntry entry in resources)
			{
				string key = (string)entry.Key;
				if (key.StartsWith("Menu", StringComparison.Ordinal))
					menus[int.Parse(key.Substring(4), CultureInfo.InvariantCulture)] =
						Array.ConvertAll(((string)entry.Value).Split(','), s => int.Parse(s, CultureInfo.InvariantCulture));
			}
			imagesPending = true;
		}

		/// <summary>
		/// Makes the command images that Init left for later, when complete is true; returns whether
		/// any were pending. No art ships with the stand-in, so each image is a blank placeholder.
		/// </summary>
		public bool DelayedInit(bool complete)
		{
			if (!imagesPending || !complete)
				return imagesPending;
			Images = new ImageList();
			Images.ImageSize = new Size(imageSize, imageSize);
			foreach (Command cmd in commands.Values)
				while (Images.Images.Count <= cmd.ImageIndex)
					Images.Images.Add(new Bitmap(imageSize, imageSize));
			imagesPending = false;
			return true;
		}

		public int ReserveCommands(int count)
		{
			int first = nextFreeId;
			nextFreeId += count;
			return first;
		}

		/// <summary>Tells the bars and menus showing these commands that their states changed.</summary>
		public void OnCommandChange(object sender, int id, int id2, int state, int notify)
		{
			if (Changed != null)
				Changed(sender ?? this, EventArgs.Empty);
		}

		/// <summary>Shows menu menuId, followed by extraIds, at point on window, a chart.</summary>
		public void ShowCommandMenu(object sender, int menuId, object window, Point point, int[] extraIds, CommandMenuFlags flags, object context)
		{
			ContextMenuStrip menu = new ContextMenuStrip();
			menu.Tag = context;
			AddMenuItems(menu.Items, menus[menuId], (IContainerX)window, sender);
			if (extraIds != null)
				AddMenuItems(menu.Items, extraIds, (IContainerX)window, sender);
			if (shownMenu != null)
				shownMenu.Dispose();
			shownMenu = menu;
			menu.Show((Control)window, point);
		}

		void AddMenuItems(ToolStripItemCollection items, IEnumerable<int> ids, IContainerX host, object sender)
		{
			foreach (int id in ids)
			{
				if (id < 0)
				{
					items.Add(new ToolStripSeparator());
					continue;
				}
				CommandItem item = new CommandItem(this, this[id], -1, sender);
				FillDropDown(item, this[id], host, sender);
				items.Add(item);
			}
		}

		/// <summary>Puts the sub-commands, or the drop-down's items, under item.</summary>
		internal void FillDropDown(ToolStripDropDownItem item, Command cmd, IContainerX host, object sender)
		{
			item.DropDownItems.Clear();
			if (cmd.dropDown == null)
			{
				AddMenuItems(item.DropDownItems, cmd.SubCommands, host, sender);
				return;
			}
			int count = 0;
			if (cmd.dropDown == "palette")
				count = host == null ? 0 : host.GetPaletteColors().Length;
			else
			{
				Size size = Raise(this, cmd.Id, 0, CommandEventNotify.Measure).size;
				count = size.Width * size.Height;
			}
			for (int i = 0; i < count; ++i)
				item.DropDownItems.Add(new CommandItem(this, cmd, i, sender));
		}

		/// <summary>
		/// Runs a command as the user picked it: a check box is toggled and a group member checked
		/// before the event is raised, and a drop-down remembers the picked item.
		/// </summary>
		internal void Execute(Command cmd, int item, object sender)
		{
			int id = cmd.Id;
			if (cmd.Style == CommandStyles.CheckBox)
				cmd.Checked = !cmd.Checked;
			if (cmd.groupBase != 0)
			{
				cmd.Checked = true;
				id = cmd.groupBase;
				item = cmd.groupIndex;
			}
			else if (item >= 0)
				cmd.SubCommands.SelectedIndex = item;
			Raise(sender ?? this, id, Math.Max(item, 0), CommandEventNotify.Command);
			OnCommandChange(this, id, item, 0, 0);
		}

		CommandsEventArgs Raise(object sender, int id, int id2, CommandEventNotify notify)
		{
			CommandsEventArgs e = new CommandsEventArgs(id, id2, notify);
			if (CommandEvent != null)
				CommandEvent(sender, e);
			return e;
		}

		internal void OnDrawItem(Graphics g, Rectangle bounds, Command cmd, int item, ClientCommandState state)
		{
			if (DrawItem != null)
				DrawItem(this, new DrawItemCmdEventArgs(g, bounds, cmd.Id, item, state));
		}

		internal int OnMeasureItem(Command cmd, int width)
		{
			MeasureItemCmdEventArgs e = new MeasureItemCmdEventArgs(cmd.Id, width);
			if (MeasureItem != null)
				MeasureItem(this, e);
			return e.ItemWidth;
		}

		public void Dispose()
		{
			if (shownMenu != null)
				shownMenu.Dispose();
			if (Images != null)
				Images.Dispose();
		}

		/// <summary>A menu item for a command, or for item n of its drop-down, drawn by the owner.</summary>
		class CommandItem : ToolStripMenuItem
		{
			readonly CommandCollection commands;
			readonly Command command;
			readonly int item;
			readonly object sender;

			public CommandItem(CommandCollection commands, Command command, int item, object sender)
			{
				this.commands = commands;
				this.command = command;
				this.item = item;
				this.sender = sender;
				Tag = command;
				Enabled = command.Enabled;
				if (item >= 0)
				{
					AutoSize = false;
					Size = new Size(commands.OnMeasureItem(command, 60), 20);
				}
				else
				{
					Text = command.Text;
					Checked = command.Checked;
				}
			}

			protected override void OnClick(EventArgs e)
			{
				base.OnClick(e);
				if (!HasDropDownItems)
					commands.Execute(command, item, sender);
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				base.OnPaint(e);
				if (item >= 0)
					commands.OnDrawItem(e.Graphics, new Rectangle(Padding.Left + 24, 0, Width - Padding.Horizontal - 28, Height), command, item,
						item == command.SubCommands.SelectedIndex ? ClientCommandState.Selected : 0);
			}
		}
	}
}

namespace DravoTec.NetIEClient.Internal
{
	public enum CommandEventNotify
	{
		Command,
		Measure
	}

	[Flags]
	public enum ClientCommandState
	{
		Selected = 1
	}

	public enum CommandMenuFlags
	{
		None
	}

	/// <summary>A picked command (nID, with the item's position in nID2) or a question about it.</summary>
	public class CommandsEventArgs : EventArgs
	{
		public int nID;
		public int nID2;
		public CommandEventNotify nNotify;
		/// <summary>Answer to Measure: columns and rows of the drop-down's items.</summary>
		public Size size;

		public CommandsEventArgs(int id, int id2, CommandEventNotify notify)
		{
			nID = id;
			nID2 = id2;
			nNotify = notify;
		}
	}

	public delegate void CommandEventHandler(object sender, CommandsEventArgs e);

	/// <summary>Asks the owner to draw item SubIndex (-1 for the button face) of command Index.</summary>
	public class DrawItemCmdEventArgs : EventArgs
	{
		public DrawItemCmdEventArgs(Graphics graphics, Rectangle bounds, int index, int subIndex, ClientCommandState state)
		{
			Graphics = graphics;
			Bounds = bounds;
			Index = index;
			SubIndex = subIndex;
			State = state;
		}

		public Graphics Graphics { get; private set; }
		public Rectangle Bounds { get; private set; }
		public int Index { get; private set; }
		public int SubIndex { get; private set; }
		public ClientCommandState State { get; private set; }
	}

	public delegate void DrawItemCmdEventHandler(object sender, DrawItemCmdEventArgs e);

	/// <summary>Asks the owner how wide the items of command Index are.</summary>
	public class MeasureItemCmdEventArgs : EventArgs
	{
		public MeasureItemCmdEventArgs(int index, int itemWidth)
		{
			Index = index;
			ItemWidth = itemWidth;
		}

		public int Index { get; private set; }
		public int ItemWidth { get; set; }
	}

	public delegate void MeasureItemCmdEventHandler(object sender, MeasureItemCmdEventArgs e);

	public interface ICommandCollection
	{
		event CommandEventHandler CommandEvent;
		event DrawItemCmdEventHandler DrawItem;
		event MeasureItemCmdEventHandler MeasureItem;
		bool Interactive { get; set; }
		bool IgnoreDirty { get; set; }
		void Init(System.Resources.ResourceSet resources, int imageSize, int firstId, int firstFreeId, int lastId, ILinkHost host);
		bool DelayedInit(bool complete);
		int ReserveCommands(int count);
		void OnCommandChange(object sender, int id, int id2, int state, int notify);
		void ShowCommandMenu(object sender, int menuId, object window, Point point, int[] extraIds, CommandMenuFlags flags, object context);
	}
}
