/*
 * Provides a grid column whose cells are text boxes with an image button, keeping the button image
 * and tooltip title on the column's cell template. Setting either property writes the template
 * first and then, if the column is already in a grid, pushes the same value into that column's
 * cell in every row.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

/// <summary>
/// Column whose cells are DataGridViewTextBoxWithImgButtonCell (the abstract
/// DataGridViewTextBoxWithButtonCell with an image button); the button image and tooltip title are
/// held on the template and copied to every existing cell when set.
/// </summary>
public class DataGridViewTextBoxWithButtonColumn : DataGridViewColumn
{
	/// <summary>
	/// The base constructor receives a fresh cell as the template, so the button properties work
	/// right away; they throw only after CellTemplate is later set to null.
	/// </summary>
	public DataGridViewTextBoxWithButtonColumn()
		: base(new DataGridViewTextBoxWithImgButtonCell())
	{
	}


	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Browsable(false)]
	public override DataGridViewCell CellTemplate
	{
		get
		{
			return base.CellTemplate;
		}

		set
		{
			DataGridViewTextBoxWithImgButtonCell textWithButtonCell = value as DataGridViewTextBoxWithImgButtonCell;

			// A null template is accepted and passed to the base, after which ButtonImage and
			// ButtonToolTipTitle throw InvalidOperationException; any other cell type is rejected
			// with InvalidCastException.
			if (value != null && textWithButtonCell == null)
			{
				throw new InvalidCastException("Value provided for CellTemplate must be of type DataGridViewTextBoxWithImgButtonCell or derive from it.");
			}
			base.CellTemplate = value;
		}
	}


	private DataGridViewTextBoxWithImgButtonCell TextBoxWithButtonCellTemplate
	{
		get
		{
			// The cast cannot fail because the CellTemplate setter admits only this cell type or
			// null, and null comes back here as null.
			return (DataGridViewTextBoxWithImgButtonCell)CellTemplate;
		}
	}


	public Image ButtonImage
	{
		get
		{
			if (TextBoxWithButtonCellTemplate == null)
			{
				throw new InvalidOperationException("Operation cannot be completed because this DataGridViewColumn does not have a CellTemplate.");
			}
			return TextBoxWithButtonCellTemplate.ButtonImage;
		}
		set
		{
			if (TextBoxWithButtonCellTemplate == null)
			{
				throw new InvalidOperationException("Operation cannot be completed because this DataGridViewColumn does not have a CellTemplate.");
			}
			// Updating the template first means rows the grid creates later from the template
			// carry the new image as well.
			TextBoxWithButtonCellTemplate.ButtonImage = value;
			// Before the column is added to a grid, only the template changes.
			if (this.DataGridView != null)
			{
				DataGridViewRowCollection rows = this.DataGridView.Rows;
				int rowCount = rows.Count;
				for (int i = 0; i < rowCount; i++)
				{
					// Cells in this column of another type give null here and are left unchanged.
					DataGridViewTextBoxWithImgButtonCell dataGridViewCell = rows[i].Cells[this.Index] as DataGridViewTextBoxWithImgButtonCell;
					if (dataGridViewCell != null)
					{
						dataGridViewCell.ButtonImage = value;
					}
				}
			}
		}
	}

	public string ButtonToolTipTitle
	{
		get
		{
			if (TextBoxWithButtonCellTemplate == null)
			{
				throw new InvalidOperationException("Operation cannot be completed because this DataGridViewColumn does not have a CellTemplate.");
			}
			return TextBoxWithButtonCellTemplate.ButtonToolTipTitle;
		}
		set
		{
			if (TextBoxWithButtonCellTemplate == null)
			{
				throw new InvalidOperationException("Operation cannot be completed because this DataGridViewColumn does not have a CellTemplate.");
			}
			// Follows the same template-then-rows order as ButtonImage.
			TextBoxWithButtonCellTemplate.ButtonToolTipTitle = value;
			if (this.DataGridView != null)
			{
				DataGridViewRowCollection rows = this.DataGridView.Rows;
				int rowCount = rows.Count;
				for (int i = 0; i < rowCount; i++)
				{
					DataGridViewTextBoxWithImgButtonCell dataGridViewCell = rows[i].Cells[this.Index] as DataGridViewTextBoxWithImgButtonCell;
					if (dataGridViewCell != null)
					{
						dataGridViewCell.ButtonToolTipTitle = value;
					}
				}
			}
		}
	}

}
