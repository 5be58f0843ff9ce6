/*
 * Builds and drives the annotation toolbar. One command collection is created from resources
 * loaded through the owner and bound to a toolbar whose buttons are the tool, color, z-order,
 * group and flip/rotate commands. The toolbar is then docked into a host container. Command
 * notifications enter through OnCommand, are first offered to the owner's user and internal hooks,
 * and otherwise edit the owner's selected annotation objects. UpdateCommandStates recomputes
 * enabled, checked and selected-index states from the selection and is rerun after each command
 * that changes it. The container is set only between AttachToContainer and DetachFromContainer,
 * and palette drawing and the context menu use it.
 */
namespace DravoTec.NetIEClient.Annotation
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Collections;
	using System.Resources;
	using DravoTec.NetIEClient;
	using DravoTec.NetIEClient.Internal;

	/// <summary>
	/// Starts with the toolbar hidden and not docked. The Annotations owner supplies the resource
	/// set, localized strings, the object list and the command hooks used throughout.
	/// </summary>
	internal class AnnotationToolBar
	{
		//***************************************************
		public AnnotationToolBar(Annotations owner)
		{
			// The owner must be stored before Init, because InitCommands loads its resource set
			// through the owner.
			m_owner = owner;
			Init();
			// Zero means no visibility toggle has been reserved in a host collection yet.
			// AddToolBarCommand sets it and DetachFromContainer resets it.
			m_toolbar_cmd = 0;
		}
		//***************************************************
		internal void Shutdown()
		{
			// The toggle and the bar are removed from the host while the command collection still
			// exists; only then is the collection disposed.
			DetachFromContainer();
			if (m_commands!=null)
				m_commands.Dispose();
		}
		//***************************************************
		static readonly int[] ToolbarButtons =
		//***************************************************
			{							
				(int)AnnCommandID.FirstCommand,
				(int)AnnCommandID.NewRectangle,
				(int)AnnCommandID.NewCircle,
				(int)AnnCommandID.NewArrow,
				(int)AnnCommandID.NewArc,
				(int)AnnCommandID.NewPicture,
				(int)AnnCommandID.NewText,
				(int)AnnCommandID.NewBalloon,
				(int)AnnCommandID.NewPolygon,
				-1,
				(int)AnnCommandID.FillColor,
				(int)AnnCommandID.BorderColor,
				-1,
				(int)AnnCommandID.BringToFront,
				(int)AnnCommandID.SendToBack,
				-1,
				(int)AnnCommandID.Group,
				(int)AnnCommandID.Ungroup,
				-1,
				(int)AnnCommandID.FlipVertical,
				(int)AnnCommandID.FlipHorizontal,
				(int)AnnCommandID.RotateRight,
				(int)AnnCommandID.RotateLeft
			};
		//***************************************************
		const int ShowBarsCommand = 29478;
		//***************************************************
		CommandCollection m_commands;
		//***************************************************
		ToolBar m_toolbar;
		Annotations m_owner;
		/// <summary>
		/// Null until AttachToContainer and again after DetachFromContainer. It is still null when
		/// the constructor runs InitCommands, so the link-host argument passed there is null.
		/// </summary>
		IContainerX m_container;
		int m_toolbar_cmd;	// Toolbar command id
		//***************************************************
		internal ToolBar GetToolBar()
		//***************************************************
		{
			return m_toolbar;
		}
		//***************************************************
		internal CommandCollection GetCommands()
		//***************************************************
		{
			return m_commands;
		}
		//***************************************************
		internal void SerializeState(bool saving, IPersistBase sl)
		//***************************************************
		{
			// Keeps the collection in use before a load so it can be compared with the one the
			// load brings back.
			CommandCollection commandsSaved = null;

			// Serialize both reads and writes. On a write (saving true) nothing is rebuilt and
			// no handler is added.
			m_toolbar = (ToolBar)sl.Serialize(
				"ToolBar", m_toolbar, null, ObjFlags.None);

			if (saving)
				return;

			// A load that yields no toolbar returns before the VisibleChanged handler below is
			// added.
			if (m_toolbar == null)
				return;

			// A loaded toolbar without items adopts the command collection stored with it and
			// rebuilds its buttons. A toolbar that already has items keeps both its buttons and
			// the current m_commands.
			if (!((IToolBar)m_toolbar).HasItems)
			{
				commandsSaved = m_commands;
				m_commands = m_toolbar.Commands;

				// reset default commands(annotations)
				if ((m_commands != null) &&
					(((sl.Flags & ObjFlags.CustomOnly) == 0) || (commandsSaved != m_commands)))
				//-------------------------------------------
				{
					// Defaults are reinitialized unless the load is CustomOnly and the loaded
					// collection is the same object as before. For example, a CustomOnly load that
					// brings a different collection still runs InitCommands.
					InitCommands();
				}
				// Buttons are rebuilt even when the loaded collection is null and InitCommands was
				// skipped.
				InitToolbar();
			}
			// The handler goes on the toolbar object returned by the load, which can differ from
			// the one Init created.
			m_toolbar.VisibleChanged += new EventHandler(OnToolbar);
		}
		//***************************************************
		void Init()
		//***************************************************
		{
			// Commands are created and initialized before the toolbar exists. They are then
			// assigned to it before its buttons are set up from ToolbarButtons, whose -1 entries
			// split the command ids into groups.
			m_commands = new CommandCollection();
			InitCommands();
			m_toolbar = new ToolBar();
			((IToolBar)m_toolbar).Commands = m_commands;
			InitToolbar();
			// Because the toolbar starts hidden, OnToolbar does not enable the owner's UI until
			// something shows it.
			m_toolbar.Visible = false;
			m_toolbar.VisibleChanged +=new EventHandler(OnToolbar);
		}
		//***************************************************
		void OnToolbar(object sender, EventArgs e)
		{
			// Only showing has an effect; hiding the toolbar leaves EnableUI as it was.
			if (m_toolbar.Visible)
				m_owner.EnableUI = true;
		}
		//***************************************************
		void InitCommands()
		//***************************************************
		{
			((ICommandCollection)m_commands).CommandEvent += new CommandEventHandler(OnCommand);

			ResourceSet resMan = m_owner.LoadResourceSet("CommandsIE", null);
			ICommandCollection cmds = m_commands;
			// Init receives the resource set, the FirstCommand and BorderColor ids, and the
			// container cast to ILinkHost. The cast yields null when no container is attached.
			cmds.Init(resMan, 16, 
				(int)AnnCommandID.FirstCommand, 
				26112, 
				(int)AnnCommandID.BorderColor, 
					m_container as ILinkHost );

			// Owner-drawn items call back into DrawCommandItem and MeasureCommandItem, which act
			// only on the color and border commands.
			cmds.DrawItem += new DrawItemCmdEventHandler(DrawCommandItem);
			cmds.MeasureItem += new MeasureItemCmdEventHandler(MeasureCommandItem);
			cmds.Interactive = false;
		}
		//***************************************************
		void InitToolbar()
		//***************************************************
		{
			((IToolBar)m_toolbar).Init(ToolbarButtons);
		}
		//***************************************************
		internal void AddToolBarCommand(CommandCollection scc)
		//***************************************************
		{
			ICommandCollection cc = scc;
			// Reserves one id in the given collection and keeps it. AttachToContainer,
			// DetachFromContainer and OnToggleVisibilityCommand all compare against this id.
			m_toolbar_cmd = cc.ReserveCommands(1);
			Command cmd = new Command(m_toolbar_cmd); 
			scc.Add(cmd);
			cmd.Text = m_owner.GetLocalizedString("Toolbar");
			// A checkbox with no image (-1) whose initial check mirrors the toolbar's visibility
			// at this moment.
			cmd.Style = CommandStyles.CheckBox;
			cmd.ImageIndex = -1;
			cmd.Checked = m_toolbar.Visible;
			// The toggle is listed under the command with id ShowBarsCommand, and
			// DetachFromContainer later removes it from there by id.
			Command cmdv = scc[ShowBarsCommand];
			cmdv.SubCommands.Add(m_toolbar_cmd);
			// The handler receives every event of this collection, so OnToggleVisibilityCommand
			// filters by the reserved id.
			cc.CommandEvent += new CommandEventHandler(OnToggleVisibilityCommand);
		}
		//***************************************************
		internal void AttachToContainer(IContainerX container)
		//***************************************************
		{
			// When DelayedInit reports true, the bar is told its commands changed before it is
			// added to the container.
			if (((ICommandCollection)m_commands).DelayedInit(true))
				((IDockableBar)m_toolbar).BarEvent(BarEvent.CommandsChanged, null);

			m_container = container;
			m_container.AddBar((IDockableBar)m_toolbar, false);

			// The toggle's check is resynced only if one was reserved, and the toggle is looked up
			// by id in the container's collection.
			if (m_toolbar_cmd != 0)
				container.Commands[m_toolbar_cmd].Checked = m_toolbar.Visible;

			// Runs after m_container is set, because UpdateCommandStates skips the palette lookup
			// while the container is null.
			UpdateCommandStates();
		}
		//***************************************************
		internal void DetachFromContainer()
		//***************************************************
		{
			// Does nothing when not attached, so Shutdown can call it unconditionally.
			if (m_container != null)
			{
				CommandCollection cmds = m_container.Commands as CommandCollection;
				ICommandCollection icmds = cmds;
				// IgnoreDirty is set for the subcommand and bar removal and then restored to its
				// earlier value, not simply cleared.
				bool ignoreSave = icmds.IgnoreDirty;
				icmds.IgnoreDirty = true;
				Command cmdv = cmds[ShowBarsCommand];
				int indx = cmdv.SubCommands.IndexOf(m_toolbar_cmd);
				// A negative index means the toggle id is not among the subcommands, and nothing
				// is removed.
				if (indx >= 0)
					cmdv.SubCommands.RemoveAt(indx);
				m_container.RemoveBar((IDockableBar)m_toolbar);
				icmds.IgnoreDirty = ignoreSave;
				m_container = null;
				// A fresh delegate removes the earlier subscription because delegates compare
				// equal by target and method. It is removed from the container's collection.
				icmds.CommandEvent -= 
					new CommandEventHandler(OnToggleVisibilityCommand);
				m_toolbar_cmd = 0;
			}
		}
		//***************************************************
		internal void OnToggleVisibilityCommand(object sender, CommandsEventArgs e)
		//***************************************************
		{
			// Only Command notifications for the reserved id flip visibility. The flip raises
			// VisibleChanged, which OnToolbar handles. The command's Checked state is not changed
			// here.
			if ((e.nID == m_toolbar_cmd)&&
				(e.nNotify == CommandEventNotify.Command))
			{
				m_toolbar.Visible = !m_toolbar.Visible;
			}
		}
		//***************************************************
		private bool OnCommand(CommandsEventArgs gUI)
		//***************************************************
		{
			//-------------------------------------
			if (gUI.nNotify != CommandEventNotify.Command)
			//-------------------------------------
				return true;

			// Non-Command notifications returned true above, so the other overload still runs its
			// switch for them. The effective id adds nID2 when it is positive; for example,
			// FirstCommand with nID2 3 gives FirstCommand+3.
			int nCommand = gUI.nID;
			if (gUI.nID2 > 0)
				nCommand += gUI.nID2;

			AnnotationCommandEventArgs gUIA = new AnnotationCommandEventArgs(nCommand);
			//-------------------------------------
			if (gUI.nID < (int)AnnCommandID.FirstCommand)
			//-------------------------------------
			{
				// Ids below FirstCommand go only to OnUserCommand. Returning false stops the
				// built-in switch from running for them.
				m_owner.OnUserCommand(gUIA);
				return false;
			}
			m_owner.OnInternalCommand(gUIA);
			// Internal ids reach the built-in switch unless OnInternalCommand marked the args
			// handled.
			return !gUIA.isHandled;
		}
		//***************************************************
		void OnCommand(object sender, CommandsEventArgs e)
		//***************************************************
		{
			// A null sender skips the owner hooks and runs the built-in action directly; otherwise
			// a false result from the hooks ends processing.
			if ((sender != null) && !OnCommand(e))
				return;

			// The switch uses the raw nID. nID2 carries the chosen sub-item: tool index, attach
			// mode, palette index, width or dash style.
			AnnCommandID cmd = (AnnCommandID)e.nID;

			//-----------------------------------------------
			switch (cmd)
			//-----------------------------------------------
			{
				case AnnCommandID.FirstCommand: 
					// Tool commands are addressed as FirstCommand plus nID2, so nID2 indexes
					// ToolTypes; entry 0 is null and selects no drawing tool. The array order
					// must match the NewRectangle..NewPolygon entries in ToolbarButtons.
					m_owner.NewObjectType = ToolTypes[e.nID2];
					return;
				//--------------------------------
				case AnnCommandID.Delete:					
					m_owner.List.DeleteSelected();
					m_owner.OnSelectionDeleted(System.EventArgs.Empty);
					// Refreshing after the delete and notification disables the object commands
					// once nothing is selected.
					UpdateCommandStates();
					return;
				//--------------------------------
				case AnnCommandID.ChangeFont:
					try 
					//--------------------------------
					{
						// An empty selection or a first object that is not text throws, and the
						// empty catch turns the command into a no-op.
						AnnotationText an = (AnnotationText)m_owner.List.Selection[0];
						System.Windows.Forms.FontDialog fd = new System.Windows.Forms.FontDialog();
						fd.ShowColor = true;
						fd.Color = an.TextColor;
						fd.Font = an.Font;
						if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
						//----------------------
						{
							// The text is sized to the new font, so the old area is repainted too.
							an.Refresh();
							an.Font  = fd.Font;
							an.TextColor = fd.Color;
							an.Refresh();
						}
					}
					catch
					{
					}
					return;
				//--------------------------------
				case AnnCommandID.Detach:
					// nID2 is the chosen attach mode, matching the Detach plus AttachedPosition
					// item that UpdateCommandStates checks.
					m_owner.List.Selection.SetAttachMode((AttachMode)e.nID2);
					return;
				//--------------------------------
				case AnnCommandID.Copy:
					m_owner.List.CopyToClipboard();
					UpdateCommandStates();
					// CanPaste is called here to enable Paste now that the clipboard holds data;
					// its result is ignored.
					CanPaste();
					return;
				//--------------------------------
				case AnnCommandID.FillColor:
				// nID2 indexes the container palette. The second argument is true for fill and
				// false for border. Other notifications just return.
				case AnnCommandID.BorderColor:
				//--------------------------------
					if (e.nNotify == CommandEventNotify.Command)
						m_owner.List.SetPaletteColor(e.nID2, e.nID == (int)AnnCommandID.FillColor);
					return;
				//--------------------------------
				case AnnCommandID.Lock:
				{
					AnnotationFlags flags;
					// Lock toggles: the host checks or unchecks it before the command runs, so a
					// checked Lock keeps only Color, which clears Selected and pins the objects.
					// When unchecked, Selected is set as well.
					if (m_commands[(int)AnnCommandID.Lock].Checked)
						flags = AnnotationFlags.Color;
					else
						flags = AnnotationFlags.Selected | AnnotationFlags.Color;
					// Writes the chosen flags to the selection's Enable attribute, then refreshes
					// so Lock's check is recomputed from the objects.
					m_owner.List.Selection.SetAttribute(StdAttr.Enable, 0, flags);
					UpdateCommandStates();
					return;
				}
				//--------------------------------
				case AnnCommandID.BorderWidth:
					switch (e.nNotify)
					{
						case CommandEventNotify.Command:
							// nID2 is a zero-based item index and widths start at 1, so item 2
							// sets width 3. Measure asks for a 5x1 size, and MeasureCommandItem
							// separately sets a width of 90.
							m_owner.List.Selection.SetAttribute(StdAttr.BorderWidth, 0, e.nID2+1);
							m_owner.List.Draw(true);
							return;
						case CommandEventNotify.Measure:
							e.size = new Size(5,1);
							return;
					}
					return;
				//--------------------------------
				case AnnCommandID.BorderStyle:
					switch (e.nNotify)
					{
						case CommandEventNotify.Command:
							// The item index is used directly as a DashStyle value, the same
							// mapping DrawBorderPreview uses to draw the item.
							m_owner.List.Selection.SetAttribute(StdAttr.BorderStyle, 0, 
								(DashStyle)(e.nID2));
							m_owner.List.Draw(true);
							return;
						case CommandEventNotify.Measure:
							e.size = new Size(5,1);
							return;
					}
					return;
				//--------------------------------
				case AnnCommandID.Cut:
					// Cut is Copy followed by Delete, with the same owner notification and refresh
					// that Delete uses.
					m_owner.List.CopyToClipboard();
					m_owner.List.DeleteSelected();
					m_owner.OnSelectionDeleted(System.EventArgs.Empty);
					UpdateCommandStates();
					return;
				//--------------------------------						
				case AnnCommandID.Paste:
					// CanPaste also updates Paste's enabled state. With EnableUI off or no
					// matching clipboard data, nothing is pasted.
					if (!CanPaste())
						return;
					m_owner.List.PasteFromClipboard();
					m_owner.OnSelectionChanged(System.EventArgs.Empty);
					UpdateCommandStates();
					return;
				//--------------------------------
				case AnnCommandID.BringToFront:
					m_owner.List.SelectedToFront();
					return;
				//--------------------------------
				case AnnCommandID.SendToBack:
					m_owner.List.SelectedToBack();
					return;
				//--------------------------------
				case AnnCommandID.Group:
					m_owner.List.GroupSelected();
					m_owner.OnSelectionChanged(System.EventArgs.Empty);
					UpdateCommandStates();
					return;
				//--------------------------------
				case AnnCommandID.Ungroup:
					m_owner.List.UngroupSelected();
					m_owner.OnSelectionChanged(System.EventArgs.Empty);
					UpdateCommandStates();
					return;
				//--------------------------------
				case AnnCommandID.FlipVertical:
					// Each flip or rotation is wrapped in Draw(true) before and Draw(false) after,
					// the same pairing in all four cases.
					m_owner.List.Draw(true);
					m_owner.List.Selection.FlipAll(false, -1);
					m_owner.List.Draw(false);
					return;
				//--------------------------------
				case AnnCommandID.FlipHorizontal:
					m_owner.List.Draw(true);
					m_owner.List.Selection.FlipAll(true, -1);
					m_owner.List.Draw(false);
					return;
				//--------------------------------
				case AnnCommandID.RotateRight:
					m_owner.List.Draw(true);
					m_owner.List.Selection.RotateAll(true, Point.Empty);
					m_owner.List.Draw(false);
					return;
				//--------------------------------
				case AnnCommandID.RotateLeft:
					m_owner.List.Draw(true);
					m_owner.List.Selection.RotateAll(false, Point.Empty);
					m_owner.List.Draw(false);
					return;
				//--------------------------------
				case AnnCommandID.LoadPicture:
					try
					//--------------------------------
					{
						// An empty selection, a first object that is not a picture, or a failing
						// file or stream throws, and the empty catch turns the command into a
						// no-op.
						AnnotationPicture ann = (AnnotationPicture)m_owner.List.Selection[0];
						System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
						dlg.Filter = m_owner.GetLocalizedString("PictureFilter");
						// Cancelling returns before any refresh, leaving the picture untouched.
						if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
						//----------------------------------------------
							return;

						// Refreshing before and after repaints both the old area and the area
						// after loading and any resize.
						ann.Refresh();
						System.IO.Stream stream = dlg.OpenFile();
						ann.LoadFromStream(stream);
						// Only the Original mode resizes the object to fit the loaded image.
						if (ann.Mode == AnnImageMode.Original)
						{
							ann.SizeToFit();
						}
						ann.Refresh();
					}
					catch
					{
					}
					return;
			}
		}
		//***************************************************
		internal void MeasureCommandItem(object sender, MeasureItemCmdEventArgs gUI)
		//***************************************************
		{
			// Only the two border pickers get a custom width of 90; other items keep the default
			// measurement.
			AnnCommandID cmd = (AnnCommandID)gUI.Index;
			switch (cmd)
			//-------------------------------------
			{
				case AnnCommandID.BorderWidth:
				case AnnCommandID.BorderStyle:
					gUI.ItemWidth = 90;
					return;
					//--------------------------------
			}
		}
		//***************************************************
		internal void DrawCommandItem(object sender, DrawItemCmdEventArgs gUI)
		//***************************************************
		{
			// Index is the command id; the helpers read SubIndex for the sub-item being drawn.
			AnnCommandID cmd = (AnnCommandID)gUI.Index;
			switch (cmd)
			//-------------------------------------
			{
				case AnnCommandID.FillColor:
				case AnnCommandID.BorderColor:
					DrawColorSwatch(gUI, cmd);
					return;
					//--------------------------------
				case AnnCommandID.BorderWidth:
				case AnnCommandID.BorderStyle:
					DrawBorderPreview(gUI, cmd);
					return;
			}
		}
		//***************************************************
		internal void DrawColorSwatch(DrawItemCmdEventArgs gUI, AnnCommandID cmd)
		//***************************************************
		{
			Color	color;
			Rectangle rect = gUI.Bounds;
			int subIndex = gUI.SubIndex;

			// Needs an attached container for the palette. A negative SubIndex draws palette entry
			// 0.
			Color[] colors = m_container.GetPaletteColors();
			if (subIndex<0)
				subIndex = 0;
			color = colors[subIndex];
			// The swatch is square, sized by the bounds height. For 20x20 bounds at 0,0, a
			// selected item gets a strip at (2,15), 16 wide and 5 tall; otherwise it gets a 14x14
			// square at (3,3).
			rect.Width = rect.Height;

			//-------------------------------------
			if ((gUI.State & ClientCommandState.Selected)!=0) 
			//------------------------------
			{		// 'Selected' mark
				rect.X += 2;
				rect.Y = rect.Bottom - 5;
				rect.Width -= 4;
				rect.Height = 5;
			}
			else
			//-------------------------------------
				rect.Inflate(-3,-3);

			Brush brush = new SolidBrush(color);
			gUI.Graphics.FillRectangle(brush, rect);
			gUI.Graphics.DrawRectangle(SystemPens.ControlDark, rect);
			brush.Dispose();
		}
		//***************************************************
		internal void DrawBorderPreview(DrawItemCmdEventArgs gUI, AnnCommandID cmd)
		//***************************************************
		{
			Rectangle rect;
			Pen pen;

			// A negative SubIndex draws nothing.
			if (gUI.SubIndex < 0)
				return;

			rect = gUI.Bounds;
			if ((gUI.State & ClientCommandState.Selected)!=0) 
			//------------------------------
			{		// 'Selected' mark
				// A selected item narrows the line area to a square the height of the bounds.
				rect.Width = rect.Height;
			}
			if (cmd == AnnCommandID.BorderWidth)
			//-------------------------------------
			{
				// A pen width of SubIndex+1 matches the width that the BorderWidth command sets
				// for the same item.
				pen = new Pen(Color.Black, 
					gUI.SubIndex + 1);
			}
			else
			//-------------------------------------
			{
				pen = new Pen(Color.Black, 2);
				pen.DashStyle = (DashStyle)gUI.SubIndex;
			}
			// The line is drawn at the vertical middle and inset 2 pixels on each side; bounds
			// with Y 10 and Bottom 26 give y 18.
			int end = (rect.Y + rect.Bottom) /2;
			gUI.Graphics.DrawLine(pen, rect.X +2, end, 
				rect.Right -2 , end);
			pen.Dispose();
		}
		//***************************************************
		bool CanPaste()
		//***************************************************
		{
			bool res = false;
			try
			//-------------------------------------
			{
				// The clipboard is read only while EnableUI is on. GetDataObject failing or
				// returning null ends in the catch with false.
				if (m_owner.EnableUI)
					res = System.Windows.Forms.Clipboard.GetDataObject().GetDataPresent(typeof(StreamRewinder));
			}
			catch
			{
			}

			// Paste's enabled state follows the result of every call.
			m_commands[(int)AnnCommandID.Paste].Enabled = res;
			return res;
		}
		//***************************************************
		internal void UpdateCommandStates()
		//***************************************************
		{
			bool val, isMultiple, isGroup;
			AnnotationFlags flags;
			int command;

			// current drawing tool
			int index = ((IList)ToolTypes).IndexOf(m_owner.NewObjectType);
			// The position in ToolTypes maps back to FirstCommand plus that index. A null
			// NewObjectType matches entry 0, so FirstCommand is checked; a type not in the list
			// checks nothing.
			if (index >= 0)
				m_commands[(int)AnnCommandID.FirstCommand + index].Checked = true;

			// flags starts with both bits and is ANDed over the selection, so a bit survives only
			// if every selected object has it. For objects with Selected|Color and Color alone,
			// flags ends as Color, and Lock is checked below.
			flags = AnnotationFlags.Selected | AnnotationFlags.Color;
			val = m_owner.List.IsAnythingSelected();

			if (val)
			//-------------------------------------
			{
				foreach (AnnotationObject ann in m_owner.List.Selection)
				//--------------------------
				{
					AnnotationFlags annFlags = (AnnotationFlags)ann.GetStdAttribute(StdAttr.Enable, 0);
					flags &= annFlags;
					// One selected object without Color makes val false and disables the object
					// commands.
					if ((annFlags & AnnotationFlags.Color) == 0)
						val = false;
				}
			}

			// The two loops cover ids from BringToFront to AttachElastic and from Delete to
			// LoadPicture; later lines override single entries.
			for (command = (int)AnnCommandID.BringToFront; 
				command <= (int)AnnCommandID.AttachElastic; 
				++command)
			//-------------------------------------
			{
				m_commands[command].Enabled = val;
			}

			for (command = (int)AnnCommandID.Delete; 
				command <= (int)AnnCommandID.LoadPicture; 
				++command)
			//-------------------------------------
			{
				m_commands[command].Enabled = val;
			}

			// objects related commands
			m_commands[(int)AnnCommandID.Delete].Enabled = val;
			m_commands[(int)AnnCommandID.Cut].Enabled = val;
			m_commands[(int)AnnCommandID.Copy].Enabled = val;

			// Color
			bool canColor = (flags & AnnotationFlags.Color) != 0;
			m_commands[(int)AnnCommandID.FillColor].Enabled = canColor;
			m_commands[(int)AnnCommandID.BorderColor].Enabled = canColor;

			isMultiple = m_owner.List.IsMultipleSelected();

			// Palette marks are updated only for zero or one selected object; with several, the
			// previous marks remain. A color missing from the palette also leaves its mark
			// unchanged.
			if (!val || !isMultiple)
			//-------------------------------------
			{
				Color c, w;
				if (val)
				{
					AnnotationObject first = m_owner.List.Selection[0];
					c = first.Color;
					w = first.Border.Color;
				}
				else
				{
					c = m_owner.DefaultFillColor;
					w = m_owner.DefaultBorderColor;
				}

				if (m_container != null)
				{
					Color[] palette = m_container.GetPaletteColors();
					int colorIndex = Array.IndexOf<Color>(palette, c);
					if (colorIndex >= 0)
						m_commands[(int)AnnCommandID.FillColor].SubCommands.SelectedIndex = colorIndex;
					colorIndex = Array.IndexOf<Color>(palette, w);
					if (colorIndex >= 0)
						m_commands[(int)AnnCommandID.BorderColor].SubCommands.SelectedIndex = colorIndex;
				}
			}

			// This return also skips the final OnCommandChange notification.
			if (!val)
				return;

			isGroup = m_owner.List.IsGroupSelected();
			m_commands[(int)AnnCommandID.Group].Enabled = isMultiple;
			m_commands[(int)AnnCommandID.Ungroup].Enabled = isGroup;
			m_commands[(int)AnnCommandID.Group].Checked = isGroup;
			// Lock is checked when at least one selected object lacks the Selected flag, which is
			// the state that a checked Lock writes.
			m_commands[(int)AnnCommandID.Lock].Checked = (flags & AnnotationFlags.Selected) == 0;

			//--------------------------
			if (!isMultiple)
			//--------------------------
			{
				AnnotationObject ann = m_owner.List.Selection[0];
				int	ii = (int)ann.AttachedPosition;
				// Checks the item at Detach plus the object's attached position.
				m_commands[(int)AnnCommandID.Detach + ii].Checked = true;
				// Width 3 selects index 2, the inverse of the BorderWidth command's nID2+1.
				m_commands[(int)AnnCommandID.BorderWidth].SubCommands.SelectedIndex = ann.Border.Width - 1;
				m_commands[(int)AnnCommandID.BorderStyle].SubCommands.SelectedIndex = (int)ann.Border.Style;
				// These two are set by type only for a single selection. With several objects
				// selected they keep their earlier state, and their handlers act on Selection[0]
				// only.
				m_commands[(int)AnnCommandID.ChangeFont].Enabled = ann is AnnotationText;
				m_commands[(int)AnnCommandID.LoadPicture].Enabled = ann is AnnotationPicture;
			}

			((ICommandCollection)m_commands).OnCommandChange(null, -1, -1, -1, -1);
		}

		//***************************************************
		internal void ShowContextMenu(Point pt, AnnotationMenuTarget target)
		//***************************************************
		{
			// States are refreshed first so the menu shows current checks and enablement. The menu
			// uses the container's window, so the toolbar must be attached.
			UpdateCommandStates();
			((ICommandCollection)m_commands).ShowCommandMenu(null, 
				28, 
				m_container.Window, 
				pt, 
				null, 
				CommandMenuFlags.None, null);
		}

		//***************************************************
		static readonly Type[] ToolTypes = 
		//***************************************************
			{
				null,
				typeof(AnnotationRectangle),
				typeof(AnnotationCircle),
				typeof(AnnotationArrow),
				typeof(AnnotationArc),
				typeof(AnnotationPicture),
				typeof(AnnotationText),
				typeof(AnnotationBalloon),
				typeof(AnnotationPolygon),
			};

	}
}
