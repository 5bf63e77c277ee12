/*
 * Adds a clickable image to a DataGridView column header. The image sits at the header's right
 * edge, and clicks on it raise ButtonClicked instead of going to the normal header click handling.
 * GetButtonBounds works out the image rectangle from the cell's current display rectangle on every
 * call. Paint, OnMouseClick and OnMouseMove all use that same rectangle, so drawing and hit
 * testing agree. m_bMouseOnButton remembers whether the pointer was over the image on the last
 * move, so the cursor and tooltip change only when the pointer enters or leaves. ButtonImage must
 * be set before the cell is painted or hovered, because GetButtonBounds reads it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

public class DataGridViewColumnHeaderWithButtonCell : DataGridViewColumnHeaderCell {
    private Image m_btnImg;
    private string m_sToolTipTitle;
    /// <summary>
    /// One tooltip per cell, attached to the grid control itself; it is switched on and off as the
    /// pointer crosses the image area.
    /// </summary>
    ToolTip m_toolTip = new ToolTip();
    private bool m_bMouseOnButton = false;

    public DataGridViewColumnHeaderWithButtonCell() {
        // Start inactive so the tooltip shows only after the pointer first enters the image area.
        this.m_toolTip.Active = false;
    }

    public override object Clone() {
        // The result is null if the base clone is not this type; then null is returned. Otherwise
        // the image and tooltip title are copied onto the clone.
        DataGridViewColumnHeaderWithButtonCell result = base.Clone() as DataGridViewColumnHeaderWithButtonCell;
        if (result != null) {

            result.ButtonImage = this.ButtonImage;
            result.ButtonToolTipTitle = this.ButtonToolTipTitle;
        }
        return result;
    }

    public Image ButtonImage {
        get { return this.m_btnImg; }
        set { this.m_btnImg = value; }
    }

    public String ButtonToolTipTitle {
        get { return this.m_sToolTipTitle; }
        set { this.m_sToolTipTitle = value; }
    }

    public event EventHandler ButtonClicked;

    private Rectangle GetButtonBounds() {
        // Client coordinates of the header in the grid, the same space that PointToClient gives in
        // the mouse handlers.
        Rectangle colHeadRect = this.DataGridView.GetCellDisplayRectangle(this.ColumnIndex, this.RowIndex, false);
        Rectangle borderBounds = this.BorderWidths(this.DataGridView.AdvancedColumnHeadersBorderStyle);

        Rectangle btnImgBounds = colHeadRect;
        btnImgBounds.Width -= (borderBounds.Right + borderBounds.Left);
        btnImgBounds.Height -= (borderBounds.Bottom + borderBounds.Top);
        // The largest square that fits inside the borders; its side is the smaller inner
        // dimension.
        btnImgBounds.Width = Math.Min(btnImgBounds.Width, btnImgBounds.Height);
        btnImgBounds.Height = btnImgBounds.Width;

        GraphicsUnit btnImgUnit = GraphicsUnit.Pixel;
        Rectangle imgRect = Rectangle.Round(this.m_btnImg.GetBounds(ref btnImgUnit));

        // Scale the image down, keeping its aspect ratio, first to fit the height and then to fit
        // the width. Example: a 98x22 inner area gives a 22 px square; a 32x16 image passes the
        // height check and is then scaled by 22/32 to 22x11.
        if (imgRect.Height > btnImgBounds.Height) {
            double newHeightRate = (double)btnImgBounds.Height / imgRect.Height;
            imgRect.Height = (int)Math.Round(imgRect.Height * newHeightRate);
            imgRect.Width = (int)Math.Round(imgRect.Width * newHeightRate);
        }

        if (imgRect.Width > btnImgBounds.Width) {
            double newWidthRate = (double)btnImgBounds.Width / imgRect.Width;
            imgRect.Width = (int)Math.Round(imgRect.Width * newWidthRate);
            imgRect.Height = (int)Math.Round(imgRect.Height * newWidthRate);
        }

        // Then shrink the target square to the image size in each axis so a small image is drawn at
        // native size rather than stretched; e.g. a 16x8 image in a 20 px square gives 16x8.
        if (imgRect.Height < btnImgBounds.Height) {
            btnImgBounds.Height = imgRect.Height;
        }

        if (imgRect.Width < btnImgBounds.Width) {
            btnImgBounds.Width = imgRect.Width;
        }

        // Right-aligned against the right border and centred on the full header height. Continuing
        // the example with a 24 px high header: Y = top + (int)(13 * 0.5) = top + 6.
        btnImgBounds.X = colHeadRect.Right - btnImgBounds.Width - borderBounds.Right;
        btnImgBounds.Y = colHeadRect.Top + (int)((colHeadRect.Height - btnImgBounds.Height) * 0.5);

        return btnImgBounds;
    }

    protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, Object value, Object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts) {
        // The base header is painted first, so the image is drawn on top of its background and
        // text.
        base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);

        Rectangle btnImgBounds = this.GetButtonBounds();

        GraphicsUnit btnImgUnit = GraphicsUnit.Pixel;
        RectangleF origBtnImgRect = this.m_btnImg.GetBounds(ref btnImgUnit);

        // The whole source image is drawn scaled into the computed rectangle, which is taken from
        // GetButtonBounds rather than from cellBounds.
        graphics.DrawImage(this.m_btnImg, btnImgBounds, origBtnImgRect, btnImgUnit);

    }

    protected override void OnMouseClick(DataGridViewCellMouseEventArgs e) {
        Rectangle buttonRect = this.GetButtonBounds();
        // Hit testing uses the live cursor position in grid client coordinates, not the
        // cell-relative location in e.
        Point cursorPoint = this.DataGridView.PointToClient(Cursor.Position);

        if (buttonRect.Contains(cursorPoint)) {
            if (this.ButtonClicked != null) {
                this.ButtonClicked(this, new EventArgs());
            }
        } else {
            // Only clicks outside the image reach the base header click handling.
            base.OnMouseClick(e);
        }
    }

    /// <summary>
    /// Leaving the cell resets the cursor, the tooltip and the flag, so the next entry starts from
    /// the "not on button" state.
    /// </summary>
    protected override void OnMouseLeave(int rowIndex) {
        base.OnMouseLeave(rowIndex);
        this.DataGridView.Cursor = Cursors.Default;
        this.m_toolTip.Active = false;
        this.m_bMouseOnButton = false;
    }

    protected override void OnMouseMove(DataGridViewCellMouseEventArgs e) {
        base.OnMouseMove(e);
        Rectangle buttonRect = this.GetButtonBounds();
        Point cursorPoint = this.DataGridView.PointToClient(Cursor.Position);

        if (buttonRect.Contains(cursorPoint)) {
            // Cursor and tooltip are changed only on the move that enters the image area, not on
            // every move inside it.
            if (!this.m_bMouseOnButton) {
                this.m_bMouseOnButton = true;
                this.DataGridView.Cursor = Cursors.Hand;
                // The tooltip text is reassigned only when it differs from the current title.
                if (this.m_toolTip.GetToolTip(this.DataGridView) != this.m_sToolTipTitle) {
                    this.m_toolTip.SetToolTip(this.DataGridView, this.m_sToolTipTitle);
                }
                this.m_toolTip.Active = true;
            }
        } else {
            if (this.m_bMouseOnButton) {
                this.m_bMouseOnButton = false;
                this.DataGridView.Cursor = Cursors.Default;
                this.m_toolTip.Active = false;
            }
        }
    }
}
