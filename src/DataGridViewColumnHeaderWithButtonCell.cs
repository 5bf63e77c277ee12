using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Multicad;

/// <summary>
/// Header cell that draws an image at the right edge and raises ButtonClicked when that image is
/// clicked instead of the normal header click.
/// </summary>
public class DataGridViewColumnHeaderWithButtonCell : DataGridViewColumnHeaderCell {
    private Image m_btnImg;
    private string m_sToolTipTitle;
    ToolTip m_tt = new ToolTip();
    private bool m_bMouseOnButton = false;

    public DataGridViewColumnHeaderWithButtonCell() {
        this.m_tt.Active = false;
    }

    /// <summary>
    /// Overridden so copies made by the grid keep the image and tooltip title; without it a cloned
    /// column would lose the button.
    /// </summary>
    public override object Clone() {
        DataGridViewColumnHeaderWithButtonCell result = base.Clone() as DataGridViewColumnHeaderWithButtonCell;
        if (result != null) {

            result.ButtonImage = this.ButtonImage;
            result.ButtonToolTipTitle = this.ButtonToolTipTitle;
        }
        return result;
    }

    public System.Drawing.Image ButtonImage {
        get { return this.m_btnImg; }
        set { this.m_btnImg = value; }
    }

    public String ButtonToolTipTitle {
        get { return this.m_sToolTipTitle; }
        set { this.m_sToolTipTitle = value; }
    }

    public event EventHandler ButtonClicked;

    /// <summary>
    /// Computes a square area fitting the header height inside the borders, then shrinks either the
    /// image or the area so they match, right-aligned and vertically centered.
    /// </summary>
    private Rectangle GetButtonBounds() {
        Rectangle colHeadRect = this.DataGridView.GetCellDisplayRectangle(this.ColumnIndex, this.RowIndex, false);
        Rectangle borderBounds = this.BorderWidths(this.DataGridView.AdvancedColumnHeadersBorderStyle);

        Rectangle btnImgBounds = colHeadRect;
        btnImgBounds.Width -= (borderBounds.Right + borderBounds.Left);
        btnImgBounds.Height -= (borderBounds.Bottom + borderBounds.Top);
        btnImgBounds.Width = System.Math.Min(btnImgBounds.Width, btnImgBounds.Height);
        btnImgBounds.Height = btnImgBounds.Width;

        GraphicsUnit btnImgUnit = GraphicsUnit.Pixel;
        // ButtonImage must be set before the cell is painted or measured, otherwise this
        // dereferences null.
        Rectangle origBtnImgRect = Rectangle.Round(this.m_btnImg.GetBounds(ref btnImgUnit));

        // First scale the image down to fit the square, keeping aspect ratio; e.g. a 32x32 image
        // in a 20 px square becomes 20x20.
        if (origBtnImgRect.Height > btnImgBounds.Height) {
            double newHeightRate = ((double)btnImgBounds.Height) / ((double)origBtnImgRect.Height);
            origBtnImgRect.Height = (int)System.Math.Round((double)(origBtnImgRect.Height * newHeightRate));
            origBtnImgRect.Width = (int)System.Math.Round((double)(origBtnImgRect.Width * newHeightRate));
        }

        if (origBtnImgRect.Width > btnImgBounds.Width) {
            double newWidthRate = ((double)btnImgBounds.Width) / ((double)origBtnImgRect.Width);
            origBtnImgRect.Width = (int)System.Math.Round((double)(origBtnImgRect.Width * newWidthRate));
            origBtnImgRect.Height = (int)System.Math.Round((double)(origBtnImgRect.Height * newWidthRate));
        }

        // Then shrink the target square to the image size in each axis so a small image is drawn at
        // native size rather than stretched; e.g. a 16x8 image in a 20 px square gives 16x8.
        if (origBtnImgRect.Height < btnImgBounds.Height) {
            btnImgBounds.Height = origBtnImgRect.Height;
        }

        if (origBtnImgRect.Width < btnImgBounds.Width) {
            btnImgBounds.Width = origBtnImgRect.Width;
        }

        btnImgBounds.X = colHeadRect.Right - btnImgBounds.Width - borderBounds.Right;
        // Vertical centering: header 24 high and button 16 gives Y offset 4.
        btnImgBounds.Y = colHeadRect.Top + (int)((((colHeadRect.Height - btnImgBounds.Height) * 0.5)));

        return btnImgBounds;
    }

    protected override void Paint(System.Drawing.Graphics graphics, System.Drawing.Rectangle clipBounds, System.Drawing.Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, Object value, Object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts) {
        base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);

        Rectangle btnImgBounds = this.GetButtonBounds();

        GraphicsUnit btnImgUnit = GraphicsUnit.Pixel;
        RectangleF origBtnImgRect = this.m_btnImg.GetBounds(ref btnImgUnit);

        graphics.DrawImage(this.m_btnImg, (RectangleF)btnImgBounds, origBtnImgRect, btnImgUnit);

    }

    protected override void OnMouseClick(DataGridViewCellMouseEventArgs e) {
        Rectangle buttonRect = this.GetButtonBounds();
        // Uses the current cursor position rather than the event coordinates, converting it to
        // grid client space to match GetButtonBounds.
        Point cursorPoint = this.DataGridView.PointToClient(Cursor.Position);

        if (buttonRect.Contains(cursorPoint)) {
            if (this.ButtonClicked != null) {
                this.ButtonClicked(this, new EventArgs());
            }
        } else {
            // Base handling, such as sorting, runs only when the click misses the button.
            base.OnMouseClick(e);
        }
    }

    protected override void OnMouseLeave(int rowIndex) {
        base.OnMouseLeave(rowIndex);
        this.DataGridView.Cursor = Cursors.Default;
        this.m_tt.Active = false;
        this.m_bMouseOnButton = false;
    }

    protected override void OnMouseMove(DataGridViewCellMouseEventArgs e) {
        base.OnMouseMove(e);
        Rectangle buttonRect = this.GetButtonBounds();
        Point cursorPoint = this.DataGridView.PointToClient(Cursor.Position);

        if (buttonRect.Contains(cursorPoint)) {
            // The flag makes cursor and tooltip changes happen once on entering or leaving the
            // button, not on every move.
            if (!this.m_bMouseOnButton) {
                this.m_bMouseOnButton = true;
                this.DataGridView.Cursor = Cursors.Hand;
                // Tooltip text is set only when it differs, avoiding resetting it on each entry.
                if (this.m_tt.GetToolTip(this.DataGridView) != this.m_sToolTipTitle) {
                    this.m_tt.SetToolTip(this.DataGridView, this.m_sToolTipTitle);
                }
                this.m_tt.Active = true;
            }
        } else {
            if (this.m_bMouseOnButton) {
                this.m_bMouseOnButton = false;
                this.DataGridView.Cursor = Cursors.Default;
                this.m_tt.Active = false;
            }
        }
    }
}
