/*
 * A dialog whose checked list fills the form above a bottom strip holding OK and Cancel. Callers
 * fill Items, may call CheckAll, show the form and read CheckedItems after OK.
 */
using System.Windows.Forms;

namespace Reinforcements.Frame {
    /// <summary>
    /// Список типов элементов с флажками: отмеченные типы войдут в спецификацию.
    /// </summary>
    public class ElementsForm : Form {
        private readonly CheckedListBox _list = new CheckedListBox();

        public ElementsForm() {
            Text = "Типы элементов";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(300, 320);
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            // Both buttons dock right, and the one added later takes the edge, so Cancel sits
            // rightmost with OK to its left.
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            _list.Dock = DockStyle.Fill;
            // A single click toggles an item's check, with no need to select it first.
            _list.CheckOnClick = true;
            // The list is added first so that it docks last and fills the space the bottom panel
            // leaves.
            Controls.Add(_list);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public CheckedListBox.ObjectCollection Items {
            get { return _list.Items; }
        }

        public CheckedListBox.CheckedItemCollection CheckedItems {
            get { return _list.CheckedItems; }
        }

        public void CheckAll() {
            for (int i = 0; i < _list.Items.Count; i++)
                _list.SetItemChecked(i, true);
        }
    }
}
