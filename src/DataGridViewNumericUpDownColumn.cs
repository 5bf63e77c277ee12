using System;
using System.Windows.Forms;

/// <summary>
/// Column whose cells hold an int and edit it with a numeric up-down that does not go below
/// Minimum.
/// </summary>
public class DataGridViewNumericUpDownColumn : DataGridViewColumn
{
    public DataGridViewNumericUpDownColumn()
        : base(new DataGridViewNumericUpDownCell())
    {
        ValueType = typeof(int);
    }

    /// <summary>
    /// The smallest value the cells accept; it is passed on to the template and to the cells of
    /// every row.
    /// </summary>
    public int Minimum
    {
        get
        {
            return ((DataGridViewNumericUpDownCell)CellTemplate).Minimum;
        }
        set
        {
            ((DataGridViewNumericUpDownCell)CellTemplate).Minimum = value;
            if (DataGridView == null)
                return;
            foreach (DataGridViewRow row in DataGridView.Rows)
            {
                var cell = row.Cells[Index] as DataGridViewNumericUpDownCell;
                if (cell != null)
                    cell.Minimum = value;
            }
        }
    }
}

/// <summary>
/// Cell holding an int; a typed value below Minimum is raised to it.
/// </summary>
public class DataGridViewNumericUpDownCell : DataGridViewTextBoxCell
{
    public int Minimum { get; set; }

    public override Type EditType
    {
        get { return typeof(DataGridViewNumericUpDownEditingControl); }
    }

    public override Type ValueType
    {
        get { return typeof(int); }
    }

    public override object Clone()
    {
        var cell = (DataGridViewNumericUpDownCell)base.Clone();
        cell.Minimum = Minimum;
        return cell;
    }

    public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
    {
        base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
        // Under Mono the base puts its own text box in place: it is left as it is, ParseFormattedValue reads it
        var control = DataGridView.EditingControl as DataGridViewNumericUpDownEditingControl;
        if (control == null)
            return;
        control.Minimum = Minimum;
        control.Maximum = int.MaxValue;
        int value;
        control.Value = int.TryParse(Convert.ToString(initialFormattedValue), out value) ? Math.Max(value, Minimum) : Minimum;
    }

    public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle,
        System.ComponentModel.TypeConverter formattedValueTypeConverter, System.ComponentModel.TypeConverter valueTypeConverter)
    {
        decimal value;
        if (!decimal.TryParse(Convert.ToString(formattedValue), out value))
            throw new FormatException("Введите целое число");
        return (int)Math.Max(Math.Round(value), Minimum);
    }
}

/// <summary>
/// The numeric up-down shown in a cell while it is edited.
/// </summary>
public class DataGridViewNumericUpDownEditingControl : NumericUpDown, IDataGridViewEditingControl
{
    public DataGridView EditingControlDataGridView { get; set; }
    public int EditingControlRowIndex { get; set; }
    public bool EditingControlValueChanged { get; set; }

    public object EditingControlFormattedValue
    {
        get { return Value.ToString(); }
        set
        {
            decimal number;
            if (decimal.TryParse(Convert.ToString(value), out number))
                Value = Math.Max(Minimum, Math.Min(Maximum, number));
        }
    }

    public Cursor EditingPanelCursor
    {
        get { return Cursors.Default; }
    }

    public bool RepositionEditingControlOnValueChange
    {
        get { return false; }
    }

    public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
    {
        Font = dataGridViewCellStyle.Font;
        ForeColor = dataGridViewCellStyle.ForeColor;
        BackColor = dataGridViewCellStyle.BackColor;
    }

    public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
    {
        switch (keyData & Keys.KeyCode)
        {
            case Keys.Up:
            case Keys.Down:
            case Keys.Left:
            case Keys.Right:
            case Keys.Home:
            case Keys.End:
                return true;
            default:
                return !dataGridViewWantsInputKey;
        }
    }

    public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
    {
        return EditingControlFormattedValue;
    }

    public void PrepareEditingControlForEdit(bool selectAll)
    {
        if (selectAll)
            Select(0, Text.Length);
    }

    protected override void OnValueChanged(EventArgs e)
    {
        base.OnValueChanged(e);
        EditingControlValueChanged = true;
        if (EditingControlDataGridView != null)
            EditingControlDataGridView.NotifyCurrentCellDirty(true);
    }
}
