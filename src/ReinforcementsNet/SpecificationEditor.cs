/*
 * A modal settings dialog for reinforcement specifications. It shows three grids on tabs: type
 * info, element specification and steel specification. One toolbar of four buttons and one legend
 * label are shared by all three grids, and every toolbar click goes to the grid on the selected
 * tab. Grids are filled when the form is shown, when a page is entered, and when the XML checkbox
 * changes. On close, OK saves all three grids, and any other close reloads them. Esc closes the
 * dialog as Cancel unless the key came from inside a combo box, menu or edit window.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Multicad;
using Multicad.DataServices;
using Multicad.AplicationServices;
using Multicad.Geometry;
using Multicad.DatabaseServices;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Mapinet.GUI.Controls;        // Классы и методы для работы с мапинет
using static Multicad.Reinforcements.Manager;
using Multicad.Reinforcements;

namespace ReinforcementsNet
{
    public class SpecificationEditor : Form, IMgdDialog
    {
        private IContainer components;
        private McToolStrip ToolStrip;
        private TabControl TabControl;
        private TabPage ElementSpecificationPage;
        private TabPage SteelSpecificationPage;
        private TabPage TypesInfoPage;
        private Button OK;
        private ToolStripButton btn_CreateType;
        private ToolStripButton btn_SetDefault;
        private ToolStripButton btn_Delete;
        private ToolStripButton btn_CreateSubType;
        private CheckBox checkBox;
        private Label label;

        /// <summary>
        /// Win32 message and virtual-key codes that ProcessCmdKey uses to pick out an Esc key
        /// press.
        /// </summary>
        private const int WM_KEYDOWN = 0x0100;
        private const int VK_ESCAPE = 0x1B;

        // Страницы с настройками арматурных элементов
        ElementSpecificationGrid ElementSpecification = new ElementSpecificationGrid();

        // Страницы с настройками металла
        SteelSpecificationGrid SteelSpecification = new SteelSpecificationGrid();

        // Страницы с информацией об элементах
        TypesInfoGrid TypesInfo = new TypesInfoGrid();

        public SpecificationEditor()
        {
            McInitializeComponent();

            ElementSpecificationPage.Controls.Add(ElementSpecification);
            SteelSpecificationPage.Controls.Add(SteelSpecification);
            TypesInfoPage.Controls.Add(TypesInfo);

            btn_CreateType.Image = new Bitmap(
                McContext.CommonImageList.Images[209]);
            btn_CreateSubType.Image = new Bitmap(
                McContext.CommonImageList.Images[204]);
            btn_SetDefault.Image = new Bitmap(
                McContext.CommonImageList.Images[243]);
            btn_Delete.Image = new Bitmap(
                McContext.CommonImageList.Images[3]);

            // The three grids get the same four button instances and the same label, so the tab
            // being shown decides what those controls reflect. The Enter handlers below refresh
            // them for that reason.
            ElementSpecification.CreateTypeBtn = btn_CreateType;
            ElementSpecification.SetDefaultBtn = btn_SetDefault;
            ElementSpecification.DeleteBtn = btn_Delete;
            ElementSpecification.CreateSubTypeBtn = btn_CreateSubType;
            ElementSpecification.Legend = label;            

            SteelSpecification.CreateTypeBtn = btn_CreateType;
            SteelSpecification.SetDefaultBtn = btn_SetDefault;
            SteelSpecification.DeleteBtn = btn_Delete;
            SteelSpecification.CreateSubTypeBtn = btn_CreateSubType;
            SteelSpecification.Legend = label;

            TypesInfo.CreateTypeBtn = btn_CreateType;
            TypesInfo.SetDefaultBtn = btn_SetDefault;
            TypesInfo.DeleteBtn = btn_Delete;
            TypesInfo.CreateSubTypeBtn = btn_CreateSubType;
            TypesInfo.Legend = label;

            // The option defaults to 0 when it is not set, and only the value 1 shows the XML
            // checkbox. Otherwise the checkbox is hidden and the legend label moves left to the
            // checkbox's X position, taking its place.
            int showXmlOption = McContext.GetIntOption("XmlSpecEditor", 0, "Reinforcements");
            checkBox.Visible = showXmlOption == 1;
            if (showXmlOption != 1)
                label.Location = new Point(checkBox.Location.X, label.Location.Y);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls in the usual designer style, but reads resources through
        /// McCompResMan so the host's culture is used. TypesInfoPage is added first, so
        /// SelectedIndex 0 opens the dialog on it.
        /// </summary>
        private void McInitializeComponent()
        {
            McCompResMan resources = new McCompResMan(typeof(SpecificationEditor));
            ToolStrip = new McToolStrip();
            btn_CreateType = new ToolStripButton();
            btn_CreateSubType = new ToolStripButton();
            btn_SetDefault = new ToolStripButton();
            btn_Delete = new ToolStripButton();
            TabControl = new TabControl();
            TypesInfoPage = new TabPage();
            ElementSpecificationPage = new TabPage();
            SteelSpecificationPage = new TabPage();
            OK = new Button();
            checkBox = new CheckBox();
            label = new Label();
            ToolStrip.SuspendLayout();
            TabControl.SuspendLayout();
            SuspendLayout();
            // ToolStrip
            ToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            ToolStrip.Items.AddRange(new ToolStripItem[] { btn_CreateType, btn_CreateSubType, btn_SetDefault, btn_Delete });
            ToolStrip.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
            ToolStrip.Location = new Point(0, 0);
            ToolStrip.Name = "ToolStrip";
            ToolStrip.RenderMode = ToolStripRenderMode.Professional;
            resources.ApplyResources(ToolStrip, "ToolStrip");
            // btn_CreateType
            btn_CreateType.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(btn_CreateType, "btn_CreateType");
            btn_CreateType.Name = "btn_CreateType";
            btn_CreateType.Click += new EventHandler(btn_CreateType_Click);
            // btn_CreateSubType
            btn_CreateSubType.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(btn_CreateSubType, "btn_CreateSubType");
            btn_CreateSubType.Name = "btn_CreateSubType";
            btn_CreateSubType.Click += new EventHandler(btn_CreateSubType_Click);
            // btn_SetDefault
            btn_SetDefault.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(btn_SetDefault, "btn_SetDefault");
            btn_SetDefault.Name = "btn_SetDefault";
            btn_SetDefault.Click += new EventHandler(btn_SetDefault_Click);
            // btn_Delete
            btn_Delete.DisplayStyle = ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(btn_Delete, "btn_Delete");
            btn_Delete.Name = "btn_Delete";
            btn_Delete.Click += new EventHandler(btn_Delete_Click);
            // TabControl
            resources.ApplyResources(TabControl, "TabControl");
            TabControl.Controls.Add(TypesInfoPage);
            TabControl.Controls.Add(ElementSpecificationPage);
            TabControl.Controls.Add(SteelSpecificationPage);
            TabControl.Name = "TabControl";
            TabControl.SelectedIndex = 0;
            TabControl.SelectedIndexChanged += new EventHandler(TabControl_SelectedIndexChanged);
            // TypesInfoPage
            resources.ApplyResources(TypesInfoPage, "TypesInfoPage");
            TypesInfoPage.Name = "TypesInfoPage";
            TypesInfoPage.UseVisualStyleBackColor = true;
            TypesInfoPage.Enter += new EventHandler(TypesInfoPage_Enter);
            // ElementSpecificationPage
            resources.ApplyResources(ElementSpecificationPage, "ElementSpecificationPage");
            ElementSpecificationPage.Name = "ElementSpecificationPage";
            ElementSpecificationPage.UseVisualStyleBackColor = true;
            ElementSpecificationPage.Enter += new EventHandler(ElementSpecificationPage_Enter);
            // SteelSpecificationPage
            resources.ApplyResources(SteelSpecificationPage, "SteelSpecificationPage");
            SteelSpecificationPage.Name = "SteelSpecificationPage";
            SteelSpecificationPage.UseVisualStyleBackColor = true;
            SteelSpecificationPage.Enter += new EventHandler(SteelSpecificationPage_Enter);
            // OK
            resources.ApplyResources(OK, "OK");
            OK.DialogResult = DialogResult.OK;
            OK.Name = "OK";
            OK.UseVisualStyleBackColor = true;
            // checkBox
            resources.ApplyResources(checkBox, "checkBox");
            checkBox.Name = "checkBox";
            checkBox.UseVisualStyleBackColor = true;
            checkBox.CheckedChanged += new EventHandler(checkBox_CheckedChanged);
            // label
            resources.ApplyResources(label, "label");
            label.Name = "label";
            // SpecificationEditor
            AcceptButton = OK;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(checkBox);
            Controls.Add(OK);
            Controls.Add(label);
            Controls.Add(TabControl);
            Controls.Add(ToolStrip);
            Name = "SpecificationEditor";
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            Shown += new EventHandler(SpecificationEditor_Shown);
            FormClosed += new FormClosedEventHandler(SpecificationEditor_FormClosed);
            ToolStrip.ResumeLayout(false);
            ToolStrip.PerformLayout();
            TabControl.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Реализация IMgdDialog и IMgdBaseDialog
        /// </summary>        
        #region IMgdDialog implementation

        public IntPtr GetHandle()
        {
            // Reading Handle makes WinForms create the window handle if it does not exist yet.
            return Handle;
        }

        public bool OnEvent(int Event, object param1, object param2)
        {
            return false;
        }

        public void Clear() { }

        public IMgdDialog createEntity(string typeEntity, List<object> objs)
        {
            return null;
        }

        public void SetUndoPoint(McUndoPoint undoPoint){}

        /// <summary>
        /// Returns true only when the dialog ends with OK. Esc, which sets Cancel in ProcessCmdKey,
        /// and the title-bar close both return false.
        /// </summary>
        public bool ShowForm(System.Windows.Forms.IWin32Window parent)
        {
            if (ShowDialog(parent) == DialogResult.OK)
                return true;
            else
                return false;
        }

        public bool SetValues(List<ExValue> vls)
        {
            return false;
        }

        public List<ExValue> GetValues()
        {
            return null;
        }

        public bool SetParameter(string name, object val)
        {
            return false;
        }


        public object GetParameter(string name)
        {
            return null;
        }

        #endregion

        public bool SetObjects(List<McObjectId> objects)
        {
            return false;
        }

        private void SpecificationEditor_Shown(object sender, EventArgs e)
        {
            try
            {
                // The data source is set on all three grids before any Fill, so the first fill
                // already reads from the source the checkbox selects. Only the selected tab is
                // filled here; the other tabs fill when they are entered.
                TypesInfo.SourceIsXml = checkBox.Checked;
                ElementSpecification.SourceIsXml = checkBox.Checked;
                SteelSpecification.SourceIsXml = checkBox.Checked;
                // Every control on a tab page is cast to SpecificationGrid, so a page must hold
                // nothing but its grid. Any other control throws here, and the catch below
                // shows the error.
                foreach (SpecificationGrid item in TabControl.SelectedTab.Controls)
                {
                    if (item == null)
                        continue;
                    item.Fill();
                    item.ClearSelection();
                    item.UpdateButtonsState();
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Only OK saves the grids, and it writes XML only when the checkbox is ticked. Any other
        /// close (the title bar, Esc, the system) reloads the grids and drops unsaved edits. The
        /// close reason does not tell OK apart: it differs between runtimes.
        /// </summary>
        private void SpecificationEditor_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                switch (DialogResult)
                {
                    case DialogResult.OK:
                        TypesInfo.Save();
                        ElementSpecification.Save();
                        SteelSpecification.Save();
                        if(checkBox.Checked)
                            XmlSettings.SaveToXML();
                        break;
                    default:
                        TypesInfo.Load();
                        ElementSpecification.Load();
                        SteelSpecification.Load();
                        break;
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Fill runs again each time the page is entered, so the grid is rebuilt from its source on
        /// every visit. Unlike the Shown handler, errors here are swallowed and not shown.
        /// </summary>
        private void TypesInfoPage_Enter(object sender, EventArgs e)
        {
            try
            {
                TypesInfo.Fill();
                TypesInfo.UpdateButtonsState();
            }
            catch { }
        }

        private void ElementSpecificationPage_Enter(object sender, EventArgs e)
        {
            try
            {
                ElementSpecification.Fill();
                ElementSpecification.UpdateButtonsState();
            }
            catch { }
        }

        private void SteelSpecificationPage_Enter(object sender, EventArgs e)
        {
            try
            {
                SteelSpecification.Fill();
                SteelSpecification.UpdateButtonsState();
            }
            catch { }
        }

        /// <summary>
        /// The toolbar acts on the current selection, so the grid that has just been shown starts
        /// with no row selected.
        /// </summary>
        private void TabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            foreach (SpecificationGrid item in TabControl.SelectedTab.Controls)
            {
                if (item == null)
                    continue;
                item.ClearSelection();
            }
        }

        /// <summary>
        /// Each toolbar handler reaches only the grids on the selected tab, even though all three
        /// grids hold the same button. Exceptions are swallowed without a message.
        /// </summary>
        private void btn_CreateType_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (SpecificationGrid item in TabControl.SelectedTab.Controls)
                {
                    if (item == null)
                        continue;
                    item.CreateType();
                }
            }
            catch { }
        }

        private void btn_CreateSubType_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (SpecificationGrid item in TabControl.SelectedTab.Controls)
                {
                    if (item == null)
                        continue;
                    item.CreateSubType();
                }
            }
            catch { }
        }

        private void btn_SetDefault_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (SpecificationGrid item in TabControl.SelectedTab.Controls)
                {
                    if (item == null)
                        continue;
                    item.SetSelectedDefault();
                }
            }
            catch { }
        }

        private void btn_Delete_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (SpecificationGrid item in TabControl.SelectedTab.Controls)
                {
                    if (item == null)
                        continue;
                    item.DeleteSelectedRow();
                }
            }
            catch { }
        }

        /// <summary>
        /// Switches the source on all three grids but refills only the visible one. The other grids
        /// pick up the new source the next time their page is entered and Fill runs.
        /// </summary>
        private void checkBox_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                TypesInfo.SourceIsXml = checkBox.Checked;
                ElementSpecification.SourceIsXml = checkBox.Checked;
                SteelSpecification.SourceIsXml = checkBox.Checked;
                foreach (SpecificationGrid item in TabControl.SelectedTab.Controls)
                {
                    if (item == null)
                        continue;
                    item.Fill();
                    item.ClearSelection();
                    item.UpdateButtonsState();
                }
            }
            catch { }
        }


        /// <summary>
        /// A resource manager that first looks up each resource in McContext.GetCulture(). If that
        /// throws, it repeats the lookup through the base overload, which uses its own default
        /// culture.
        /// </summary>
        class McCompResMan : ComponentResourceManager
        {
            System.Globalization.CultureInfo Culture
            {
                get { return McContext.GetCulture(); }
            }

            public McCompResMan(Type t)
                : base(t)
            { }

            public override object GetObject(string name)
            {
                try
                {
                    return base.GetObject(name, Culture);
                }
                catch
                { }
                // Reached only when the culture-specific lookup threw. Any exception from this
                // second call goes to the caller.
                return base.GetObject(name);
            }

            public UnmanagedMemoryStream GetStream(string name)
            {
                try
                {
                    return base.GetStream(name, Culture);
                }
                catch
                { }
                return base.GetStream(name);
            }

            public override string GetString(string name)
            {
                try
                {
                    return base.GetString(name, Culture);
                }
                catch
                { }
                return base.GetString(name);
            }

            /// <summary>
            /// The culture argument is ignored. The two-argument ApplyResources used in
            /// McInitializeComponent also ends up here, because it calls this virtual overload. If
            /// both the host culture and the invariant culture fail, the control silently keeps its
            /// current properties.
            /// </summary>
            public override void ApplyResources(object value, string objectName, System.Globalization.CultureInfo culture)
            {
                try
                {
                    base.ApplyResources(value, objectName, Culture);
                }
                catch
                {
                    try
                    { base.ApplyResources(value, objectName, System.Globalization.CultureInfo.InvariantCulture); }
                    catch { }
                }
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // An Esc press closes the dialog as Cancel only when the key came from a window inside
            // this dialog and no window on the way up is a combo box, menu or edit. For example,
            // Esc while a cell editor is open leaves the dialog open and lets the editor handle
            // the key.
            if (msg.Msg == WM_KEYDOWN && (int)msg.WParam == VK_ESCAPE)
            {
                string[] controlClasses = new string[] { "combobox", "menu", "edit" };
                var hwndList = new List<IntPtr>();
                var classNameList = new List<string>();
                // Walks from the window that received the key up through its parents until it
                // reaches the dialog or a window without a parent, recording each class name in
                // lower case.
                IntPtr current = msg.HWnd;
                while (current != IntPtr.Zero)
                {
                    const int nChars = 256;
                    string name = new string(new char[nChars]);
                    GetClassName(current, name, nChars);
                    // Names are lower-cased and later matched by substring, so any class whose
                    // name contains one of the three words counts as a match.
                    classNameList.Add(name.ToLowerInvariant());
                    hwndList.Add(current);
                    // The walk ends early on reaching the dialog's own handle.
                    if (current == Handle)
                        break;
                    current = GetParent(current);
                }
                // If the walk ended at a window with no parent without meeting this dialog, the
                // key came from outside the dialog and nothing is changed.
                if (hwndList.Contains(Handle))
                {
                    bool classFound = false;
                    for (int i = 0; i < classNameList.Count; i++)
                    {
                        string name = classNameList[i];
                        foreach (string controlClass in controlClasses)
                            if (name.Contains(controlClass))
                            {
                                classFound = true;
                                break;
                            }
                        if (classFound)
                            break;
                    }
                    // Setting DialogResult closes the modal form, and FormClosed then reloads the
                    // grids, dropping unsaved edits.
                    if (!classFound)
                        DialogResult = DialogResult.Cancel;
                }
            }
            // The key is passed to the base handler in every case, including after Cancel has been
            // set.
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// GetParent returns IntPtr.Zero when a window has no parent, and that ends the walk in
        /// ProcessCmdKey.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetParent(IntPtr handle);
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int GetClassName(IntPtr handle, string name, int nMaxCount);
    }
}
