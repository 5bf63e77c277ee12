/*
 * Grid cell that stores a key but shows and edits a display string, picked from a drop-down list
 * under the cell. DataSource is either a KeyedSet<object, string> that maps keys to display text,
 * or a List<string> whose strings are the values themselves. ValueToDisplay maps a key to text for
 * painting and editing, while ParseFormattedValue and ListBoxItemSelected map text back to a key.
 * A button click builds a ListBox, hosts it in the drop-down and commits the picked item through
 * ListBoxItemSelected. The drop-down, the combo used for drawing and the style renderer are
 * static, so every cell of this type shares them.
 */
using Multicad;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

[DesignerCategory("Code")]
public class DataGridViewSimpleComboBoxCell : DataGridViewTextBoxWithButtonCell
{
    public DataGridViewSimpleComboBoxCell()
        : base()
    {
        m_sToolTipTitle = "Показать список";
        // The static members are created by the first cell built and reused by every later one.
        if(m_DropDownList == null)
        {
            m_DropDownList = new ToolStripDropDown();
        }
        if (m_combo == null)
        {
            m_combo = new DataGridViewComboBoxEditingControl();
        }
        // The renderer is made here when visual styles are on, else by the first Paint that finds
        // them on; Paint uses it only while visual styles are on.
        if (m_renderer == null && Application.RenderWithVisualStyles)
        {
            m_renderer = new VisualStyleRenderer(VisualStyleElement.ComboBox.DropDownButton.Normal);
        }
        // Editing through the text box is on by default; IsEditEnable returns this flag.
        EnableEditing = true;
    }

    public override object Clone()
    {
        // The three properties added here are copied by reference, so a clone shares the same data
        // source and image list objects as the cell it came from.
        DataGridViewSimpleComboBoxCell res_cell = base.Clone() as DataGridViewSimpleComboBoxCell;
        if (res_cell != null)
        {
            res_cell.DataSource = DataSource;
            res_cell.EnableEditing = EnableEditing;
            res_cell.ImageList = ImageList;
        }
        return res_cell;
    }

    /// <summary>
    /// Returns the text for Value: the KeyedSet entry for Value when DataSource is such a set, else
    /// Value turned into a string. A null Value, or any exception from the lookup or conversion,
    /// gives an empty string.
    /// </summary>
    private string ValueToDisplay()
    {
        try
        {
            if (Value != null)
            {
                if (DataSource != null)
                {
                    KeyedSet<object, string> set = DataSource as KeyedSet<object, string>;
                    if (set != null)
                        return set[Value];
                }
                return Multicad.Util.ObjectToString(Value);
            }
        }
        catch
        {
        }
        return string.Empty;
    }

    /// <summary>
    /// Maps edited text back to a key when DataSource is a KeyedSet: the first entry in enumeration
    /// order whose key's runtime type is exactly ValueType and whose text equals the input wins.
    /// With no match the input is returned as is; a null input, another kind of DataSource or an
    /// exception falls through to the base parsing.
    /// </summary>
    public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, 
        TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
    {
        try
        {
            if (formattedValue != null)
            {
                string formatted_string = Multicad.Util.ObjectToString(formattedValue);
                if (DataSource != null)
                {
                    KeyedSet<object, string> set = DataSource as KeyedSet<object, string>;
                    if (set != null)
                    {
                        foreach (KeyValuePair<object, string> kv in set)
                        {
                            // Types are compared for equality, so a key of a derived type never
                            // matches.
                            if (kv.Key.GetType() == this.ValueType && kv.Value == formatted_string)
                            {
                                return kv.Key;
                            }
                        }
                        return formattedValue;
                    }
                }
            }
        }
        catch
        {
        }
        return base.ParseFormattedValue(formattedValue, cellStyle, formattedValueTypeConverter, valueTypeConverter);
    }

    public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
    {
        base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);

        // After base setup the text box is given the display text, not the raw key.
        DataGridViewTextBoxEditingControl text = DataGridView.EditingControl as DataGridViewTextBoxEditingControl;
        if(text != null)
        {
            text.Text = ValueToDisplay();
        }
    }

    protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds,
        int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, 
        DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
    {
        try
        {
            // The display text is passed as formattedValue so the base draws the name rather than
            // the stored key.
            string disp_value = ValueToDisplay();
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, disp_value, errorText, cellStyle, advancedBorderStyle, paintParts);

            // The button is drawn only when the background is part of this paint and the source
            // has items.
            if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background)
            {
                if (IsButtonVisible())
                {
                    if (Application.RenderWithVisualStyles)
                    {
                        // если включены визуальные стили - рисуем кнопку выпадающего списка
                        Rectangle button_rect = GetButtonBounds(advancedBorderStyle, cellBounds);
                        // The first cell may have been built while visual styles were off.
                        if (m_renderer == null)
                        {
                            m_renderer = new VisualStyleRenderer(VisualStyleElement.ComboBox.DropDownButton.Normal);
                        }
                        m_renderer.DrawBackground(graphics, button_rect);
                    }
                    else
                    {
                        // если визуальные стили не включены - рисуем комбо
                        m_combo.Bounds = cellBounds;
                        m_combo.Text = disp_value;
                        m_combo.Enabled = !ReadOnly;
                        m_combo.Font = cellStyle.Font;

                        // The combo image is one pixel narrower and shorter than the cell; for a
                        // 100 by 20 cell a 99 by 19 bitmap is drawn at the cell's top-left corner.
                        Rectangle rect_cmb = cellBounds;
                        rect_cmb.Width -= 1;
                        rect_cmb.Height -= 1;
                        Rectangle big_rect = new Rectangle(0, 0, rect_cmb.Width, rect_cmb.Height);

                        Bitmap bitmap = new Bitmap(big_rect.Width, big_rect.Height);
                        m_combo.DrawToBitmap(bitmap, big_rect);
                        graphics.DrawImage(bitmap, rect_cmb);
                        bitmap.Dispose();

                    }
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Commits the list box's selected string: it goes into the active text box, the drop-down
    /// closes, and Value becomes the matching key for a KeyedSet or the string itself for any other
    /// source.
    /// </summary>
    void ListBoxItemSelected(ListBox list_box)
    {
        if (DataSource == null)
        {
            return;
        }
        if (list_box.SelectedItem == null)
        {
            return;
        }
        string selected_item = list_box.SelectedItem as string;
        if (selected_item == null)
        {
            return;
        }
        DataGridViewTextBoxEditingControl editing_control = DataGridView.EditingControl as DataGridViewTextBoxEditingControl;
        if (editing_control != null)
        {
            editing_control.Text = selected_item;
        }
        m_DropDownList.Hide();
        KeyedSet<object, string> set = DataSource as KeyedSet<object, string>;
        if (set != null)
        {
            KeyValuePair<object, string> item = set.FindByValue(selected_item);
            // A result equal to the default pair, with null key and value, leaves Value unchanged.
            if (!item.Equals(default(KeyValuePair<object, string>)))
            {
                this.Value = item.Key;
            }
        }
        else
        {
            this.Value = selected_item;
        }
        // Repaints the grid so the cell shows its new text at once.
        DataGridView.Refresh();
    }

    /// <summary>
    /// A click while the list is open just closes it. Otherwise the list opens only for a KeyedSet
    /// or List&lt;string&gt; source with at least one item.
    /// </summary>
    protected override void EventOnButtonClick()
    {
        if (m_DropDownList.Visible)
        {
            m_DropDownList.Visible = false;
            return;
        }
        if (DataSource == null)
        {
            return;
        }
        IList<string> item_list = null;
        KeyedSet<object, string> set = null;
        if (DataSource is KeyedSet<object, string>)
        {
            set = DataSource as KeyedSet<object, string>;
            item_list = set.Values;
        }
        else if (DataSource is List<string>)
        {

            item_list = DataSource as List<string>;
        }
        else
        {
            return;
        }
        if (item_list == null)
        {
            return;
        }
        if (item_list.Count <= 0)
        {
            return;
        }
        Rectangle cellDisplayRect = DataGridView.GetCellDisplayRectangle(ColumnIndex, RowIndex, false);
        ListBox list_box = new ListBox();
        list_box.Width = cellDisplayRect.Width-2;
        list_box.BorderStyle = System.Windows.Forms.BorderStyle.None;
        list_box.HorizontalScrollbar = true;

        list_box.DrawMode = DrawMode.OwnerDrawFixed;
        // Item height is half the font height plus 3, truncated, then doubled: a font height of 13
        // gives 9.5, then 9, then 18 pixels.
        list_box.ItemHeight = (int)(DataGridView.Font.Height * 0.5 + 3) * 2;
        list_box.Font = DataGridView.Font;
        int items_height = item_list.Count * list_box.ItemHeight;
        // The list may reach down to the grid's bottom edge but is allowed at least 200 pixels,
        // and it is never taller than its items, so 5 items of 18 pixels give 90.
        int max_height = Math.Max(DataGridView.Bottom - cellDisplayRect.Bottom, 200);
        list_box.Height = Math.Min(max_height, items_height);

        list_box.SuspendLayout();
        list_box.DrawItem += delegate(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0 || e.Index >= list_box.Items.Count)
            {
                return;
            }
            e.DrawBackground();
            Rectangle text_rect = e.Bounds;
            string item_value = Multicad.Util.ObjectToString(list_box.Items[e.Index]);
            SizeF textSize = e.Graphics.MeasureString(item_value, e.Font);
            // Inflating by half the height difference centres the text vertically in the item.
            text_rect.Inflate(0, (int)((textSize.Height - text_rect.Height) * 0.5));

            // Images pair with items by index; items past the end of ImageList get text only.
            if (ImageList != null && ImageList.Count > 0 && e.Index >= 0 && e.Index < ImageList.Count)
            {
                Image image = ImageList[e.Index];
                Rectangle rect_image = e.Bounds;
                rect_image.Height = Math.Min(rect_image.Height, rect_image.Width);
                rect_image.Width = rect_image.Height;
                Rectangle rectsource = e.Bounds;
                rectsource.Width = Math.Min(rectsource.Width, image.Width);
                rectsource.Height = Math.Min(rectsource.Width, rectsource.Height);
                rectsource.Width = rectsource.Height;

                // The image rectangle is grown to the image's own size around its centre, and the
                // text then starts to its right.
                rect_image.Inflate((int)((image.Width - rect_image.Width) * 0.5), (int)((image.Height - rect_image.Height) * 0.5));
                e.Graphics.DrawImage(image, rect_image);
                text_rect.Width = e.Bounds.Width - rect_image.Width;
                text_rect.X = rect_image.Right;
            }
            SolidBrush solidbrush = new SolidBrush(Color.Black);
            e.Graphics.DrawString(item_value, e.Font, solidbrush, text_rect);
            solidbrush.Dispose();
        };
        // Both a click and any key press commit whichever item is selected at that moment.
        list_box.MouseClick += delegate(object sender, MouseEventArgs e)
        {
            ListBoxItemSelected(list_box);
        };
        list_box.KeyPress += delegate(object sender, KeyPressEventArgs e)
        {
            ListBoxItemSelected(list_box);
        };
        foreach(string item in item_list)
        {
            list_box.Items.Add(item);
        } 
        if (Value != null)
        {
            string cur_value = ValueToDisplay();
            // The current value's text selects its first equal entry in the list, if there is one.
            int current_index = item_list.IndexOf(cur_value);
            if (current_index >= 0 && current_index < list_box.Items.Count)
            {
                list_box.SetSelected(current_index, true);
            }
        }
        list_box.ResumeLayout();
        ToolStripControlHost host = new ToolStripControlHost(list_box);
        host.AutoSize = false;
        host.Margin = new Padding(0, 0, 0, 0);
        // The shared drop-down is emptied first so that only this cell's list is shown; the
        // previous host and its list are disposed with it.
        ToolStripItem[] old_items = new ToolStripItem[m_DropDownList.Items.Count];
        m_DropDownList.Items.CopyTo(old_items, 0);
        m_DropDownList.Items.Clear();
        foreach (ToolStripItem old_item in old_items)
        {
            old_item.Dispose();
        }
        m_DropDownList.Items.Add(host);
        // Opens right under the cell, in grid coordinates, and focuses the list so key presses
        // reach it.
        m_DropDownList.Show(DataGridView, new Point(cellDisplayRect.Left, cellDisplayRect.Bottom));
        list_box.Focus();
    }

    protected override bool IsEditEnable()
    {
        return EnableEditing;
    }

    /// <summary>
    /// The button shows only for a non-empty KeyedSet or List&lt;string&gt; source; any other
    /// source hides it.
    /// </summary>
    protected override bool IsButtonVisible()
    {
        if (DataSource == null)
        {
            return false;
        }
        KeyedSet<object, string> kvset = DataSource as KeyedSet<object, string>;
        if (kvset != null)
        {
            return kvset.Count != 0;
        }
        List<string> list = DataSource as List<string>;
        return list != null && list.Count != 0;
    }

    protected override bool HasEventOnButtonClick()
    {
        return true;
    }
    /// <summary>
    /// Holds a KeyedSet&lt;object, string&gt; or a List&lt;string&gt;; any other type shows no
    /// button and parses through the base.
    /// </summary>
    public object DataSource { get; set; }
    public bool EnableEditing { get; set; }
    /// <summary>
    /// Images matched to the list items by position.
    /// </summary>
    public List<Image> ImageList { get; set; }

    static ToolStripDropDown m_DropDownList;
    static DataGridViewComboBoxEditingControl m_combo;
    static VisualStyleRenderer m_renderer;
}
