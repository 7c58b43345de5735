/*
 * A Syncfusion grid cell model for rich-text cells that measures height with a hidden RichTextBox
 * it owns. CreateRenderer builds an InPlaceRichTextCellRenderer and keeps it in a field.
 * OnQueryPrefferedClientSize uses that renderer to copy the live editor's RTF while the cell is
 * being edited. Otherwise both sizing methods load the cell value through the renderer's
 * AssignRtf, which accepts RTF or plain text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Drawing;
using Syncfusion.Windows.Forms;

namespace QBWebConnector
{
	public class InPlaceRichTextCellModel : GridTextBoxCellModel
	{
		private System.Windows.Forms.RichTextBox rtb;

		private InPlaceRichTextCellRenderer renderer = null;
	
		/// <summary>
		/// Create a new InPlaceRichTextCellModel.
		/// </summary>
		public InPlaceRichTextCellModel(GridModel grid) : base(grid)
        {
			// This box is only for measuring. It is parked off-screen and hidden, so it is never
			// shown.
			rtb = new RichTextBox();
			rtb.ScrollBars = RichTextBoxScrollBars.None;
			rtb.Location = new Point(-1000, -1000);
			rtb.Visible = false;
        }

		public override GridCellRendererBase CreateRenderer(GridControlBase control)
		{
			renderer = new InPlaceRichTextCellRenderer(control, this);
            return renderer;
        }

		protected override Size OnQueryPrefferedClientSize(Graphics g, int rowIndex, int colIndex, GridStyleInfo style, GridQueryBounds queryBounds)
		{										
			Size preferred = new Size(Grid.ColWidths[colIndex], GridCellModelBase.MeasureSampleWString(g, style.GdipFont).Height);
			
			// Width is the column width minus the left and right border margins and the button
			// bar. This makes the text wrap, and so reach its height, as it does in the drawn
			// cell.
			rtb.Width = preferred.Width - (style.BorderMargins.Left + style.BorderMargins.Right + ButtonBarSize.Width);

            // Stored or static content is measured from the cell value. A cell in live edit is
            // measured from the renderer's editor, so unsaved typing counts; this needs
            // CreateRenderer to have run.
            if (Grid.ActiveGridView == null || !Grid.ActiveGridView.CurrentCell.HasCurrentCellAt(rowIndex, colIndex) || Grid.ActiveGridView.CurrentCell.StaticDrawing)
            {
                if (style.CellValue != null)
                {
                    InPlaceRichTextCellRenderer.AssignRtf(rtb, style.CellValue.ToString());
                }
                else
                {
                    // A null value is measured as one empty paragraph.
                    rtb.Rtf = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1033\viewkind4\uc1\pard\f0\fs17\par}";
                }
            }
            else
            {
                rtb.Rtf = ((RichTextBox)renderer.TextBox).Rtf;
            }
            rtb.SelectionLength = 0;
            rtb.SelectionLength = 0;
            rtb.SelectedRtf = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1033\viewkind4\uc1\pard\f0\fs17\par}";
            // Height is the Y of the position after the last character, plus top and bottom border
            // margins and half the selection font height. For example, Y 45, margins 2 and 2, and
            // font height 14 give 45 + 4 + 7 = 56.
            int y = rtb.GetPositionFromCharIndex(rtb.TextLength).Y
                    + style.BorderMargins.Top + style.BorderMargins.Bottom
					+ rtb.SelectionFont.Height/2;

            return new Size(Grid.ColWidths[colIndex], y);
        }

        public override Size CalculatePreferredCellSize(Graphics g, int rowIndex, int colIndex, GridStyleInfo style, GridQueryBounds queryBounds)
        {
            // The base size is kept unchanged when the value is null.
            Size preferred = base.CalculatePreferredCellSize(g, rowIndex, colIndex, style, queryBounds);

            if (style.CellValue != null)
            {
                InPlaceRichTextCellRenderer.AssignRtf(rtb, style.CellValue.ToString());

	            int compareHeight = 0;

				// Math.Max clamps a negative Y to 0. The height becomes that end position, and the
				// width stays the base width.
				int pos = Math.Max(0, rtb.GetPositionFromCharIndex(rtb.TextLength).Y);
                compareHeight = Math.Max(compareHeight, pos);

	            preferred = new Size(preferred.Width, compareHeight);
            }
            return preferred;
        }

	}
}
