// Stand-in for the Syncfusion grid cell types (paid library, not served): a small replacement on Windows Forms, written from this project's callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Drawing;

namespace Syncfusion.Windows.Forms.Grid
{
    /// <summary>
    /// A small Windows Forms imitation of the grid's cell types. A cell model names a type and
    /// creates its renderer. The renderer draws the cell from its GridStyleInfo and turns clicks
    /// into grid events or value changes. For text and number cells, it lays a TextBox or
    /// RichTextBox over the cell while it is edited, and hooks that control's Enter, Escape, Leave
    /// and TextChanged into the grid's current cell. Only static, text, check box, push button,
    /// numeric up-down and rich text cells draw anything of their own. Any other built-in type name
    /// draws as static text.
    /// </summary>
    public class GridCellLayout
    {
        public GridCellLayout(Rectangle cell, Rectangle client, Rectangle text) { CellRectangle = cell; ClientRectangle = client; TextRectangle = text; }
        public Rectangle CellRectangle { get; private set; }
        public Rectangle ClientRectangle { get; private set; }
        public Rectangle TextRectangle { get; private set; }
    }

    /// <summary>Describes a cell type; creates the renderer that paints and edits it.</summary>
    public abstract class GridCellModelBase
    {
        protected GridCellModelBase(GridModel grid) { Grid = grid; }
        public GridModel Grid { get; private set; }
        public Size ButtonBarSize { get; set; }
        public abstract GridCellRendererBase CreateRenderer(GridControlBase control);

        protected virtual Size OnQueryPrefferedClientSize(Graphics g, int rowIndex, int colIndex, GridStyleInfo style, GridQueryBounds queryBounds)
        {
            return Size.Ceiling(g.MeasureString(style.Text, style.GdipFont, Math.Max(1, Grid.ColWidths[colIndex])));
        }

        public virtual Size CalculatePreferredCellSize(Graphics g, int rowIndex, int colIndex, GridStyleInfo style, GridQueryBounds queryBounds)
        {
            Size s = OnQueryPrefferedClientSize(g, rowIndex, colIndex, style, queryBounds);
            GridMarginsInfo m = style.BorderMargins;
            return new Size(s.Width + m.Left + m.Right, s.Height + m.Top + m.Bottom);
        }

        public static Size MeasureSampleWString(Graphics g, Font font) { return Size.Ceiling(g.MeasureString("W", font)); }
    }

    public class GridTextBoxCellModel : GridCellModelBase
    {
        public GridTextBoxCellModel(GridModel grid) : base(grid) { }
        public override GridCellRendererBase CreateRenderer(GridControlBase control) { return new GridTextBoxCellRenderer(control, this); }
    }

    /// <summary>The model of the cell types the grid knows by name (Static, CheckBox, PushButton, ...).</summary>
    internal class GridBuiltInCellModel : GridCellModelBase
    {
        readonly string type;
        internal GridBuiltInCellModel(GridModel grid, string type) : base(grid) { this.type = type; }
        public override GridCellRendererBase CreateRenderer(GridControlBase control)
        {
            switch (type)
            {
                case "OriginalTextBox": return new GridOriginalTextBoxCellRenderer(control, this);
                case "NumericUpDown": return new NumericUpDownRenderer(control, this);
                case "CheckBox": return new CheckBoxRenderer(control, this);
                case "PushButton": return new PushButtonRenderer(control, this);
                case "RichText": return new RichTextRenderer(control, this);
                default: return new StaticRenderer(control, this);
            }
        }
    }

    /// <summary>Paints one cell type, handles its clicks and, for text cells, its in-place editor.</summary>
    public abstract class GridCellRendererBase
    {
        readonly HashSet<Control> hooked = new HashSet<Control>();
        object controlValue; bool hasControlValue;

        protected GridCellRendererBase(GridControlBase grid, GridCellModelBase cellModel)
        {
            Grid = grid; Model = cellModel; RowIndex = ColIndex = -1;
        }

        public GridControlBase Grid { get; private set; }
        public GridCellModelBase Model { get; private set; }
        public GridCurrentCell CurrentCell { get { return Grid.CurrentCell; } }
        /// <summary>The cell being edited by this renderer, or -1.</summary>
        public int RowIndex { get; private set; }
        public int ColIndex { get; private set; }
        public bool SupportsFocusControl { get; set; }
        public object ControlValue { get { return controlValue; } set { controlValue = value; hasControlValue = true; } }
        public bool HasControlValue { get { return hasControlValue; } }
        public virtual bool HasFocusControl { get { return false; } }
        public virtual bool CanCopy() { return false; }
        public virtual bool CanPaste() { return false; }
        public virtual bool Copy() { return false; }
        public virtual bool Paste() { return false; }
        public bool ShouldDrawFocused(int rowIndex, int colIndex) { return true; }

        public Rectangle RemoveMargins(Rectangle r, GridStyleInfo style)
        {
            GridMarginsInfo m = style.BorderMargins;
            return new Rectangle(r.X + m.Left, r.Y + m.Top, Math.Max(0, r.Width - m.Left - m.Right), Math.Max(0, r.Height - m.Top - m.Bottom));
        }

        /// <summary>
        /// The margins flag is ignored here, so the whole cell rectangle comes back either way,
        /// whereas the library's result depends on the flag.
        /// </summary>
        protected Rectangle GetCellBoundsCore(int rowIndex, int colIndex, bool margins) { return Grid.CellRect(rowIndex, colIndex); }

        public GridCellLayout GetCellLayout(int rowIndex, int colIndex, GridStyleInfo style)
        {
            Rectangle cell = Grid.CellRect(rowIndex, colIndex), client = RemoveMargins(cell, style);
            return new GridCellLayout(cell, client, TextArea(client, style));
        }

        internal bool IsEditingAt(int r, int c) { return CurrentCell.IsEditing && CurrentCell.Renderer == this && CurrentCell.HasCurrentCellAt(r, c); }

        /// <summary>Lets the grid follow the keys and focus of an editing control.</summary>
        protected void SetControl(Control control)
        {
            if (control == null || !hooked.Add(control)) return;
            control.KeyPress += (s, e) =>
            {
                if (RowIndex < 0 || !CurrentCell.IsEditing || CurrentCell.Renderer != this) return;
                var tb = s as TextBoxBase;
                // Enter ends a one-line edit and is not passed on as a typed key.
                if (e.KeyChar == '\r' && (tb == null || !tb.Multiline)) { e.Handled = true; CurrentCell.EndEdit(); return; }
                Grid.RaiseCurrentCellKeyPress(e);
                if (e.KeyChar == (char)27 && CurrentCell.Renderer == this) { e.Handled = true; CurrentCell.CancelEdit(); }
            };
            control.Leave += (s, e) => { if (RowIndex >= 0 && CurrentCell.Renderer == this) CurrentCell.EndEdit(); };
            var t = control as TextBoxBase;
            if (t != null)
                t.TextChanged += (s, e) => { if (RowIndex >= 0 && !Loading && !t.ReadOnly && CurrentCell.Renderer == this) CurrentCell.IsModified = true; };
        }

        internal bool Loading;

        /// <summary>Passes a mouse press, in the editing control's coordinates, to that control.</summary>
        protected void ControlMouseDown(object sender, MouseEventArgs e)
        {
            foreach (Control c in hooked) if (c.Visible) ActiveXSnapshot.FakeLeftMouseClick(c, e.Location);
        }

        protected virtual void OnInitialize(int rowIndex, int colIndex) { }
        protected virtual void OnDraw(Graphics g, Rectangle clientRectangle, int rowIndex, int colIndex, GridStyleInfo style)
        {
            DrawText(g, style.Text, TextArea(RemoveMargins(clientRectangle, style), style), style);
        }
        protected virtual bool OnSaveChanges() { return true; }
        protected virtual void OnClick(int rowIndex, int colIndex, MouseEventArgs e) { }
        protected virtual void OnDeactivate() { }

        internal void Initialize(int r, int c) { RowIndex = r; ColIndex = c; controlValue = null; hasControlValue = false; OnInitialize(r, c); AfterInitialize(); }
        internal virtual void AfterInitialize() { }
        internal void Draw(Graphics g, Rectangle rc, int r, int c, GridStyleInfo st) { OnDraw(g, rc, r, c, st); }
        internal void Click(int r, int c, MouseEventArgs e) { OnClick(r, c, e); }
        internal bool SaveChanges() { return OnSaveChanges(); }
        internal void Deactivate() { OnDeactivate(); RowIndex = ColIndex = -1; controlValue = null; hasControlValue = false; }

        // ---- drawing helpers ----
        internal static Rectangle TextArea(Rectangle r, GridStyleInfo st)
        {
            GridMarginsInfo m = st.TextMargins;
            return new Rectangle(r.X + m.Left, r.Y + m.Top, Math.Max(0, r.Width - m.Left - m.Right), Math.Max(0, r.Height - m.Top - m.Bottom));
        }

        internal static void DrawText(Graphics g, string s, Rectangle r, GridStyleInfo st)
        {
            if (string.IsNullOrEmpty(s) || r.Width <= 0 || r.Height <= 0) return;
            using (var sf = new StringFormat())
            {
                GridHorizontalAlignment h = st.HorizontalAlignment; GridVerticalAlignment v = st.VerticalAlignment;
                sf.Alignment = h == GridHorizontalAlignment.Center ? StringAlignment.Center : h == GridHorizontalAlignment.Right ? StringAlignment.Far : StringAlignment.Near;
                sf.LineAlignment = v == GridVerticalAlignment.Middle ? StringAlignment.Center : v == GridVerticalAlignment.Bottom ? StringAlignment.Far : StringAlignment.Near;
                if (!st.WrapText) sf.FormatFlags |= StringFormatFlags.NoWrap;
                sf.Trimming = StringTrimming.EllipsisCharacter;
                Color col = !st.Enabled ? SystemColors.GrayText : st.TextColor.IsEmpty ? SystemColors.WindowText : st.TextColor;
                using (var b = new SolidBrush(col)) g.DrawString(s, st.GdipFont, b, r, sf);
            }
        }

        internal static void DrawFrame(Graphics g, Rectangle r, GridStyleInfo st)
        {
            if (r.Width < 2 || r.Height < 2) return;
            switch (st.CellAppearance)
            {
                case GridCellAppearance.Sunken: ControlPaint.DrawBorder3D(g, r, Border3DStyle.Sunken); break;
                case GridCellAppearance.Raised: ControlPaint.DrawBorder3D(g, r, Border3DStyle.Raised); break;
                case GridCellAppearance.Floating: ControlPaint.DrawBorder(g, r, SystemColors.ControlDark, ButtonBorderStyle.Solid); break;
            }
        }

        internal static Rectangle Inside(Rectangle r, GridStyleInfo st)
        {
            int d = st.CellAppearance == GridCellAppearance.Flat ? 0 : st.CellAppearance == GridCellAppearance.Floating ? 1 : 2;
            r.Inflate(-d, -d);
            return r;
        }
    }

    /// <summary>The editing control of text cells: a rich text box.</summary>
    public class GridTextBoxControl : RichTextBox
    {
    }

    /// <summary>A text cell, edited in place with a text box laid over the cell.</summary>
    public class GridTextBoxCellRenderer : GridCellRendererBase
    {
        TextBoxBase textBox;
        public GridTextBoxCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel) { }

        public TextBoxBase TextBox
        {
            get
            {
                if (textBox == null) { textBox = CreateTextBox(); textBox.Visible = false; SetControl(textBox); }
                return textBox;
            }
        }

        internal virtual TextBoxBase CreateTextBox() { return new GridTextBoxControl(); }
        public override bool HasFocusControl { get { return textBox != null && textBox.Focused; } }
        public override bool CanCopy() { return textBox != null && textBox.SelectionLength > 0; }
        public override bool CanPaste() { return textBox != null && !textBox.ReadOnly; }
        public override bool Copy() { if (!CanCopy()) return false; textBox.Copy(); return true; }
        public override bool Paste() { if (!CanPaste()) return false; textBox.Paste(); return true; }

        protected override void OnInitialize(int rowIndex, int colIndex)
        {
            GridStyleInfo st = Grid.GetViewStyle(rowIndex, colIndex, false);
            var e = new GridCurrentCellInitializeControlTextEventArgs(rowIndex, colIndex, st, st.CellValue, st.Text);
            Grid.RaiseInitializeControlText(e);
            ControlValue = e.ControlText;
            TextBoxBase t = TextBox;
            Loading = true;
            try { t.Text = e.ControlText ?? ""; } finally { Loading = false; }
            t.ReadOnly = st.ReadOnly;
            var plain = t as System.Windows.Forms.TextBox;
            if (plain != null)
            {
                plain.PasswordChar = st.PasswordChar;
                GridHorizontalAlignment h = st.HorizontalAlignment;
                plain.TextAlign = h == GridHorizontalAlignment.Center ? HorizontalAlignment.Center : h == GridHorizontalAlignment.Right ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            }
            var rich = t as RichTextBox;
            if (rich != null) rich.ScrollBars = st.VerticalScrollbar ? RichTextBoxScrollBars.Vertical : RichTextBoxScrollBars.None;
            t.BorderStyle = BorderStyle.None;
            t.Font = st.GdipFont;
            t.BackColor = st.BackColor;
            if (t.Parent != Grid) Grid.Controls.Add(t);
            t.Bounds = EditBounds(Grid.CellRect(rowIndex, colIndex), st);
            t.Visible = true;
            t.BringToFront();
            if (plain != null) { t.Focus(); t.SelectionStart = t.TextLength; }
        }

        /// <summary>
        /// Mono's RichTextBox drops RTF fields (such as hyperlinks) with their shown text, so there the
        /// loaded RTF is reloaded with each field replaced by its shown text.
        /// </summary>
        internal override void AfterInitialize()
        {
            var rich = textBox as RichTextBox;
            string rtf = ControlValue as string;
            if (rich == null || rtf == null || Type.GetType("Mono.Runtime") == null || rtf.IndexOf(@"\field", StringComparison.Ordinal) < 0) return;
            Loading = true;
            try { rich.Rtf = RichTextPaint.FlattenFields(rtf); }
            catch (ArgumentException) { }
            finally { Loading = false; }
        }

        /// <summary>Where the editor goes: inside the margins and frame, vertically aligned when one line high.</summary>
        internal virtual Rectangle EditBounds(Rectangle cell, GridStyleInfo st)
        {
            Rectangle r = Inside(RemoveMargins(cell, st), st);
            TextBoxBase t = TextBox;
            if (!t.Multiline && t.PreferredHeight < r.Height)
            {
                int h = t.PreferredHeight;
                if (st.VerticalAlignment == GridVerticalAlignment.Middle) r.Y += (r.Height - h) / 2;
                else if (st.VerticalAlignment == GridVerticalAlignment.Bottom) r.Y += r.Height - h;
                r.Height = h;
            }
            return r;
        }

        protected override void OnDraw(Graphics g, Rectangle clientRectangle, int rowIndex, int colIndex, GridStyleInfo style)
        {
            Rectangle cl = RemoveMargins(clientRectangle, style);
            DrawFrame(g, cl, style);
            if (IsEditingAt(rowIndex, colIndex))
            {
                Rectangle b = EditBounds(clientRectangle, style);
                if (TextBox.Bounds != b) TextBox.Bounds = b;
                return;
            }
            string s = style.Text;
            if (style.PasswordChar != '\0') s = new string(style.PasswordChar, s.Length);
            DrawText(g, s, TextArea(Inside(cl, style), style), style);
        }

        protected override bool OnSaveChanges()
        {
            Grid.Model[RowIndex, ColIndex].Text = TextBox.Text;
            return true;
        }

        protected override void OnClick(int rowIndex, int colIndex, MouseEventArgs e)
        {
            if (Grid.Model.Options.ActivateCurrentCellBehavior != GridCellActivateAction.None
                && CurrentCell.HasCurrentCellAt(rowIndex, colIndex) && !CurrentCell.IsEditing)
                CurrentCell.BeginEdit();
        }

        protected override void OnDeactivate()
        {
            if (textBox == null) return;
            if (textBox.ContainsFocus) Grid.Focus();
            textBox.Visible = false;
        }
    }

    /// <summary>A text cell edited with a plain TextBox (which, unlike the rich one, can mask a password).</summary>
    public class GridOriginalTextBoxCellRenderer : GridTextBoxCellRenderer
    {
        public GridOriginalTextBoxCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel) { }
        internal override TextBoxBase CreateTextBox() { return new System.Windows.Forms.TextBox(); }
    }

    internal class StaticRenderer : GridCellRendererBase
    {
        internal StaticRenderer(GridControlBase g, GridCellModelBase m) : base(g, m) { }
    }

    internal class RichTextRenderer : GridCellRendererBase
    {
        internal RichTextRenderer(GridControlBase g, GridCellModelBase m) : base(g, m) { }
        protected override void OnDraw(Graphics g, Rectangle rc, int r, int c, GridStyleInfo st)
        {
            Rectangle cl = TextArea(RemoveMargins(rc, st), st);
            cl = new Rectangle(cl.X + 2, cl.Y + 2, cl.Width - 4, cl.Height - 4);
            RichTextPaint.DrawRichText(g, null, st.Text, false, Grid.GridBounds, cl, rc, st.BackColor, st.WrapText, 100);
        }
    }

    internal class CheckBoxRenderer : GridCellRendererBase
    {
        internal CheckBoxRenderer(GridControlBase g, GridCellModelBase m) : base(g, m) { }

        static bool IsChecked(GridStyleInfo st)
        {
            string t = st.Text.Trim();
            return t == "1" || t.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        protected override void OnDraw(Graphics g, Rectangle rc, int r, int c, GridStyleInfo st)
        {
            Rectangle cl = RemoveMargins(rc, st);
            int s = Math.Min(13, Math.Min(cl.Width, cl.Height));
            if (s <= 0) return;
            int x = st.HorizontalAlignment == GridHorizontalAlignment.Center ? cl.X + (cl.Width - s) / 2 : st.HorizontalAlignment == GridHorizontalAlignment.Right ? cl.Right - s : cl.X;
            int y = st.VerticalAlignment == GridVerticalAlignment.Middle ? cl.Y + (cl.Height - s) / 2 : st.VerticalAlignment == GridVerticalAlignment.Bottom ? cl.Bottom - s : cl.Y;
            ButtonState bs = (IsChecked(st) ? ButtonState.Checked : ButtonState.Normal) | (st.CellAppearance == GridCellAppearance.Flat ? ButtonState.Flat : 0)
                | (st.Enabled ? 0 : ButtonState.Inactive);
            ControlPaint.DrawCheckBox(g, new Rectangle(x, y, s, s), bs);
        }

        protected override void OnClick(int r, int c, MouseEventArgs e)
        {
            if (!GetCellLayout(r, c, Grid.GetViewStyle(r, c, false)).ClientRectangle.Contains(e.Location)) return;
            var a = new GridCellClickEventArgs(r, c, e);
            Grid.RaiseCheckBoxClick(a);
            if (a.Cancel) return;
            GridStyleInfo cell = Grid.Model[r, c];
            // Reads "1" or "true" as checked and toggles between 1 and 0, whereas the library
            // takes the checked and unchecked values from the style's check box options.
            cell.CellValue = IsChecked(cell) ? 0 : 1;
        }
    }

    internal class PushButtonRenderer : GridCellRendererBase
    {
        internal PushButtonRenderer(GridControlBase g, GridCellModelBase m) : base(g, m) { }

        protected override void OnDraw(Graphics g, Rectangle rc, int r, int c, GridStyleInfo st)
        {
            Rectangle cl = RemoveMargins(rc, st);
            if (cl.Width < 4 || cl.Height < 4) return;
            if (st.CellAppearance == GridCellAppearance.Flat)
            {
                g.FillRectangle(SystemBrushes.Control, cl);
                ControlPaint.DrawBorder(g, cl, SystemColors.ControlDark, ButtonBorderStyle.Solid);
            }
            else ControlPaint.DrawButton(g, cl, ButtonState.Normal);
            var text = new GridStyleInfo();
            text.MergeFrom(st);
            text.HorizontalAlignment = GridHorizontalAlignment.Center; text.VerticalAlignment = GridVerticalAlignment.Middle; text.WrapText = false;
            DrawText(g, st.Description, cl, text);
        }

        protected override void OnClick(int r, int c, MouseEventArgs e)
        {
            if (GetCellLayout(r, c, Grid.GetViewStyle(r, c, false)).ClientRectangle.Contains(e.Location))
                Grid.RaiseCellButtonClicked(r, c, 0);
        }
    }

    /// <summary>A number with up and down buttons; a button click raises CellButtonClicked, then steps the number.</summary>
    internal class NumericUpDownRenderer : GridTextBoxCellRenderer
    {
        const int ButtonWidth = 15;
        internal NumericUpDownRenderer(GridControlBase g, GridCellModelBase m) : base(g, m) { }
        internal override TextBoxBase CreateTextBox() { return new System.Windows.Forms.TextBox(); }

        static bool HasButtons(GridStyleInfo st) { return st.ShowButtons != GridShowButtons.Hide && st.Enabled; }

        Rectangle Buttons(Rectangle cl, GridStyleInfo st)
        {
            Rectangle r = Inside(cl, st);
            return new Rectangle(r.Right - ButtonWidth, r.Y, ButtonWidth, r.Height);
        }

        internal override Rectangle EditBounds(Rectangle cell, GridStyleInfo st)
        {
            Rectangle r = base.EditBounds(cell, st);
            if (HasButtons(st)) r.Width = Math.Max(0, r.Width - ButtonWidth);
            return r;
        }

        protected override void OnDraw(Graphics g, Rectangle rc, int r, int c, GridStyleInfo st)
        {
            Rectangle cl = RemoveMargins(rc, st);
            DrawFrame(g, cl, st);
            Rectangle text = Inside(cl, st);
            if (HasButtons(st) && cl.Height >= 8)
            {
                Rectangle b = Buttons(cl, st);
                int h = b.Height / 2;
                ControlPaint.DrawScrollButton(g, new Rectangle(b.X, b.Y, b.Width, h), ScrollButton.Up, ButtonState.Normal);
                ControlPaint.DrawScrollButton(g, new Rectangle(b.X, b.Y + h, b.Width, b.Height - h), ScrollButton.Down, ButtonState.Normal);
                text.Width -= ButtonWidth;
            }
            if (IsEditingAt(r, c))
            {
                Rectangle eb = EditBounds(rc, st);
                if (TextBox.Bounds != eb) TextBox.Bounds = eb;
                return;
            }
            DrawText(g, st.Text, TextArea(text, st), st);
        }

        protected override void OnClick(int r, int c, MouseEventArgs e)
        {
            GridStyleInfo st = Grid.GetViewStyle(r, c, false);
            Rectangle b = Buttons(RemoveMargins(Grid.CellRect(r, c), st), st);
            if (!HasButtons(st) || !b.Contains(e.Location)) { base.OnClick(r, c, e); return; }
            bool up = e.Y < b.Y + b.Height / 2;
            CurrentCell.EndEdit();
            Grid.RaiseCellButtonClicked(r, c, up ? 0 : 1);
            GridStyleInfo cell = Grid.Model[r, c];
            int v;
            if (!int.TryParse(cell.Text.Trim(), out v)) v = 0;
            // Steps by 1, never below 0 and with no upper limit, whereas the library takes the
            // minimum, maximum and step from the style's numeric up-down settings.
            cell.CellValue = Math.Max(0, v + (up ? 1 : -1));
        }
    }
}
