/*
 * Keeps combo-box settings (data source, editing flag and image list) on the column's cell
 * template and copies each change to the matching cells already in the grid. The constructor
 * installs a DataGridViewSimpleComboBoxCell as the template. Rows added later are built from that
 * template, while each property setter first updates the template and then walks the grid's rows
 * to update existing cells. The CellTemplate setter only lets that cell type or null through,
 * which the private cast accessor depends on.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;

public class DataGridViewSimpleComboBoxColumn : DataGridViewColumn
{
    /// <summary>
    /// EnableEditing goes through its own setter here. The column is not yet in a grid, so only the
    /// new template receives true.
    /// </summary>
    public DataGridViewSimpleComboBoxColumn() : base(new DataGridViewSimpleComboBoxCell())
    {
        this.EnableEditing = true;
    }

    public override DataGridViewCell CellTemplate
    {
        get
        {
            return base.CellTemplate;
        }
        set
        {
            // Null passes this check and clears the template. Any other cell type throws, so the
            // cast in SimpleComboBoxCellTemplate can yield null but never fails.
            DataGridViewSimpleComboBoxCell theCellTemplate = value as DataGridViewSimpleComboBoxCell;
            if ((value != null) &&
                (theCellTemplate == null))
            {
                throw new InvalidCastException("Value provided for CellTemplate must be of type DataGridViewSimpleComboboxCell or derive from it.");
            }
            base.CellTemplate = value;
        }
    }
    private DataGridViewSimpleComboBoxCell SimpleComboBoxCellTemplate
    {
        get
        {
            // Null is returned when CellTemplate was set to null. Every property below checks for
            // that and throws InvalidOperationException instead of dereferencing it.
            return (DataGridViewSimpleComboBoxCell)this.CellTemplate;
        }
    }

    public object DataSource
    {
        get
        {
            if (this.SimpleComboBoxCellTemplate == null)
            {
                throw new InvalidOperationException("Operation cannot be completed because this DataGridViewColumn does not have a CellTemplate.");
            }
            return this.SimpleComboBoxCellTemplate.DataSource;
        }
        set
        {
            if (this.SimpleComboBoxCellTemplate == null)
            {
                throw new InvalidOperationException("Operation cannot be completed because this DataGridViewColumn does not have a CellTemplate.");
            }
            // The template is updated first, so rows created after this call start with the new
            // value even when the column has no grid yet.
            this.SimpleComboBoxCellTemplate.DataSource = value;

            // A column not yet added to a grid has no rows to update, so the template change alone
            // is enough.
            if (this.DataGridView != null)
            {
                // Update the existing SimpleComboBoxCells in the column.
                DataGridViewRowCollection dataGridViewRows = this.DataGridView.Rows;
                // The row count is read once before the loop, so the loop covers the rows present
                // when the setter starts.
                int rowCount = dataGridViewRows.Count;

                for (int rowIndex = 0; rowIndex < rowCount; ++rowIndex)
                {
                    // this.Index picks this column's cell in each row. The "as" cast skips any row
                    // whose cell here is of another type, so mixed columns do not throw.
                    DataGridViewSimpleComboBoxCell cell = dataGridViewRows[rowIndex].Cells[this.Index] as DataGridViewSimpleComboBoxCell;
                    if (cell != null)
                    {
                        cell.DataSource = value;
                    }
                }
            }
        }
    }

    public bool EnableEditing
    {
        get
        {
            if (this.SimpleComboBoxCellTemplate == null)
            {
                throw new InvalidOperationException("Operation cannot be completed because this DataGridViewColumn does not have a CellTemplate.");
            }
            return this.SimpleComboBoxCellTemplate.EnableEditing;
        }
        set
        {
            if (this.SimpleComboBoxCellTemplate == null)
            {
                throw new InvalidOperationException("Operation cannot be completed because this DataGridViewColumn does not have a CellTemplate.");
            }
            // Same pattern as DataSource: template first, then each existing cell of this type in
            // the column.
            this.SimpleComboBoxCellTemplate.EnableEditing = value;

            if (this.DataGridView != null)
            {
                // Update the existing SimpleComboBoxCells in the column.
                DataGridViewRowCollection dataGridViewRows = this.DataGridView.Rows;
                int rowCount = dataGridViewRows.Count;

                for (int rowIndex = 0; rowIndex < rowCount; ++rowIndex)
                {
                    DataGridViewSimpleComboBoxCell cell = dataGridViewRows[rowIndex].Cells[this.Index] as DataGridViewSimpleComboBoxCell;
                    if (cell != null)
                    {
                        cell.EnableEditing = value;
                    }
                }
            }
        }
    }

    public List<Image> ImageList
    {
        get
        {
            if (this.SimpleComboBoxCellTemplate == null)
            {
                throw new InvalidOperationException("Operation cannot be completed because this DataGridViewColumn does not have a CellTemplate.");
            }
            return this.SimpleComboBoxCellTemplate.ImageList;
        }
        set
        {
            if (this.SimpleComboBoxCellTemplate == null)
            {
                throw new InvalidOperationException("Operation cannot be completed because this DataGridViewColumn does not have a CellTemplate.");
            }
            // Same pattern again. Each cell and the template are handed the same value object that
            // the caller passed in.
            this.SimpleComboBoxCellTemplate.ImageList = value;

            if (this.DataGridView != null)
            {
                // Update the existing SimpleComboBoxCells in the column.
                DataGridViewRowCollection dataGridViewRows = this.DataGridView.Rows;
                int rowCount = dataGridViewRows.Count;

                for (int rowIndex = 0; rowIndex < rowCount; ++rowIndex)
                {
                    DataGridViewSimpleComboBoxCell cell = dataGridViewRows[rowIndex].Cells[this.Index] as DataGridViewSimpleComboBoxCell;
                    if (cell != null)
                    {
                        cell.ImageList = value;
                    }
                }
            }
        }
    }
}
