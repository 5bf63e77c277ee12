using System;
using System.Linq;
using System.Windows.Forms;

/// <summary>Shows a dialog as the host does and acts in it once it is on screen, as a user would.</summary>
public static class Dialogs
{
    /// <summary>Runs show (the dialog's own ShowForm); act runs once the dialog is shown and must close it.</summary>
    public static bool Show(Form dialog, Func<bool> show, Action act)
    {
        Exception error = null;
        EventHandler idle = null;
        idle = (s, e) =>
        {
            if (!dialog.Visible) return;
            Application.Idle -= idle;
            try { act(); }
            catch (Exception ex) { error = ex; dialog.Close(); }
        };
        Application.Idle += idle;
        bool result;
        try { result = show(); }
        finally { Application.Idle -= idle; }
        if (error != null) throw new Exception("In the dialog: " + error.Message, error);
        return result;
    }

    /// <summary>Acts once in the first open form that matches, when the code under test shows one.</summary>
    public static void WhenOpen(Func<Form, bool> match, Action<Form> act)
    {
        EventHandler idle = null;
        idle = (s, e) =>
        {
            var form = Application.OpenForms.Cast<Form>().FirstOrDefault(match);
            if (form == null) return;
            Application.Idle -= idle;
            act(form);
        };
        Application.Idle += idle;
    }

    /// <summary>The first control of that type inside root.</summary>
    public static T Find<T>(Control root) where T : Control
    {
        foreach (Control child in root.Controls)
        {
            var found = child as T ?? Find<T>(child);
            if (found != null) return found;
        }
        return null;
    }

    public static Control Named(Control root, string name) { return root.Controls.Find(name, true).Single(); }

    public static void Click(Form dialog, string button)
    {
        ((ToolStripButton)Find<ToolStrip>(dialog).Items[button]).PerformClick();
    }

    /// <summary>Selects the one row, as a click on it does.</summary>
    public static void Select(DataGridView grid, int row)
    {
        grid.ClearSelection();
        grid.Rows[row].Selected = true;
    }

    public static int Row(DataGridView grid, string column, string value)
    {
        return grid.Rows.Cast<DataGridViewRow>().First(r => Multicad.Util.ObjectToString(r.Cells[column].Value).Trim() == value).Index;
    }

    public static string[] Column(DataGridView grid, string column)
    {
        return grid.Rows.Cast<DataGridViewRow>().Select(r => Multicad.Util.ObjectToString(r.Cells[column].Value).Trim()).ToArray();
    }
}
