/*
 * A text label annotation that paints a filled, bordered box with a string inside, turned in
 * quarter steps, and while selected swaps the drawn text for a Windows Forms TextBox placed over
 * it. Selecting builds the editor; deselecting copies its text back into content and disposes it.
 * Size follows the measured string via SizeToFit, which needs an owner collection's measuring
 * Graphics; without one it only sets sizeStale, and SetOwner retries later. Shrinking zoom swaps
 * in a smaller pixel font, and Serialize reads or writes every text setting by key.
 */
namespace DravoTec.NetIEClient.Annotation
{
    using DravoTec.NetIEClient.Internal;
    using System;
    using System.Drawing;
    using System.Security;
    using System.Windows.Forms;

    public class AnnotationText : AnnotationObject
    {
        /// <summary>
        /// Count of quarter turns. RotateBounds keeps it in 0 to 3, but the Orientation setter and
        /// Serialize store any int. Odd values swap width and height in SizeToFit.
        /// </summary>
        internal int rotationQuarter;
        /// <summary>
        /// Null means MyFont falls back to the container's default font.
        /// </summary>
        internal Font activeFont;
        internal Font savedFont;
        /// <summary>
        /// Records that a save happened, since savedFont alone cannot tell that.
        /// </summary>
        internal bool fontSaved;
        /// <summary>
        /// Non-null exactly while in-place editing is open; Active and HitTestPixel test for it.
        /// </summary>
        internal TextBox editor;
        internal string content = "Text";
        internal Color textColorValue = Color.Black;
        internal StringAlignment horizontalAlign = StringAlignment.Near;
        internal StringAlignment verticalAlign = StringAlignment.Near;
        /// <summary>
        /// Set when sizing was asked for without an owner. ResizeBy clears it so a manual resize is
        /// not undone later by SetOwner.
        /// </summary>
        internal bool sizeStale = false;
        private DrawTextStyles mTextStyle = DrawTextStyles.WordWrap;

        public AnnotationText()
        {
            mTextStyle = DrawTextStyles.WordWrap;
        }

        /// <summary>
        /// If no owner collection exists yet, SizeToFit only marks the size stale.
        /// </summary>
        public AnnotationText(string text) : this()
        {
            this.content = text;
            SizeToFit();
        }

        /// <summary>
        /// Keeps an open editor lined up with the new bounds.
        /// </summary>
        protected override void CommitBounds(bool reAttach)
        {
            base.CommitBounds(reAttach);
            UpdateEditorBounds();
        }

        /// <summary>
        /// Fills and outlines the normalized rectangle, then draws the text with gx.CurrentObject
        /// set to null, restoring the previous value afterwards.
        /// </summary>
        protected override void IntPaint(IGraphicsEx gx, bool hitTest, Rectangle r)
        {
            Rectangle rectToDraw = NormalizeRectangle(r);
            gx.FillRectangle(base.FillBrush, rectToDraw.X, rectToDraw.Y, rectToDraw.Width, rectToDraw.Height);
            gx.DrawRectangle(base.BorderPen, rectToDraw.X, rectToDraw.Y, rectToDraw.Width, rectToDraw.Height);
            object obj = gx.CurrentObject;
            if (obj != null)
            {
                gx.CurrentObject = null;
            }
            DrawContent(gx);
            if (obj != null)
            {
                gx.CurrentObject = obj;
            }
        }

        /// <summary>
        /// Measures with MyFont and keeps the position, changing only the size. Example: a 40x12
        /// string, border width 2, rotationQuarter 1 gives width 12+4+1=17 and height 40+4+1=45.
        /// </summary>
        protected virtual void SizeToFit(System.Drawing.Graphics g)
        {
            Size proposedSize = g.MeasureString(content, MyFont).ToSize();
            if ((rotationQuarter & 1) == 1)
            {
                int width = proposedSize.Width;
                proposedSize.Width = proposedSize.Height;
                proposedSize.Height = width;
            }
            Rectangle bounds = base.ObjectRect;
            bounds.Width = (proposedSize.Width + (base.BorderLine.Width * 2)) + 1;
            bounds.Height = (proposedSize.Height + (base.BorderLine.Width * 2)) + 1;
            base.ObjectRect = bounds;
            sizeStale = false;
            CommitBounds(false);
        }

        internal void DrawContent(IGraphicsEx gx)
        {
            Rectangle textRect = TextRect;
            // Centre rounded up, e.g. Left 10 and Right 30 give 20; the rectangle is moved so this
            // centre sits at the origin before turning.
            Point point = new Point((textRect.Left + textRect.Right + 1) / 2, (textRect.Top + textRect.Bottom + 1) / 2);
            textRect.Offset(-point.X, -point.Y);
            for (int i = 0; i < rotationQuarter; i++)
            {
                // One quarter turn about the origin. It can give a negative width: (-10,-5)-(10,5)
                // becomes left 5, top -10, right -5, bottom 10, which NormalizeRectangle turns
                // into x -5..5, y -10..10.
                textRect = Rectangle.FromLTRB(-textRect.Top, textRect.Left, -textRect.Bottom, textRect.Right);
            }
            textRect.Offset(point.X, point.Y);
            textRect = NormalizeRectangle(textRect);
            using (DrawText text = new DrawText(textColorValue, horizontalAlign, verticalAlign, mTextStyle, rotationQuarter * 900, true))
            {
                text.DrawString(gx, MyFont, this.content, ref textRect);
            }
        }

        /// <summary>
        /// A size set by hand replaces any pending automatic sizing.
        /// </summary>
        internal override void ResizeBy(int dx, int dy, bool commit, HitFlag flag, bool refresh)
        {
            base.ResizeBy(dx, dy, commit, flag, refresh);
            sizeStale = false;
        }

        /// <summary>
        /// Places the editor over the area inside the border, in the same coordinates as
        /// DisplayBounds.
        /// </summary>
        internal void UpdateEditorBounds()
        {
            if (editor != null)
            {
                Rectangle textRect = TextRect;
                editor.Location = new Point(textRect.X, textRect.Y);
                editor.Width = textRect.Width;
                editor.Height = textRect.Height;
                editor.Refresh();
            }
        }

        /// <summary>
        /// A SecurityException is swallowed, so the editor stays shown but may be left without
        /// focus.
        /// </summary>
        internal void FocusEditor()
        {
            try
            {
                if (editor != null)
                {
                    editor.Focus();
                    editor.SelectAll();
                }
            }
            catch (SecurityException)
            {
            }
        }

        /// <summary>
        /// After the base call, a sizing request that arrived before there was an owner is retried;
        /// with no container, any open editor is closed.
        /// </summary>
        internal override void SetOwner(Annotations annotations)
        {
            base.SetOwner(annotations);
            if (sizeStale)
            {
                SizeToFit();
            }
            if (base.Container == null)
            {
                OnSelectionChanged(false);
            }
        }

        /// <summary>
        /// Checks run in order: invisible gives no hit, a hit reported by HitTest wins, then the
        /// text area gives EditText while not editing and editing is allowed. Last, a 3-pixel
        /// margin counts: for bounds starting at x 0, x -3 hits and x -4 does not.
        /// </summary>
        internal override HitFlag HitTestPixel(Point pos)
        {
            if (!base.IsVisible)
            {
                return HitFlag.NoHit;
            }
            Rectangle area = Rectangle.Empty;
            HitFlag hitFlag = HitTest(pos);
            if (hitFlag > HitFlag.NoHit)
            {
                return hitFlag;
            }
            if ((editor == null) && ((AllowFlags & AnnotationFlags.Edit) == AnnotationFlags.Edit))
            {
                area = TextRect;
                if (area.Contains(pos))
                {
                    return HitFlag.EditText;
                }
            }
            area = DisplayBounds;
            area.Inflate(3, 3);
            if (!area.Contains(pos))
            {
                return HitFlag.NoHit;
            }
            hitFlag = HitFlag.Select;
            if ((AllowFlags & AnnotationFlags.Selected) == AnnotationFlags.Selected)
            {
                hitFlag |= HitFlag.Select | HitFlag.Move;
            }
            if ((AllowFlags & AnnotationFlags.Edit) == AnnotationFlags.Edit)
            {
                hitFlag |= HitFlag.Modify;
            }
            return hitFlag;
        }

        internal override void OnSelectionChanged(bool selected)
        {
            Control control;
            // Nothing to do when the editor already matches the request.
            if (selected == (this.editor != null))
            {
                return;
            }
            if (!selected)
            {
                // Selecting all and reading SelectedText copies the whole typed text into content.
                this.editor.SelectAll();
                content = this.editor.SelectedText;
                try
                {
                    this.editor.Hide();
                    this.editor.Parent.Controls.Remove(this.editor);
                }
                catch (SecurityException)
                {
                }
                // Runs even when hiding or removing the editor threw a SecurityException.
                this.editor.Dispose();
                this.editor = null;
                // Without a container, as when the label is let go, there is no window to focus.
                if (base.Container != null)
                {
                    try
                    {
                        control = (Control) base.Container.Window;
                        control.Parent.Focus();
                    }
                    catch (SecurityException)
                    {
                    }
                }
            }
            else
            {
                this.editor = new TextBox();
                this.editor.Font = MyFont;
                this.editor.Location = new Point(0, 0);
                this.editor.Text = content;
                this.editor.BorderStyle = BorderStyle.None;
                this.editor.AcceptsReturn = true;
                this.editor.Multiline = true;
                // The fill colour is made fully opaque, e.g. ARGB(128,255,255,0) becomes
                // (255,255,255,0); a transparent fill gives white.
                Color color = (base.FillColor != Color.Transparent) ? Color.FromArgb(0xff, base.FillColor) : Color.White;
                this.editor.BackColor = color;
                if ((mTextStyle & DrawTextStyles.WordWrap) != 0)
                {
                    this.editor.WordWrap = true;
                }
                else
                {
                    // Without wrapping, long lines are reached through both scroll bars.
                    this.editor.WordWrap = false;
                    this.editor.ScrollBars = ScrollBars.Both;
                }
                UpdateEditorBounds();
                // Needs a non-null Container whose Window is a Control; bounds are set before
                // parenting.
                this.editor.Parent = (Control) base.Container.Window;
                this.editor.Show();
                FocusEditor();
            }
            // Repaints in both directions, so the drawn text hides or shows as the editor appears
            // or goes.
            Invalidate();
        }

        internal override void RotateBounds(bool clockWise, Point pos)
        {
            // Adding 3 modulo 4 is the same as taking away one quarter, so clockwise turns one way
            // and counter-clockwise the other, and the value always stays between 0 and 3.
            this.rotationQuarter = (this.rotationQuarter + (clockWise ? 3 : 1)) % 4;
            base.RotateBounds(clockWise, pos);
        }

        internal override bool ApplyZoom(Point newSize, Point oldSize)
        {
            // Only a reported change with a smaller new height swaps the font; growing zoom keeps
            // the current one.
            bool changed = base.ApplyZoom(newSize, oldSize);
            if (changed && (newSize.Y < oldSize.Y))
            {
                Font myFont = MyFont;
                // The font from before the zoom is kept so that RestoreBounds can put it back if
                // the zoom is undone.
                this.savedFont = activeFont;
                this.fontSaved = true;
                // The point size is turned into pixels at 96 per inch and scaled by newSize.Y /
                // oldSize.Y; a 12 point font is 16 pixels, and a zoom from 200 to 100 gives 8
                // pixels. It runs only when the height shrinks and the base zoom reports a change.
                this.activeFont = new Font(myFont.FontFamily, ((myFont.SizeInPoints * 96f) / 72f) * newSize.Y / oldSize.Y, myFont.Style, GraphicsUnit.Pixel, myFont.GdiCharSet, myFont.GdiVerticalFont);
            }
            return changed;
        }

        internal override void RestoreBounds()
        {
            base.RestoreBounds();
            // The saved font may be null, for a label that used the container's default font.
            if (fontSaved)
            {
                activeFont = savedFont;
                savedFont = null;
                fontSaved = false;
            }
        }

        /// <summary>
        /// One method both reads and writes, chosen by saving; each key has the default shown, e.g.
        /// Orientation 0, TextStyle WordWrap, both alignments Near.
        /// </summary>
        protected override void Serialize(bool saving, IPersistBase pers)
        {
            base.Serialize(saving, pers);
            pers.Serialize("Orientation", ref this.rotationQuarter, 0);
            this.mTextStyle = (DrawTextStyles)pers.Serialize("TextStyle", mTextStyle, DrawTextStyles.WordWrap);
            pers.Serialize("Text", ref content);
            pers.Serialize("TextColor", ref textColorValue);
            pers.Serialize("Font", ref activeFont);
            this.horizontalAlign = (StringAlignment)pers.Serialize("Align", this.horizontalAlign, StringAlignment.Near);
            this.verticalAlign = (StringAlignment)pers.Serialize("LineAlignment", this.verticalAlign, StringAlignment.Near);
        }

        /// <summary>
        /// A font assigned through Font is disposed here, so the label owns it after assignment.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (activeFont != null)
            {
                activeFont.Dispose();
                activeFont = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Own font first, then the container's default, and null when neither exists.
        /// </summary>
        protected Font MyFont
        {
            get
            {
                if (activeFont != null)
                {
                    return activeFont;
                }
                if (base.Container == null)
                {
                    return null;
                }
                return base.Container.DefaultFont();
            }
        }

        /// <summary>
        /// The box inset by the border width on every side, e.g. 100x40 with border 2 gives 96x36
        /// starting 2 pixels in.
        /// </summary>
        protected virtual Rectangle TextRect
        {
            get
            {
                Rectangle bounds = this.DisplayBounds;
                bounds.Inflate(-base.BorderLine.Width, -base.BorderLine.Width);
                return bounds;
            }
        }

        /// <summary>
        /// Setting the text re-sizes the box to fit, or marks it stale when there is no owner.
        /// </summary>
        public string Text
        {
            get
            {
                return content;
            }
            set
            {
                content = value;
                SizeToFit();
            }
        }

        public Font Font
        {
            get
            {
                return activeFont;
            }
            set
            {
                activeFont = value;
                SizeToFit();
            }
        }

        /// <summary>
        /// Only stores the colour; nothing is resized or repainted here.
        /// </summary>
        public Color TextColor
        {
            get
            {
                return textColorValue;
            }
            set
            {
                textColorValue = value;
            }
        }

        public StringAlignment Align
        {
            get
            {
                return this.horizontalAlign;
            }
            set
            {
                this.horizontalAlign = value;
            }
        }

        public StringAlignment LineAlignment
        {
            get
            {
                return this.verticalAlign;
            }
            set
            {
                this.verticalAlign = value;
            }
        }

        /// <summary>
        /// The setter stores the value as given, without the 0 to 3 limit of RotateBounds and
        /// without re-sizing.
        /// </summary>
        public int Orientation
        {
            get
            {
                return this.rotationQuarter;
            }
            set
            {
                this.rotationQuarter = value;
            }
        }

        /// <summary>
        /// Sizes now through the owner's measuring Graphics, or defers until SetOwner by setting
        /// sizeStale.
        /// </summary>
        public void SizeToFit()
        {
            if (base.OwnerCollection != null)
            {
                SizeToFit(base.OwnerCollection.MeasureGraphics);
            }
            else
            {
                sizeStale = true;
            }
        }

        public bool WordWrap
        {
            get
            {
                return ((mTextStyle & DrawTextStyles.WordWrap) != 0);
            }
            set
            {
                if (value)
                {
                    mTextStyle |= DrawTextStyles.WordWrap;
                }
                else
                {
                    mTextStyle &= ~DrawTextStyles.WordWrap;
                }
            }
        }

        /// <summary>
        /// True when the NoClip flag is clear; setting false sets that flag.
        /// </summary>
        public bool Clip
        {
            get
            {
                return ((mTextStyle & DrawTextStyles.NoClip) == 0);
            }
            set
            {
                if (!value)
                {
                    mTextStyle |= DrawTextStyles.NoClip;
                }
                else
                {
                    mTextStyle &= ~DrawTextStyles.NoClip;
                }
            }
        }

        /// <summary>
        /// Setting it opens or closes the in-place editor through OnSelectionChanged, only when the
        /// state differs.
        /// </summary>
        public bool Active
        {
            get
            {
                return (editor != null);
            }
            set
            {
                if (value != Active)
                {
                    OnSelectionChanged(value);
                }
            }
        }
    }
}
