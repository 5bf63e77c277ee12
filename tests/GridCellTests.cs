/*
 * Draws one-cell grids whose button column, button column header or button row header carries a
 * solid red image, then counts red pixels to check the image is drawn at its own size. Grid fixes
 * every size (column width 100, row and header height 24, row header width 40), so the cells are
 * larger than the 6 × 14 and 16 × 8 images. The second test checks that Clone keeps the value or
 * value type of each button cell type.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

/// <summary>The button cells of the dialogs' grids, drawn and copied as the grid does it.</summary>
public class GridCellTests
{
    static Bitmap Red(int width, int height)
    {
        var image = new Bitmap(width, height);
        using (var g = Graphics.FromImage(image)) g.Clear(Color.Red);
        return image;
    }

    static int RedPixels(Control control)
    {
        using (var picture = new Bitmap(control.Width, control.Height))
        {
            control.DrawToBitmap(picture, new Rectangle(Point.Empty, control.Size));
            int count = 0;
            for (int x = 0; x < picture.Width; x++)
                for (int y = 0; y < picture.Height; y++)
                    if (picture.GetPixel(x, y).ToArgb() == Color.Red.ToArgb()) count++;
            return count;
        }
    }

    static DataGridView Grid(DataGridViewColumn column)
    {
        var grid = new DataGridView { Width = 300, Height = 120, AllowUserToAddRows = false, RowHeadersWidth = 40, ColumnHeadersHeight = 24 };
        grid.Columns.Add(column);
        column.Width = 100;
        grid.Rows.Add();
        grid.Rows[0].Height = 24;
        // CreateControl gives the grid a handle so DrawToBitmap can paint it.
        grid.CreateControl();
        return grid;
    }

    [Fact]
    public void ButtonImagesSmallerThanTheButtonKeepTheirOwnSize()
    {
        var cellColumn = new DataGridViewTextBoxWithButtonColumn { ButtonImage = Red(6, 14) };
        using (var grid = Grid(cellColumn))
            Assert.Equal(6 * 14, RedPixels(grid));

        var headerColumn = new DataGridViewTextBoxColumn { HeaderCell = new DataGridViewColumnHeaderWithButtonCell { ButtonImage = Red(16, 8) } };
        using (var grid = Grid(headerColumn))
            Assert.Equal(16 * 8, RedPixels(grid));

        using (var grid = Grid(new DataGridViewTextBoxColumn()))
        {
            // The row header is replaced after the row exists, so the new cell is the one drawn.
            grid.Rows[0].HeaderCell = new DataGridViewRowHeaderWithButtonCell { ButtonImage = Red(16, 8) };
            Assert.Equal(16 * 8, RedPixels(grid));
        }
    }

    [Fact]
    public void ClonedButtonCellsKeepTheirValueAndType()
    {
        var header = new DataGridViewColumnHeaderWithButtonCell { Value = "Шаг" };
        var rowHeader = new DataGridViewRowHeaderWithButtonCell { Value = "1" };
        var cell = new DataGridViewTextBoxWithImgButtonCell { ValueType = typeof(double) };
        // Clone must carry over Value, and ValueType for the image button cell.
        Assert.Equal("Шаг", ((DataGridViewCell)header.Clone()).Value);
        Assert.Equal("1", ((DataGridViewCell)rowHeader.Clone()).Value);
        Assert.Equal(typeof(double), ((DataGridViewCell)cell.Clone()).ValueType);
    }
}
