using System;
using System.Windows.Forms;
using System.Drawing;

/// <summary>
/// ячейка заголовка строки с кнопкой
/// </summary>
public class DataGridViewRowHeaderWithButtonCell : DataGridViewRowHeaderCell
{
    /// <summary>
    /// Картинка кнопки
    /// </summary>
    private Image m_btnImg;
    /// <summary>
    /// заголовок
    /// </summary>
    private string m_sToolTipTitle;
    /// <summary>
    /// ссылка на элемент подсказки
    /// </summary>
    private ToolTip m_toolTip = new ToolTip();
    /// <summary>
    /// флаг указателя стрелки мыши над кнопкой
    /// </summary>
    private bool m_bMouseOnButton;
    /// <summary>
    /// Конструктор 
    /// </summary>
    public DataGridViewRowHeaderWithButtonCell()
    {
        // The tooltip stays off until the pointer is over the button; OnMouseMove switches it on
        // and off.
        m_toolTip.Active = false;
    }
    /// <summary>
    /// Клонировать себя
    /// </summary>
    /// <returns>объект ячейки-клона</returns>
    public override object Clone()
    {
        // The base clone copies the header's value and style; the image and tooltip title are
        // carried over here, while the hover flag and the ToolTip instance are new for each clone.
        DataGridViewRowHeaderWithButtonCell newHeaderCell = base.Clone() as DataGridViewRowHeaderWithButtonCell;

        if (newHeaderCell != null)
        {
            newHeaderCell.ButtonImage = this.ButtonImage;
            newHeaderCell.ButtonToolTipTitle = this.ButtonToolTipTitle;
        }

        return newHeaderCell;
    }
    /// <summary>
    /// Свойство получения/установки картинки кнопки
    /// </summary>
    public Image ButtonImage
    {
        get { return m_btnImg; }
        set { m_btnImg = value; }
    }
    /// <summary>
    /// Свойство получения/установки заголовка
    /// </summary>
    public string ButtonToolTipTitle
    {
        get { return m_sToolTipTitle; }
        set { m_sToolTipTitle = value; }
    }
    /// <summary>
    /// Событие нажатия на кнопку
    /// </summary>
    public event EventHandler ButtonClicked;
    /// <summary>
    /// Метод получения прямоугольника кнопки
    /// </summary>
    /// <param name="bounds">прямоугольник ячейки</param>
    /// <returns>прямоугольник кнопки</returns>
    private Rectangle GetButtonBounds(Rectangle bounds)
    {
        // Assumes the cell is attached to a grid and that an image is set; m_btnImg is used
        // without a null check.
        Rectangle borders = BorderWidths(DataGridView.AdvancedRowHeadersBorderStyle);

        Rectangle buttonArea = bounds;
        buttonArea.Width -= borders.Right + borders.Left;
        buttonArea.Height -= borders.Bottom + borders.Top;

        // The button is square, with its side set by the shorter inner edge of the cell.
        buttonArea.Width = Math.Min(buttonArea.Width, buttonArea.Height);
        buttonArea.Height = buttonArea.Width;

        GraphicsUnit units = GraphicsUnit.Pixel;
        Rectangle imgBounds = Rectangle.Round(m_btnImg.GetBounds(ref units));

        // The image is scaled down to fit the square, keeping its aspect ratio. Example: a 64x32
        // image in a 20 square fits its height first, giving 40x20, then its width, giving 20x10.
        if (imgBounds.Height > buttonArea.Height)
        {
            double ratio = (double)buttonArea.Height / imgBounds.Height;
            imgBounds.Height = (int)Math.Round(imgBounds.Height * ratio);
            imgBounds.Width = (int)Math.Round(imgBounds.Width * ratio);
        }
        if (imgBounds.Width > buttonArea.Width)
        {
            double ratio = (double)buttonArea.Width / imgBounds.Width;
            imgBounds.Width = (int)Math.Round(imgBounds.Width * ratio);
            imgBounds.Height = (int)Math.Round(imgBounds.Height * ratio);
        }
        // When the image is smaller, the area shrinks to the image in each axis; in the example
        // above the area becomes 20x10.
        if (imgBounds.Height < buttonArea.Height)
        {
            buttonArea.Height = imgBounds.Height;
        }
        if (imgBounds.Width < buttonArea.Width)
        {
            buttonArea.Width = imgBounds.Width;
        }

        // Right-aligned inside the border and centred vertically within the cell.
        buttonArea.X = bounds.Right - buttonArea.Width - borders.Right;
        buttonArea.Y = bounds.Top + (int)((bounds.Height - buttonArea.Height) * 0.5);

        return buttonArea;
    }
    /// <summary>
    /// Метод прорисовки кнопки
    /// </summary>
    protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
    {
        // The base header is painted first so the image is drawn on top of it.
        base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);

        Rectangle btnBounds = GetButtonBounds(cellBounds);
        GraphicsUnit units = GraphicsUnit.Pixel;

        graphics.DrawImage(m_btnImg, btnBounds, m_btnImg.GetBounds(ref units), units);
    }
    /// <summary>
    /// Метод позволяющий опрашивать кнопку в нужный момент
    /// </summary>
    protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)
    {
        // A shared row's cell has RowIndex -1, so the bounds come from the event's row.
        Rectangle btnBounds = GetButtonBounds(DataGridView.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false));
        // The current screen pointer position is used rather than e's coordinates, so the test and
        // the bounds both use grid client coordinates.
        Point clickPoint = this.DataGridView.PointToClient(Control.MousePosition);

        if (btnBounds.Contains(clickPoint))
        {
            // The delegate is copied to a local before the null test, so a handler removed between
            // the test and the call cannot cause a null invocation.
            EventHandler handler = ButtonClicked;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }
        else
            base.OnMouseClick(e);
    }
    /// <summary>
    /// Метод обработки реакций мыши
    /// </summary>
    protected override void OnMouseLeave(int rowIndex)
    {
        base.OnMouseLeave(rowIndex);

        // Resets the state left by OnMouseMove when the pointer leaves without crossing the
        // button's edge first.
        this.DataGridView.Cursor = Cursors.Default;
        m_toolTip.Active = false;
        m_bMouseOnButton = false;
    }
    /// <summary>
    /// Обработчик события перемещения курсора мыши
    /// </summary>
    protected override void OnMouseMove(DataGridViewCellMouseEventArgs e)
    {
        base.OnMouseMove(e);
        Rectangle btnBounds = GetButtonBounds(DataGridView.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false));
        Point clickPoint = this.DataGridView.PointToClient(Control.MousePosition);

        if (btnBounds.Contains(clickPoint))
        {
            // The flag means the cursor and tooltip are only changed when the pointer crosses the
            // button's edge, not on every move.
            if (!m_bMouseOnButton)
            {
                m_bMouseOnButton = true;
                this.DataGridView.Cursor = Cursors.Hand;
                // The tooltip is tied to the whole grid, so cells sharing a grid replace each
                // other's text; it is reset only when the text differs.
                if (m_toolTip.GetToolTip(this.DataGridView) != m_sToolTipTitle)
                {
                    m_toolTip.SetToolTip(this.DataGridView, m_sToolTipTitle);
                }
                m_toolTip.Active = true;
            }
        }
        else
        {
            if (m_bMouseOnButton)
            {
                m_bMouseOnButton = false;
                this.DataGridView.Cursor = Cursors.Default;
                m_toolTip.Active = false;
            }
        }
    }
}
