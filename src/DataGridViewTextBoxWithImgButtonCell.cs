/*
 * A text-box cell with an image button beside the text. The button is visible only while an image
 * is set, and clicking it raises ButtonClicked with the cell as the argument. The overrides answer
 * the base cell's questions about visibility, click handling, editing and button bounds.
 * GetButtonBounds shrinks the button to the image scaled into the base area, right-aligned and
 * vertically centred. Paint calls the base painting and then draws the image into those same
 * bounds, so what is drawn and the button area agree.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

public class DataGridViewTextBoxWithImgButtonCell : DataGridViewTextBoxWithButtonCell
{
    /// <summary>
    /// Handlers receive the cell itself, so they can read its row, column and value directly.
    /// </summary>
    public delegate void CellButtonClickEventHandler(DataGridViewCell cell);
    private Image m_btnImg;
    public event CellButtonClickEventHandler ButtonClicked;
    protected override void EventOnButtonClick()
    {
        this.ButtonClicked(this);
    }
    /// <summary>
    /// The grid clones cells from the template; the base clone copies the cell's own settings, and
    /// the image and tooltip title must be copied here or new rows lose them.
    /// </summary>
    public override object Clone()
    {
        DataGridViewTextBoxWithImgButtonCell cell = base.Clone() as DataGridViewTextBoxWithImgButtonCell;
        if (cell != null)
        {
            cell.ButtonImage = this.ButtonImage;
            cell.ButtonToolTipTitle = this.ButtonToolTipTitle;
        }
        return cell;
    }

    public Image ButtonImage
    {
        get { return m_btnImg; }
        set { m_btnImg = value; }
    }
    public string ButtonToolTipTitle
    {
        get { return m_sToolTipTitle; }
        set { m_sToolTipTitle = value; }
    }
    protected override Rectangle GetButtonBounds(DataGridViewAdvancedBorderStyle advancedBorderStyle, Rectangle cellBounds)
    {
        // Worked example: base area r is 20×16 and the image is 64×32. Height 32 > 16 gives scale
        // 0.5, so the image becomes 32×16. Width 32 > 20 gives scale 0.625, so it becomes 20×10.
        // The height 10 < 16 then sets r.Height to 10, and the width stays 20.
        Rectangle r = base.GetButtonBounds(advancedBorderStyle, cellBounds);

        // scale the image to some shape up to r
        GraphicsUnit graphicsUnit = GraphicsUnit.Pixel;
        Rectangle imgRect = Rectangle.Round(m_btnImg.GetBounds(ref graphicsUnit));

        double scale;
        // Height is fitted first and width second, so both limits hold afterwards. Both axes use
        // one factor, so the aspect ratio is kept up to rounding.
        if (imgRect.Height > r.Height)
        {
            scale = (double)r.Height / imgRect.Height;
            imgRect.Height = (int)Math.Round(imgRect.Height * scale);
            imgRect.Width = (int)Math.Round(imgRect.Width * scale);
        }
        if (imgRect.Width > r.Width)
        {
            scale = (double)r.Width / imgRect.Width;
            imgRect.Width = (int)Math.Round(imgRect.Width * scale);
            imgRect.Height = (int)Math.Round(imgRect.Height * scale);
        }

        // After the image fits, the button is reduced to the image size in each axis.
        if (imgRect.Height < r.Height)
        {
            r.Height = imgRect.Height;
        }
        if (imgRect.Width < r.Width)
        {
            r.Width = imgRect.Width;
        }

        // BorderWidths returns border thicknesses packed in a Rectangle. Its Right is the right
        // border width, so the button ends just inside that border.
        Rectangle borderRect = this.BorderWidths(advancedBorderStyle);
        r.X = cellBounds.Right - r.Width - borderRect.Right;
        // The spare height is halved and truncated. A cell 24 high with a button 10 high puts the
        // button 7 below the cell top.
        r.Y = cellBounds.Top + (int)((cellBounds.Height - r.Height) / 2.0);
        return r;
    }

    protected override void Paint(Graphics graphics,
                                              Rectangle clipBounds,
                                              Rectangle cellBounds,
                                              int rowIndex,
                                              DataGridViewElementStates cellState,
                                              object value,
                                              object formattedValue,
                                              string errorText,
                                              DataGridViewCellStyle cellStyle,
                                              DataGridViewAdvancedBorderStyle advancedBorderStyle,
                                              DataGridViewPaintParts paintParts)
    {
        base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);

        // The image is drawn after base.Paint, so it lands on top of whatever the base painted in
        // that area.
        if (m_btnImg != null)
        {
            // Draw the image clipped to the cell.
            Rectangle bounds = GetButtonBounds(advancedBorderStyle, cellBounds);
            GraphicsUnit graphicsUnit = GraphicsUnit.Pixel;
            // The source rectangle is the whole image in pixels, so the full image is scaled into
            // the button bounds.
            graphics.DrawImage(m_btnImg, bounds, m_btnImg.GetBounds(ref graphicsUnit), graphicsUnit);
        }
    }
    protected override bool IsEditEnable()
    {
        return true;
    }
    protected override bool IsButtonVisible()
    {
        // The button shows only when an image has been assigned.
        return m_btnImg != null;
    }
    protected override bool HasEventOnButtonClick()
    {
        // Click handling is reported as present only while at least one ButtonClicked handler is
        // subscribed.
        return ButtonClicked != null;
    }
}
