// Stand-in for the host chart: a command toolbar that docks on the chart. The real host is not
// available; this is only what the extension calls.
using System;
using System.Drawing;
using System.Windows.Forms;
using DravoTec.NetIEClient.Internal;

namespace DravoTec.NetIEClient
{
	/// <summary>A toolbar with one button per command id, -1 for a separator.</summary>
	public class ToolBar : ToolStrip, IToolBar, IDockableBar, IPersistable
	{
		int[] ids;
		CommandCollection commands;

		public CommandCollection Commands
		{
			get { return commands; }
			set
			{
				if (commands != null)
					commands.Changed -= OnCommandsChanged;
				commands = value;
				if (commands != null)
					commands.Changed += OnCommandsChanged;
			}
		}

		bool IToolBar.HasItems
		{
			get { return Items.Count > 0; }
		}

		void IToolBar.Init(int[] ids)
		{
			this.ids = ids;
			Build();
		}

		void IDockableBar.BarEvent(BarEvent barEvent, object data)
		{
			if (barEvent == BarEvent.CommandsChanged)
				Build();
		}

		/// <summary>The palette drop-downs list the colours of the chart the bar is docked on.</summary>
		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			Build();
		}

		void Build()
		{
			Items.Clear();
			if (ids == null || commands == null)
				return;
			foreach (int id in ids)
			{
				if (id < 0)
				{
					Items.Add(new ToolStripSeparator());
					continue;
				}
				Command cmd = commands[id];
				ToolStripItem item;
				if (cmd.dropDown != null || cmd.SubCommands.Count > 0)
				{
					DropDownButton dropDown = new DropDownButton(commands, cmd);
					commands.FillDropDown(dropDown, cmd, Parent as IContainerX, null);
					item = dropDown;
				}
				else
				{
					item = new ToolStripButton();
					item.Click += delegate { commands.Execute(cmd, -1, null); };
				}
				item.Text = cmd.Text;
				item.ToolTipText = cmd.Text;
				item.Tag = cmd;
				if (item is DropDownButton && commands.Images != null && cmd.ImageIndex < commands.Images.Images.Count)
					item.Image = commands.Images.Images[cmd.ImageIndex];
				else
					item.DisplayStyle = ToolStripItemDisplayStyle.Text;
				Items.Add(item);
			}
			OnCommandsChanged(this, EventArgs.Empty);
		}

		void OnCommandsChanged(object sender, EventArgs e)
		{
			foreach (ToolStripItem item in Items)
			{
				Command cmd = item.Tag as Command;
				if (cmd == null)
					continue;
				item.Enabled = cmd.Enabled;
				ToolStripButton button = item as ToolStripButton;
				if (button != null)
					button.Checked = cmd.Checked;
				item.Invalidate();
			}
		}

		void IPersistable.Serialize(bool saving, IPersistBase pers)
		{
			bool visible = Visible;
			pers.Serialize("Visible", ref visible, false);
			if (!saving)
				Visible = visible;
		}

		/// <summary>A drop-down button whose face the command's owner draws over the image.</summary>
		class DropDownButton : ToolStripDropDownButton
		{
			readonly CommandCollection commands;
			readonly Command command;

			public DropDownButton(CommandCollection commands, Command command)
			{
				this.commands = commands;
				this.command = command;
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				base.OnPaint(e);
				int size = Math.Min(Height, 22);
				commands.OnDrawItem(e.Graphics, new Rectangle(0, (Height - size) / 2, size, size), command, command.SubCommands.SelectedIndex, 0);
			}
		}
	}
}

namespace DravoTec.NetIEClient.Internal
{
	public enum BarEvent
	{
		CommandsChanged
	}

	public interface IDockableBar
	{
		void BarEvent(BarEvent barEvent, object data);
	}

	public interface IToolBar
	{
		CommandCollection Commands { get; set; }
		bool HasItems { get; }
		void Init(int[] ids);
	}
}
