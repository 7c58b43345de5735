/*
 * Renderer for rich-text grid cells. While the current cell is being edited, it sizes and focuses
 * the grid's text box as the editor; otherwise it paints RTF through a separate static RichTextBox
 * with RichTextPaint. OnInitialize loads the cell value into the editor and clears the modified
 * flag, and OnSaveChanges writes the editor's Rtf back to the model. A context menu offers copy,
 * paste and font changes, enabled from selection and clipboard state. Hovering over an
 * "InPlaceRTB" cell makes it current and starts editing, and clicked links open in a browser.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Syncfusion.Drawing;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;

namespace QBWebConnector
{
	public class InPlaceRichTextCellRenderer : GridTextBoxCellRenderer
	{
		private GridTextBoxControl activeRichTextBox;
		private RichTextBox staticRichTextBox;
		public ContextMenu RtbContextMenu;

		public InPlaceRichTextCellRenderer(GridControlBase grid, GridCellModelBase cellModel) : base(grid, cellModel)
		{
			base.SupportsFocusControl = true;

			
			// The same TextBox is later cast to RichTextBox, so it must be both kinds of control.
			this.activeRichTextBox = this.TextBox as GridTextBoxControl;

			this.staticRichTextBox = new RichTextBox();

			this.activeRichTextBox.BorderStyle = BorderStyle.None;
			this.staticRichTextBox.BorderStyle = BorderStyle.None;

			// contextMenu_Popup finds Copy at index 0 and Paste at index 1. Adding an item before
			// them would enable the wrong entries.
			RtbContextMenu = new ContextMenu(new MenuItem[]{
														new MenuItem("Copy", new EventHandler(copyClick)), 
														new MenuItem("Paste", new EventHandler(pasteClick)),
														new MenuItem("-"),
														new MenuItem("Change Font", new EventHandler(fontClick))
													}
				);


			this.activeRichTextBox.ContextMenu = RtbContextMenu;

			RtbContextMenu.Popup += new EventHandler(contextMenu_Popup);

			((RichTextBox)this.TextBox).LinkClicked += new LinkClickedEventHandler(this.InPlaceRichTextCellRenderer_LinkClicked);
            // The handler is attached to the grid itself, so each renderer that is constructed
            // adds one more.
            Grid.MouseMove += new MouseEventHandler(Grid_MouseMove);
		}


        void Grid_MouseMove(object sender, MouseEventArgs e) {
            int rowIndex, colIndex;
            Grid.PointToRowCol(new System.Drawing.Point(e.X, e.Y), out rowIndex, out colIndex);
            // Only cells whose type is "InPlaceRTB" react; a hover over any other cell does
            // nothing.
            if (Grid.Model[rowIndex, colIndex].CellType == "InPlaceRTB") {
                Grid.CurrentCell.MoveTo(rowIndex, colIndex);
                Grid.CurrentCell.BeginEdit();
            }
        }


		private void contextMenu_Popup(Object sender, EventArgs e)
		{
			
			// Copy is enabled only when there is a selection, and Paste only when the clipboard
			// holds RTF without objects.
			RtbContextMenu.MenuItems[0].Enabled=CanCopy();
			RtbContextMenu.MenuItems[1].Enabled=CanPaste();
		}


		private void copyClick(object sender, EventArgs e)
		{
			Copy();
		}

		private void pasteClick(object sender, EventArgs e)
		{
			Paste();
		}

		private void fontClick(object sender, EventArgs e)
		{
			FontDialog fd = new FontDialog();
			
			fd.ShowColor=true;

			fd.Font = activeRichTextBox.SelectionFont;
			fd.Color = activeRichTextBox.SelectionColor;

			// Pending edits are committed before the modal dialog takes focus. Focus is restored
			// afterwards so the chosen font applies to the editor's selection.
			this.CurrentCell.ConfirmChanges();
					
			if(fd.ShowDialog() != DialogResult.Cancel)
			{
				activeRichTextBox.Focus();
			
				activeRichTextBox.SelectionFont = fd.Font;
				activeRichTextBox.SelectionColor = fd.Color;
			}
			fd.Dispose();
		}

		private void activeRichTextBox_TextChanged(object sender, EventArgs e)
		{
			Grid.CurrentCell.IsModified = true;
		}

        internal static void AssignRtf(RichTextBox rtb, string rtf)
        {
            // Valid RTF is loaded with its formatting. Anything else, such as the string abc, goes
            // to Text and shows literally.
            if (RichTextPaint.IsValidRtf(rtf))
            {
                rtb.Rtf = rtf;
            }
            else
            {
                rtb.Text = rtf;
            }
        }

		protected void FixControlParent(Control control)
		{
			// The editor is reattached when it is hidden or has another parent. It is parked at
			// (10000, 10000), out of view until OnDraw gives it the cell bounds, then added to the
			// grid window and shown.
			if (control.Parent != this.Grid || control.Visible == false)
			{
				// Fix up the control
				control.Location = new Point(10000, 10000);
				control.CausesValidation = false;
				control.Anchor = System.Windows.Forms.AnchorStyles.None;
				control.Dock = DockStyle.None;

				Grid.GetWindow().Controls.Add(control);
     
				control.Visible = true;

				// Make sure that all child controls get attached to this control
				this.SetControl(control);
			}
		}


		protected override void OnInitialize(int rowIndex, int colIndex)
		{
			base.OnInitialize(rowIndex, colIndex);

			
			this.ControlValue = Grid.Model[rowIndex, colIndex].CellValue;

			this.FixControlParent(activeRichTextBox);

			// Null becomes an empty string so ToString below is safe and the editor starts empty.
			if (this.ControlValue == null)
			{
				ControlValue = "";
			}

			AssignRtf(activeRichTextBox, ControlValue.ToString());
			
			// Loading the value is not itself an edit, so the cell starts out unmodified.
			Grid.CurrentCell.IsModified = false;
			
		}

		public override bool CanPaste()
		{
			bool format=false;
			// The clipboard gives no data object at all when it holds nothing.
			IDataObject data=System.Windows.Forms.Clipboard.GetDataObject();
			if(data == null)
				return false;
			string[] str=data.GetFormats();
			
			foreach(string s in str)
			{
				// Only this format counts, so plain text alone leaves Paste disabled.
				if(s == "Rich Text Format Without Objects")
				{
					format=true;
					break;
				}
			}
			return format;
		}

		public override bool CanCopy()
		{
			return (activeRichTextBox.SelectionLength == 0) ? false : true;
		}

		public override bool Copy()
		{
			// Returns false only when the editor has focus and nothing is selected. Otherwise it
			// returns true, even when no copy happens.
			if(HasFocusControl == true && activeRichTextBox.SelectionLength == 0)
				return false;
			if(CurrentCell.HasCurrentCellAt(RowIndex, ColIndex) && this.HasControlValue)
				activeRichTextBox.Copy();
			return true;
		}

		public override bool Paste()
		{
			// A read-only editor refuses first. After that, pasting needs the current cell to be
			// this one and to have a control value.
			if(activeRichTextBox.ReadOnly == true)
				return false;

			if(CurrentCell.HasCurrentCellAt(RowIndex, ColIndex) && this.HasControlValue)
			{
				activeRichTextBox.Paste();
				return true;
			}
			return false;
		}

		protected override void OnDraw(System.Drawing.Graphics g, System.Drawing.Rectangle clientRectangle, int rowIndex, int colIndex, GridStyleInfo style)
		{			
			Rectangle r = this.RemoveMargins(clientRectangle, style);

			// The live editor is used only when all four conditions hold; in every other case the
			// cell is painted.
			if (CurrentCell.HasCurrentCellAt(rowIndex, colIndex) && this.HasControlValue && this.ShouldDrawFocused(rowIndex, colIndex) && this.CurrentCell.IsEditing)
			{
				activeRichTextBox.Bounds = r;
				activeRichTextBox.BackColor = style.BackColor;
	
				if (!activeRichTextBox.Focused)
					activeRichTextBox.Focus();
			}
			else
			{
				//Text for a non-current cell or current cell being updated
				string text;

				// Unsaved edits in the current cell are painted from ControlValue, not from the
				// stored style text.
				if (CurrentCell.HasCurrentCellAt(rowIndex, colIndex) && CurrentCell.IsModified && this.HasControlValue)
					text = ControlValue.ToString();
				else
					text = style.Text;

				
				// Draw Control in cell
				Rectangle textRectangle;
				
				textRectangle = GetCellBoundsCore(rowIndex, colIndex, true);

				// Alpha is forced to 255 so the painted background is opaque.
				Color backColor = Color.FromArgb(255, style.Interior.BackColor);
				// The paint area is inset 1 pixel on the left and 2 on the right.
				r = new Rectangle(r.X + 1, r.Y, r.Width - 3, r.Height);

                RichTextPaint.DrawRichText(g, staticRichTextBox, text,
                    Grid.PrintingMode, Grid.GridBounds, r, textRectangle, backColor,
                    style.WrapText, 100);
			}
		}

		protected override bool OnSaveChanges()
		{
			if (this.HasControlValue)
			{
				// The value is saved as Rtf, so a cell loaded as plain text holds RTF after its
				// first save.
				Grid.Model[RowIndex, ColIndex].CellValue = activeRichTextBox.Rtf;
				Grid.CurrentCell.IsModified = false;
			}

			return true;
		}

		protected override void OnClick(int rowIndex, int colIndex, MouseEventArgs e)
		{
			if (Grid.CurrentCell.HasCurrentCellAt(rowIndex, colIndex))
			{
				GridCellLayout layout = this.GetCellLayout(rowIndex, colIndex, Grid.Model[rowIndex, colIndex]);

				// if clicked inside control area
				bool insideClientArea = layout.ClientRectangle.Contains(new Point(e.X, e.Y));
			
				// If clicked inside cell and ActivateCurrentCellBehavior is set to clicking on the cell
				// or ActivateCurrentCellBehavior is always show then show the control

				bool activateCell = false;

				// The cell activates for a click inside its client area when ClickOnCell is set,
				// or for any click when SetCurrent is set.
				if (insideClientArea && (Grid.Model.Options.ActivateCurrentCellBehavior & GridCellActivateAction.ClickOnCell) != 0 )
					activateCell = true;
				else if ((Grid.Model.Options.ActivateCurrentCellBehavior & GridCellActivateAction.SetCurrent) != 0)
					activateCell = true;

				if (activateCell)
				{
					this.CurrentCell.BeginEdit();

					// When neither SetCurrent nor SelectAll is set, a left click under
					// PositionCaret or ClickOnCell is replayed inside the editor, so the caret
					// lands where the user clicked. The point is made relative to the text
					// rectangle: a click at (130, 48) with the rectangle at (100, 40) becomes (30,
					// 8). Other clicks go to ControlMouseDown.
					if ((Grid.Model.Options.ActivateCurrentCellBehavior & (GridCellActivateAction.SetCurrent | GridCellActivateAction.SelectAll)) == 0)
					{						
						if (e.Button == System.Windows.Forms.MouseButtons.Left &&  ((Grid.Model.Options.ActivateCurrentCellBehavior & (GridCellActivateAction.PositionCaret | GridCellActivateAction.ClickOnCell)) != 0))
						{    
							this.Grid.Update();

							//pass along the click to the cell editor
							Point client = layout.TextRectangle.Location;
							Point location = new Point(e.X - client.X, e.Y - client.Y);

							Syncfusion.Drawing.ActiveXSnapshot.FakeLeftMouseClick(activeRichTextBox, location);
						}
						else
						{
							Point client = layout.TextRectangle.Location;
							Point location = new Point(e.X - client.X, e.Y - client.Y);

							this.ControlMouseDown(this, new MouseEventArgs(e.Button, e.Clicks, location.X, location.Y, 0)); 
						}
					}
					else
					{
						Point client = layout.TextRectangle.Location;
						Point location = new Point(e.X - client.X, e.Y - client.Y);

						this.ControlMouseDown(this, new MouseEventArgs(e.Button, e.Clicks, location.X, location.Y, 0)); 
					}
				}

			}

			// Base handling runs for every click, whether or not the cell was activated.
			base.OnClick(rowIndex, colIndex, e);
		}

		private void InPlaceRichTextCellRenderer_LinkClicked(object sender, System.Windows.Forms.LinkClickedEventArgs e)
		{
			//bring the user to their default browser where the link click takes them
			LaunchBrowser(e.LinkText);
		}

		protected virtual void LaunchBrowser(String linktext)
		{
			try
			{
				System.Diagnostics.Process startProcess = new System.Diagnostics.Process();

				// The link becomes a single quoted argument to iexplore.exe. Quotes inside it
				// become %22 so they cannot end the argument early, and a null link becomes an
				// empty string. A failure to start is shown in a message box.
				startProcess.StartInfo.FileName = "iexplore.exe";
				startProcess.StartInfo.Arguments = "\"" + (linktext ?? "").Replace("\"", "%22") + "\"";
				startProcess.Start();
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("Error: " + ex.ToString());
			}
		}
		
	}
}
