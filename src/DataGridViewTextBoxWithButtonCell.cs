/*
 * Adds a clickable square button at the right edge of a DataGridView text cell. Subclasses supply
 * the click action and decide whether the button shows, whether it has an action and whether
 * editing is allowed. Mouse moves track when the pointer crosses onto or off the button; on the
 * button the grid cursor becomes a hand and a tooltip shared by every cell shows the cell's title.
 * A click on the button runs the action instead of starting an edit. GetButtonBounds gives the
 * button rectangle for hit tests and also narrows the editing panel so the editor stops left of
 * the button.
 */
using System;
using System.Windows.Forms;
using System.Drawing;


public abstract class DataGridViewTextBoxWithButtonCell : DataGridViewTextBoxCell
{

    /// <summary>
    /// Static, so every cell of every grid shares this one tooltip, and the cell under the pointer
    /// puts its own title on it.
    /// </summary>
    static ToolTip m_toolTip;

    protected string m_sToolTipTitle;

    /// <summary>
    /// True while the pointer is over this cell's button, so OnMouseMove acts only when the pointer
    /// crosses the button edge.
    /// </summary>
    private bool m_bMouseOnButton;

    protected abstract void EventOnButtonClick();

    protected abstract bool IsEditEnable();

    protected abstract bool IsButtonVisible();

    protected abstract bool HasEventOnButtonClick();

    /// <summary>
    /// The grid cursor from before the hand cursor was set; it is put back when the pointer leaves
    /// the button.
    /// </summary>
    private Cursor m_SavedCursor = Cursors.Default;

    public DataGridViewTextBoxWithButtonCell()
        : base()
    {

        // Created only for the first cell; each later cell just switches the shared tooltip off.
        if (m_toolTip == null)
        {
            m_toolTip = new ToolTip();
        }

        m_toolTip.Active = false;
    }

    protected virtual Rectangle GetButtonBounds(DataGridViewAdvancedBorderStyle advancedBorderStyle, Rectangle cellBounds)

    {

        try
        {
            // The button is a square as tall as the cell minus borders and 2, set 2 inside the
            // right border and centred vertically. Example: a cell (0,0,100,22) with right and
            // bottom borders of 1 gives height 22-1-2=19, width min(99,19)=19, X=100-19-1-2=78 and
            // Y=(22-19)*0.5 truncated to 1.
            Rectangle borders = BorderWidths(advancedBorderStyle);

            Rectangle button = cellBounds;

            button.Width -= borders.Right + borders.Left;

            button.Height -= borders.Bottom + borders.Top + 2;

            button.Width = Math.Min(button.Width, button.Height);

            button.Height = button.Width;

            button.X = cellBounds.Right - button.Width - borders.Right - 2;

            button.Y = cellBounds.Top + (int)((cellBounds.Height - button.Height) * 0.5);

            return button;
        }
        catch { }

        // Any exception gives an empty rectangle, whose Contains is false for every point, so no
        // click or hover then hits the button.
        return new Rectangle();
    }

    public override Rectangle PositionEditingPanel(Rectangle cellBounds, Rectangle cellClip, DataGridViewCellStyle cellStyle, bool singleVerticalBorderAdded, bool singleHorizontalBorderAdded, bool isFirstDisplayedColumn, bool isFirstDisplayedRow)

    {

        Rectangle rect = base.PositionEditingPanel(cellBounds, cellClip, cellStyle, singleVerticalBorderAdded, singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);

        if (IsButtonVisible())
        {
            // The editor's width ends at the button's left edge less horizontal padding; the panel
            // gets 3 less than that and loses the vertical padding from its height.
            rect.Width = GetButtonBounds(DataGridView.AdvancedCellBorderStyle, cellBounds).Left - cellBounds.Left - Style.Padding.Left - Style.Padding.Right;
            DataGridView.EditingPanel.Height = rect.Height - Style.Padding.Top - Style.Padding.Bottom;
            DataGridView.EditingPanel.Width = rect.Width - 3;

        }
        return rect;

    }

    protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)

    {

        try
        {
            if (((e.Button & MouseButtons.Left) == MouseButtons.Left) && !this.ReadOnly)

            {

                if (IsButtonVisible())
                {

                    // The pointer position is converted to grid client coordinates, the same space
                    // GetCellDisplayRectangle uses, instead of e's cell-relative location.
                    Point mousePoint = DataGridView.PointToClient(Control.MousePosition);

                    Rectangle cellRect = DataGridView.GetCellDisplayRectangle(ColumnIndex, RowIndex, false);


                    if (GetButtonBounds(DataGridView.AdvancedCellBorderStyle, cellRect).Contains(mousePoint))
                    {

                        //ДЕЙСТВИЯ ПО НАЖАТИЮ НА КНОПКУ//

                        EventOnButtonClick();

                        // Returning here keeps a button click from also starting an edit.
                        return;
                    }
                }

                if (IsEditEnable())
                {
                    base.OnMouseClick(e);
                    // Passing true selects all text in the editor when editing starts.
                    DataGridView.BeginEdit(true);
                }
            }
        }
        catch (Exception ex) { MessageBox.Show(ex.Message); }
    }


    protected override void OnMouseLeave(int rowIndex)
    {
        base.OnMouseLeave(rowIndex);

        // Cursor is restored only when it was replaced, which happens only while the mouse is on
        // the button of a cell whose button has a click event.
        if (HasEventOnButtonClick() && m_bMouseOnButton)
        {
            DataGridView.Cursor = m_SavedCursor;
        }

        m_toolTip.Active = false;
        // Clearing the flag means the next entry onto the button saves the cursor again.
        m_bMouseOnButton = false;
    }


    protected override void OnMouseMove(DataGridViewCellMouseEventArgs e)
    {
        base.OnMouseMove(e);

        if (IsButtonVisible())
        {

            Rectangle cellRect = DataGridView.GetCellDisplayRectangle(ColumnIndex, RowIndex, false);

            Rectangle buttonRect = GetButtonBounds(DataGridView.AdvancedCellBorderStyle, cellRect);


            Point mousePoint = DataGridView.PointToClient(Control.MousePosition);

            if (buttonRect.Contains(mousePoint))
            {
                // Acting only on entry keeps the saved cursor as the one from before Hand, not
                // Hand itself.
                if (!m_bMouseOnButton)
                {
                    m_bMouseOnButton = true;

                    if (!this.ReadOnly)
                    {
                        if (HasEventOnButtonClick())
                        {
                            m_SavedCursor = DataGridView.Cursor;
                            DataGridView.Cursor = Cursors.Hand;
                        }

                        // The title is set only when the shared tooltip still holds a different
                        // cell's title.
                        if (m_toolTip.GetToolTip(DataGridView) != this.m_sToolTipTitle)
                        {
                            m_toolTip.SetToolTip(DataGridView, this.m_sToolTipTitle);
                        }
                        m_toolTip.Active = true;
                    }

                }
            }
            else if (m_bMouseOnButton)
            {

                m_bMouseOnButton = false;

                if (HasEventOnButtonClick())
                {
                    DataGridView.Cursor = m_SavedCursor;
                }

                m_toolTip.Active = false;
            }
        }
    }
}
