/*
 * Column whose cells are text boxes with an image button, of type
 * DataGridViewTextBoxWithImgButtonCell. Its ButtonImage and ButtonToolTipTitle properties read
 * from the cell template and, when set, write both the template and every existing cell of that
 * type in this column, so old and new cells stay alike; both throw InvalidOperationException when
 * no template is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public class DataGridViewTextBoxWithImgButtonColumn : DataGridViewColumn
{
    /// <summary>
    /// The template cell given here is what the grid clones for the cells of new rows.
    /// </summary>
    public DataGridViewTextBoxWithImgButtonColumn()
        : base(new DataGridViewTextBoxWithImgButtonCell())
    {
    }

    /// <summary>
    /// Hidden from the property grid and from designer serialization, so the template is not
    /// written into form code.
    /// </summary>
    [System.ComponentModel.DesignerSerializationVisibility
        (System.ComponentModel.DesignerSerializationVisibility.Hidden)]
    [System.ComponentModel.Browsable(false)]
    public override DataGridViewCell CellTemplate
    {
        get
        {
            return base.CellTemplate;
        }
        set
        {
            // Ensure that the cell used for the template is a DataGridViewTextBoxWithImgButtonCell.
            if ((value != null) &&
                !(value is DataGridViewTextBoxWithImgButtonCell))
            {
                throw new InvalidCastException("Value provided for CellTemplate must be of type " +
                    "DataGridViewTextBoxWithImgButtonCell or derive from it.");
            }
            // Null passes the check and leaves the column without a template, after which
            // ButtonImage and ButtonToolTipTitle throw.
            base.CellTemplate = value;
        }
    }

    private DataGridViewTextBoxWithImgButtonCell TextBoxWithImgButtonCellTemplate
    {
        get
        {
            // The cast cannot fail, since the setter admits only this cell type or null.
            return (DataGridViewTextBoxWithImgButtonCell)this.CellTemplate;
        }
    }

    public Image ButtonImage
    {
        get
        {
            if (this.TextBoxWithImgButtonCellTemplate == null)
            {
                throw new InvalidOperationException("Operation cannot be completed because " +
                    "this DataGridViewColumn does not have a CellTemplate.");
            }
            return TextBoxWithImgButtonCellTemplate.ButtonImage;
        }
        set
        {

            // The check comes before any cell is touched, so a missing template leaves every cell
            // unchanged.
            if (this.TextBoxWithImgButtonCellTemplate == null)
            {
                throw new InvalidOperationException("Operation cannot be completed because " +
                    "this DataGridViewColumn does not have a CellTemplate.");
            }

            // Set the ButtonImage property on the template cell
            this.TextBoxWithImgButtonCellTemplate.ButtonImage = value;

            // Set the ButtonImage property on all the other cells in the column.
            if (this.DataGridView != null)
            {
                // Iterate through the cells in the column.
                foreach (DataGridViewRow row in this.DataGridView.Rows)
                {
                    // Cells of another type placed in this column are skipped and keep their own
                    // image.
                    DataGridViewTextBoxWithImgButtonCell textBoxWithButtonCell = 
                        row.Cells[this.Index] as DataGridViewTextBoxWithImgButtonCell;
                    if (textBoxWithButtonCell != null)
                    {
                        textBoxWithButtonCell.ButtonImage = value;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Works like ButtonImage, but for the tooltip title of each cell's button.
    /// </summary>
    public string ButtonToolTipTitle
    {
        get
        {
            if (this.TextBoxWithImgButtonCellTemplate == null)
            {
                throw new InvalidOperationException("Operation cannot be completed because " +
                    "this DataGridViewColumn does not have a CellTemplate.");
            }
            return this.TextBoxWithImgButtonCellTemplate.ButtonToolTipTitle;
        }
        set
        {
            if (this.TextBoxWithImgButtonCellTemplate == null)
            {
                throw new InvalidOperationException("Operation cannot be completed because " +
                    "this DataGridViewColumn does not have a CellTemplate.");
            }

            // Set the ButtonToolTipTitle property on the template cell
            TextBoxWithImgButtonCellTemplate.ButtonToolTipTitle = value;

            // Set the ButtonToolTipTitle property on all the other cells in the column.
            if (this.DataGridView != null)
            {
                // Iterate through the cells in the column.
                foreach (DataGridViewRow row in this.DataGridView.Rows)
                {
                    // As with ButtonImage, cells of other types in this column keep their own
                    // title.
                    DataGridViewTextBoxWithImgButtonCell textBoxWithButtonCell = 
                        row.Cells[this.Index] as DataGridViewTextBoxWithImgButtonCell;
                    if (textBoxWithButtonCell != null)
                    {
                        textBoxWithButtonCell.ButtonToolTipTitle = value;
                    }
                }
            }
        }
    }
}
