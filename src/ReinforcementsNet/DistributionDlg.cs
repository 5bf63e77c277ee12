/*
 * Edits an assembly distribution in the current drawing through a modal grid dialog. The host
 * passes the distribution id and the selectable pieces through SetParameter and SetObjects, then
 * calls ShowForm; on Shown, UpdateDialog fills the grid from the distribution or, failing that,
 * from rows still left in the grid. Each row is either a range (piece, view, length, count, step,
 * summed length) or an indent row whose mark is a null McObjectId, and a blank last row lets the
 * user add a piece. Every cell edit goes through dataGridView_CellValueChanged, which writes the
 * change into m_AsmDistrib, commits it with UpdateAssemblyDistribution and reads recalculated
 * values back. Exactly one of the Amount, Interval and Summ columns is locked at a time, and edits
 * re-solve the locked value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Multicad;
// предоставляет доступ к функциям, управляющим приложением (грани
// между приложением и окружением).
using Multicad.AplicationServices;
using Multicad.DataServices;
// Базовые объекты системы
using Multicad.DatabaseServices;
// Типы данных для работы с графикой
using Multicad.Geometry;
using Multicad.Reinforcements;
using View = Multicad.Reinforcements.View;

namespace ReinforcementsNet
{
    /// <summary>
    /// State set through SetParameter and SetObjects stays on the instance across ShowForm calls.
    /// The "Reset" parameter clears the distribution and the flags but not the grid rows, which
    /// tryToRestoreTblValues can reuse on the next showing.
    /// </summary>
    public class DistributionDlg : Form, IMgdDialog
    {
        #region Переопределение ResourceManager

        // Переопределение класса ResourceManager для перехвата ошибок при загрузке ресурсов
        private class McCompResMan : ComponentResourceManager
        {
            /// <summary>
            /// Every lookup below asks for this culture first, so resources follow the host
            /// application's language rather than the thread's UI culture.
            /// </summary>
            private System.Globalization.CultureInfo Culture
            {
                get
                {
                    return Multicad.AplicationServices.McContext.GetCulture();
                }
            }

            public McCompResMan(Type t)
                : base(t)
            {
            }

            /// <summary>
            /// Tries the host culture first; an exception there is dropped and the plain overload,
            /// which uses the thread's UI culture, is tried instead, so only a failure of that
            /// second lookup reaches the caller.
            /// </summary>
            public override object GetObject(string name)
            {
                try
                {
                    return base.GetObject(name, this.Culture);
                }
                catch
                {
                }
                return base.GetObject(name);
            }

            /// <summary>
            /// Hides rather than overrides the base GetStream(string), so only calls made through a
            /// McCompResMan reference get the same two-step lookup as GetObject.
            /// </summary>
            public System.IO.UnmanagedMemoryStream GetStream(string name)
            {
                try
                {
                    return base.GetStream(name, this.Culture);
                }
                catch
                {
                }
                return base.GetStream(name);
            }

            /// <summary>
            /// Same fallback as GetObject: host culture first, then the thread's UI culture.
            /// </summary>
            public override string GetString(string name)
            {
                try
                {
                    return base.GetString(name, this.Culture);
                }
                catch
                {
                }
                return base.GetString(name);
            }

            /// <summary>
            /// The culture argument from the caller is ignored: the host culture is tried, then the
            /// invariant culture, and if both throw the control keeps the properties set in code
            /// instead of aborting form construction.
            /// </summary>
            public override void ApplyResources(object value, string objectName, System.Globalization.CultureInfo culture)
            {
                try
                {
                    base.ApplyResources(value, objectName, this.Culture);
                }
                catch
                {
                    try
                    {
                        base.ApplyResources(value, objectName, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                    }
                }
            }
        }

        #endregion

        #region Элементы управления

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridView dataGridView;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnTraj;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.Label labelTotalLength;
        private System.Windows.Forms.TextBox textBoxTotalLength;
        private System.Windows.Forms.Button btnDel;
        private System.Windows.Forms.Button btnDown;
        private System.Windows.Forms.Button btnUp;
        private System.Windows.Forms.ToolTip toolTip;

        #endregion

        #region Закрытые переменные

        private McCompResMan resources = new McCompResMan(typeof(DistributionDlg));
        /// <summary>
        /// lockImg marks a locked (read-only) column header and unlockImg an editable one;
        /// UpdateColumn swaps them on the header whenever a column's lock changes.
        /// </summary>
        private Bitmap lockImg = new Bitmap(McContext.CommonImageList.Images[150]);
        private Bitmap unlockImg = new Bitmap(McContext.CommonImageList.Images[151]);
        /// <summary>
        /// Shown as the button inside Length, Interval and Summ cells; dataGridView_RowsAdded
        /// subscribes measureButton_Clicked to it for each row.
        /// </summary>
        private Bitmap measureImg = new Bitmap(McContext.CommonImageList.Images[268]);

        /// <summary>
        /// Header cells for the three columns of which exactly one is locked; each header's button
        /// runs a handler that locks its own column and unlocks the other two.
        /// </summary>
        private DataGridViewColumnHeaderWithButtonCell headerAmount = new DataGridViewColumnHeaderWithButtonCell();
        private DataGridViewColumnHeaderWithButtonCell headerInterval = new DataGridViewColumnHeaderWithButtonCell();
        private DataGridViewColumnHeaderWithButtonCell headerSumm = new DataGridViewColumnHeaderWithButtonCell();

        /// <summary>
        /// Mark values are McObjectId keys: a real piece id makes the row a range, a null id (the
        /// monolithic-piece entry added by SetObjects) makes it an indent row, and no value at all
        /// marks the blank last row.
        /// </summary>
        private DataGridViewSimpleComboBoxColumn columnMark = new DataGridViewSimpleComboBoxColumn();                // столбец "Марка"
        private DataGridViewSimpleComboBoxColumn columnView = new DataGridViewSimpleComboBoxColumn();                // столбец "Вид"
        private DataGridViewNumericUpDownColumn columnAmount = new DataGridViewNumericUpDownColumn();                // столбец "Количество" детали (начатки)
        private DataGridViewTextBoxWithImgButtonColumn columnLength = new DataGridViewTextBoxWithImgButtonColumn();  // столбец "Длина"
        private DataGridViewTextBoxWithImgButtonColumn columnInterval = new DataGridViewTextBoxWithImgButtonColumn();// столбец "Шаг" детали (начатки)
        private DataGridViewTextBoxWithImgButtonColumn columnSumm = new DataGridViewTextBoxWithImgButtonColumn();    // столбец "Суммарная длина"

        /// <summary>
        /// True until a trajectory is picked or the table is filled from a distribution that
        /// already has ranges; while true, OK asks for a trajectory before closing.
        /// </summary>
        bool m_bNeedSpecifyTrajectory = true;
        /// <summary>
        /// Set while code fills or refreshes the grid; dataGridView_CellValueChanged then only
        /// configures a row's cells and writes nothing into m_AsmDistrib.
        /// </summary>
        bool m_bCellValueChangedInCode = false;
        /// <summary>
        /// The distribution being edited, resolved from the id passed as "AsmDistribID"; while it
        /// is null UpdateDialog leaves the grid as it is.
        /// </summary>
        AssemblyDistribution m_AsmDistrib = null;
        /// <summary>
        /// Length last typed into an indent row; a row newly switched to the monolithic-piece mark
        /// starts with this length. It is 0 until such an entry is made.
        /// </summary>
        double m_rStoredPieceLength = 0;
        /// <summary>
        /// Set through the "NeedUpdateItemName" parameter; UpdateItemName renames the
        /// distribution's item only while it is true.
        /// </summary>
        bool m_bNeedUpdateItemName = false;
        /// <summary>
        /// Reentrancy guard: cell assignments made inside dataGridView_CellValueChanged raise that
        /// event again, and this flag makes the nested call return at once, so code running there
        /// must also write its value into m_AsmDistrib itself, as RecalcCellValue does.
        /// </summary>
        bool m_bCellValueChangedEventNow = false;
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, созданный конструктором форм

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DistributionDlg));
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnTraj = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.labelTotalLength = new System.Windows.Forms.Label();
            this.textBoxTotalLength = new System.Windows.Forms.TextBox();
            this.btnDel = new System.Windows.Forms.Button();
            this.btnDown = new System.Windows.Forms.Button();
            this.btnUp = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeRows = false;
            resources.ApplyResources(this.dataGridView, "dataGridView");
            this.dataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.RowTemplate.ReadOnly = true;
            this.dataGridView.ShowCellToolTips = false;
            this.dataGridView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_CellValueChanged);
            this.dataGridView.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dataGridView_CellValidating);
            this.dataGridView.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.dataGridView_RowsAdded);
            this.dataGridView.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.dataGridView_CellPainting);
            this.dataGridView.SelectionChanged += new System.EventHandler(this.dataGridView_SelectionChanged);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnTraj
            // 
            resources.ApplyResources(this.btnTraj, "btnTraj");
            this.btnTraj.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnTraj.FlatAppearance.BorderSize = 0;
            this.btnTraj.Name = "btnTraj";
            this.btnTraj.UseVisualStyleBackColor = true;
            this.btnTraj.Click += new System.EventHandler(this.btnTraj_Click);
            // 
            // btnHelp
            // 
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.btnHelp.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnHelp.FlatAppearance.BorderSize = 0;
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // labelTotalLength
            // 
            resources.ApplyResources(this.labelTotalLength, "labelTotalLength");
            this.labelTotalLength.Name = "labelTotalLength";
            // 
            // textBoxTotalLength
            // 
            resources.ApplyResources(this.textBoxTotalLength, "textBoxTotalLength");
            this.textBoxTotalLength.Name = "textBoxTotalLength";
            this.textBoxTotalLength.Validated += new System.EventHandler(this.textBoxTotalLength_Validated);
            this.textBoxTotalLength.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxTotalLength_KeyDown);
            this.textBoxTotalLength.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxTotalLength_Validating);
            // 
            // btnDel
            // 
            this.btnDel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnDel.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnDel, "btnDel");
            this.btnDel.Name = "btnDel";
            this.btnDel.UseVisualStyleBackColor = true;
            this.btnDel.Click += new System.EventHandler(this.btnDel_Click);
            // 
            // btnDown
            // 
            this.btnDown.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnDown.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnDown, "btnDown");
            this.btnDown.Name = "btnDown";
            this.btnDown.UseVisualStyleBackColor = true;
            this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
            // 
            // btnUp
            // 
            this.btnUp.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnUp.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnUp, "btnUp");
            this.btnUp.Name = "btnUp";
            this.btnUp.UseVisualStyleBackColor = true;
            this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
            // 
            // DistributionDlg
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.btnUp);
            this.Controls.Add(this.btnDown);
            this.Controls.Add(this.btnDel);
            this.Controls.Add(this.textBoxTotalLength);
            this.Controls.Add(this.labelTotalLength);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnTraj);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.dataGridView);
            this.DoubleBuffered = true;
            this.HelpButton = true;
            this.KeyPreview = true;
            this.Name = "DistributionDlg";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Shown += new System.EventHandler(this.DistributionDlg_Shown);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.DistributionDlg_HelpRequested);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DistributionDlg_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Same layout and event wiring as InitializeComponent, but resources come through
        /// McCompResMan, so texts and sizes use the host culture and a missing entry does not
        /// throw. The constructor calls this one.
        /// </summary>
        private void McInitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            McCompResMan resources = new McCompResMan(typeof(DistributionDlg));
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnTraj = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.labelTotalLength = new System.Windows.Forms.Label();
            this.textBoxTotalLength = new System.Windows.Forms.TextBox();
            this.btnDel = new System.Windows.Forms.Button();
            this.btnDown = new System.Windows.Forms.Button();
            this.btnUp = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeRows = false;
            resources.ApplyResources(this.dataGridView, "dataGridView");
            this.dataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.RowTemplate.ReadOnly = true;
            this.dataGridView.ShowCellToolTips = false;
            this.dataGridView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_CellValueChanged);
            this.dataGridView.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dataGridView_CellValidating);
            this.dataGridView.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.dataGridView_RowsAdded);
            this.dataGridView.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.dataGridView_CellPainting);
            this.dataGridView.SelectionChanged += new System.EventHandler(this.dataGridView_SelectionChanged);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnTraj
            // 
            resources.ApplyResources(this.btnTraj, "btnTraj");
            this.btnTraj.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnTraj.FlatAppearance.BorderSize = 0;
            this.btnTraj.Name = "btnTraj";
            this.btnTraj.UseVisualStyleBackColor = true;
            this.btnTraj.Click += new System.EventHandler(this.btnTraj_Click);
            // 
            // btnHelp
            // 
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.btnHelp.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnHelp.FlatAppearance.BorderSize = 0;
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // labelTotalLength
            // 
            resources.ApplyResources(this.labelTotalLength, "labelTotalLength");
            this.labelTotalLength.Name = "labelTotalLength";
            // 
            // textBoxTotalLength
            // 
            resources.ApplyResources(this.textBoxTotalLength, "textBoxTotalLength");
            this.textBoxTotalLength.Name = "textBoxTotalLength";
            this.textBoxTotalLength.Validated += new System.EventHandler(this.textBoxTotalLength_Validated);
            this.textBoxTotalLength.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxTotalLength_KeyDown);
            this.textBoxTotalLength.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxTotalLength_Validating);
            // 
            // btnDel
            // 
            this.btnDel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnDel.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnDel, "btnDel");
            this.btnDel.Name = "btnDel";
            this.btnDel.UseVisualStyleBackColor = true;
            this.btnDel.Click += new System.EventHandler(this.btnDel_Click);
            // 
            // btnDown
            // 
            this.btnDown.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnDown.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnDown, "btnDown");
            this.btnDown.Name = "btnDown";
            this.btnDown.UseVisualStyleBackColor = true;
            this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
            // 
            // btnUp
            // 
            this.btnUp.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnUp.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnUp, "btnUp");
            this.btnUp.Name = "btnUp";
            this.btnUp.UseVisualStyleBackColor = true;
            this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
            // 
            // DistributionDlg
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.btnUp);
            this.Controls.Add(this.btnDown);
            this.Controls.Add(this.btnDel);
            this.Controls.Add(this.textBoxTotalLength);
            this.Controls.Add(this.labelTotalLength);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnTraj);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.dataGridView);
            this.DoubleBuffered = true;
            this.HelpButton = true;
            this.KeyPreview = true;
            this.Name = "DistributionDlg";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Shown += new System.EventHandler(this.DistributionDlg_Shown);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.DistributionDlg_HelpRequested);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DistributionDlg_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Builds the six columns and their header cells after the layout. The starting lock state
        /// is Summ locked with Amount and Interval editable, matching the images given to each
        /// header; the header handlers keep exactly one of these three columns locked from then on.
        /// </summary>
        public DistributionDlg()
        {
            McInitializeComponent();

            // кнопка блокировки колонки "количество"
            headerAmount.ButtonImage = unlockImg;
            headerAmount.ButtonToolTipTitle = ReinforcementsNet.Properties.Resources.Lock;
            headerAmount.ButtonClicked += new EventHandler(headerAmount_ButtonClicked);
            headerAmount.Value = ReinforcementsNet.Properties.Resources.Amount; //"Количество";

            // кнопка блокировки колонки "шаг"
            headerInterval.ButtonImage = unlockImg;
            headerInterval.ButtonToolTipTitle = ReinforcementsNet.Properties.Resources.Lock;
            headerInterval.ButtonClicked += new EventHandler(headerInterval_ButtonClicked);
            headerInterval.Value = ReinforcementsNet.Properties.Resources.Interval; //"Шаг";

            // кнопка блокировки колонки "суммарная длина"
            headerSumm.ButtonImage = lockImg;
            headerSumm.ButtonToolTipTitle = ReinforcementsNet.Properties.Resources.Unlock;
            headerSumm.ButtonClicked += new EventHandler(headerSumm_ButtonClicked);
            headerSumm.Value = ReinforcementsNet.Properties.Resources.Summ; //"Суммарная длина";

            // столбец "Марка"
            columnMark.Name = "columnMark";
            columnMark.HeaderText = ReinforcementsNet.Properties.Resources.Mark; //"МАРКА";
            columnMark.EnableEditing = false;

            // столбец "Вид"
            columnView.Name = "columnView";
            columnView.HeaderText = ReinforcementsNet.Properties.Resources.View; //"ВИД";
            columnView.EnableEditing = false;

            // столбец "Количество"
            columnAmount.Name = "columnAmount";
            // Amount cells can't go below 1, the same floor RecalcCellValue enforces when it
            // solves for the count.
            columnAmount.Minimum = 1;
            columnAmount.DefaultHeaderCellType = typeof(DataGridViewColumnHeaderWithButtonCell);
            columnAmount.HeaderCell = headerAmount;
            columnAmount.ValueType = typeof(int);

            // столбец "Шаг"
            columnInterval.HeaderText = ReinforcementsNet.Properties.Resources.Interval;
            columnInterval.Name = "columnInterval";
            columnInterval.SortMode = DataGridViewColumnSortMode.NotSortable;
            columnInterval.DefaultHeaderCellType = typeof(DataGridViewColumnHeaderWithButtonCell);
            columnInterval.HeaderCell = headerInterval;
            // The F format shows two decimals in the current culture; the underlying cell values
            // are doubles.
            columnInterval.DefaultCellStyle.Format = "F";
            columnInterval.ValueType = typeof(double);
            columnInterval.ButtonImage = measureImg;
            columnInterval.ButtonToolTipTitle = ReinforcementsNet.Properties.Resources.MeasureDistance;

            // столбец "Суммарная длина"
            columnSumm.HeaderText = ReinforcementsNet.Properties.Resources.Summ;
            columnSumm.Name = "columnSumm";
            columnSumm.ReadOnly = true;
            columnSumm.SortMode = DataGridViewColumnSortMode.NotSortable;
            columnSumm.DefaultHeaderCellType = typeof(DataGridViewColumnHeaderWithButtonCell);
            columnSumm.HeaderCell = headerSumm;
            columnSumm.DefaultCellStyle.Format = "F";
            columnSumm.ValueType = typeof(double);
            columnSumm.ButtonImage = measureImg;
            columnSumm.ButtonToolTipTitle = ReinforcementsNet.Properties.Resources.MeasureDistance;

            // столбец "Длина"
            columnLength.HeaderText = ReinforcementsNet.Properties.Resources.Length;
            columnLength.Name = "columnLength";
            columnLength.SortMode = DataGridViewColumnSortMode.NotSortable;
            columnLength.DefaultCellStyle.Format = "F";
            columnLength.ValueType = typeof(double);
            columnLength.ButtonImage = measureImg;
            columnLength.ButtonToolTipTitle = ReinforcementsNet.Properties.Resources.MeasureDistance;


            // добавим созданные столбцы в таблицу
            DataGridViewColumn[] addedColumns =
                    {columnMark, columnView, columnLength, columnAmount, columnInterval, columnSumm};
            // Array order is display order: Mark, View, Length, Amount, Interval, Summ. Cells are
            // looked up by column Name throughout, so display order doesn't affect those lookups.
            this.dataGridView.Columns.AddRange(addedColumns);

            // установим всплывающие подсказки для кнопок
            this.toolTip.SetToolTip(this.btnDel, ReinforcementsNet.Properties.Resources.DelSelRows); //"Удалить выделенные строки" 
            this.toolTip.SetToolTip(this.btnUp, ReinforcementsNet.Properties.Resources.MoveUp); //"Переместить выделенные строки выше" 
            this.toolTip.SetToolTip(this.btnDown, ReinforcementsNet.Properties.Resources.MoveDown); //"Переместить выделенные строки ниже" 
            this.toolTip.SetToolTip(this.btnHelp, ReinforcementsNet.Properties.Resources.Help); //"Справка" 
            this.toolTip.SetToolTip(this.btnTraj, ReinforcementsNet.Properties.Resources.SpecifyTraj2); //"Указать новую траекторию"  

            // установим изображения для кнопок
            this.btnHelp.Image = new Bitmap(McContext.CommonImageList.Images[0]);
            this.btnTraj.Image = new Bitmap(McContext.CommonImageList.Images[545]);
            this.btnDel.Image = new Bitmap(McContext.CommonImageList.Images[3]);
            this.btnUp.Image = new Bitmap(McContext.CommonImageList.Images[258]);
            this.btnDown.Image = new Bitmap(McContext.CommonImageList.Images[259]);
        }

        public IntPtr GetHandle()
        {
            return this.Handle;
        }

        public bool OnEvent(int Event, object param1, object param2)
        {
            return false;
        }

        public void Clear()
        {
        }

        public IMgdDialog createEntity(string typeEntity, List<object> objs)
        {
            return null;
        }

        public void SetUndoPoint(McUndoPoint undoPoint)
        {
        }

        /// <summary>
        /// Returns true only when the dialog closes with OK, which only btnOK_Click sets; Escape,
        /// the close box and the dialog closing itself after the last range is deleted all return
        /// false.
        /// </summary>
        public bool ShowForm(IWin32Window parent)
        {
            if (ShowDialog(parent) == DialogResult.OK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #region IMgdDialog
        public bool SetValues(List<Multicad.ExValue> vls)
        {
            return false;
        }

        public List<Multicad.ExValue> GetValues()
        {
            return null;
        }

        /// <summary>
        /// Recognizes four names; any other name returns false. A value of the wrong type makes the
        /// cast throw, and the catch turns that into false as well. "Reset" clears the distribution
        /// and flags but keeps the grid rows and m_rStoredPieceLength.
        /// </summary>
        public bool SetParameter(String name, Object val)
        {
            try
            {
                if (name == "Reset")
                {
                    m_AsmDistrib = null;
                    m_bCellValueChangedInCode = false;
                    m_bNeedSpecifyTrajectory = true;
                }
                else if (name == "AsmDistribID")
                {
                    var id = (Multicad.McObjectId)val;
                    // An id that no longer resolves leaves m_AsmDistrib null, so UpdateDialog
                    // fills nothing on the next showing.
                    var rfProject = Manager.GetProject(false);
                    var rfObject = rfProject.GetRFObject(id);
                    if (rfObject != null)
                        m_AsmDistrib = rfObject.Cast<AssemblyDistribution>();
                    else
                        m_AsmDistrib = null;

                }
                else if (name == "DlgImg")
                {
                    // передача иконки от приложения к диалогу, которая потом
                    // будет отображаться в заголовке
                    var imgnumber = (int)val;
                    var iconbitmap = new Bitmap(McContext.CommonImageList.Images[imgnumber]);
                    this.Icon = System.Drawing.Icon.FromHandle(iconbitmap.GetHicon());
                }
                else if (name == "NeedUpdateItemName")
                     m_bNeedUpdateItemName = (bool)val;
                else
                     return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        public Object GetParameter(String name)
        {
            return null;
        }

        /// <summary>
        /// Rebuilds the choices of the Mark column, which every row shares: each id that resolves
        /// to an Item becomes "position - name", ids that fail to resolve are skipped, and a
        /// null-id entry for the monolithic piece is appended last. An empty list returns false and
        /// keeps the previous choices.
        /// </summary>
        public bool SetObjects(List<Multicad.McObjectId> objects)
        {
            try
            {
                if (objects.Count <= 0)
                    return false;

                // заполним колонку с марками деталей
                var marksColumnDataSource = this.columnMark.DataSource as KeyedSet<object, string>;
                if (marksColumnDataSource == null)
                {
                    marksColumnDataSource = new KeyedSet<object, string>();
                    columnMark.DataSource = marksColumnDataSource;
                }
                else
                {
                    marksColumnDataSource.Clear();
                }

                var rfProject = Manager.GetProject(false);

                foreach (var pieceId in objects)
                {
                    try
                    {
                        var piece = rfProject.GetRFObject(pieceId).Cast<Item>();
                        string name = piece.Position + " - " + piece.Name;
                        marksColumnDataSource.Add(pieceId, name);
                    }
                    catch
                    {
                    }
                }
                // This null-id entry is what turns a row into an indent row; every range-or-indent
                // test in this class checks McObjectId.IsNull on the mark value.
                marksColumnDataSource.Add(new McObjectId(), ReinforcementsNet.Properties.Resources.MonolithicPiece); //"Монолитный участок"
            }
            catch
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Вспомогательные функции

        /// <summary>
        /// Each comparison rounds the difference to the given number of decimals (2 by default)
        /// before testing its sign, so values closer than about half a hundredth count as equal:
        /// FEQ(1.004, 1.0) is true because Math.Round(0.004, 2) is 0.
        /// </summary>
        private bool FLT(double dbl1, double dbl2, int precision)
        {
            return Math.Round(dbl1 - dbl2, precision) < 0;
        }

        private bool FLT(double dbl1, double dbl2)
        {
            return FLT(dbl1, dbl2, 2);
        }

        private bool FGT(double dbl1, double dbl2, int precision)
        {
            return Math.Round(dbl1 - dbl2, precision) > 0;
        }

        private bool FGT(double dbl1, double dbl2)
        {
            return FGT(dbl1, dbl2, 2);
        }

        private bool FEQ(double dbl1, double dbl2, int precision)
        {
            return Math.Round(dbl1 - dbl2, precision) == 0;
        }

        private bool FEQ(double dbl1, double dbl2)
        {
            return FEQ(dbl1, dbl2, 2);
        }

        private bool FLE(double dbl1, double dbl2, int precision)
        {
            return Math.Round(dbl1 - dbl2, precision) <= 0;
        }

        private bool FLE(double dbl1, double dbl2)
        {
            return FLE(dbl1, dbl2, 2);
        }

        private bool FGE(double dbl1, double dbl2, int precision)
        {
            return Math.Round(dbl1 - dbl2, precision) >= 0;
        }

        private bool FGE(double dbl1, double dbl2)
        {
            return FGE(dbl1, dbl2, 2);
        }

        /// <summary>
        /// Inverse of GetRangeIndexByRow: counts only rows whose mark is a real piece id and
        /// returns the grid index of the zero-based iRange-th one, or -1 when there are fewer
        /// ranges. Example: rows [indent, A, indent, B] give 1 for range 0 and 3 for range 1.
        /// </summary>
        private int GetRowIndexByRange(int iRange)
        {
            int rangeIndex = -1;
            foreach (DataGridViewRow row in this.dataGridView.Rows)
            {
                if (row.Cells[this.columnMark.Name].Value != null)
                {
                    McObjectId markValue = (McObjectId)row.Cells[this.columnMark.Name].Value;
                    if (!markValue.IsNull)
                    {
                        ++rangeIndex;
                        if (rangeIndex == iRange)
                        {
                            return row.Index;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the number of range rows up to and including iRow, minus one. For a range row
        /// that is its range index in m_AsmDistrib; for an indent row it is the index of the
        /// nearest range above, or -1 when none is above. Rows without a mark are skipped entirely,
        /// so for the blank last row the loop ends and -1 comes back. Example: rows [indent, A,
        /// indent, B, blank] give -1, 0, 0, 1, -1.
        /// </summary>
        private int GetRangeIndexByRow(int iRow)
        {
            int rangeIndex = -1;
            foreach (DataGridViewRow row in this.dataGridView.Rows)
            {
                if (row.Cells[this.columnMark.Name].Value != null)
                {
                    var markValue = (McObjectId)row.Cells[this.columnMark.Name].Value;
                    if (!markValue.IsNull)
                    {
                        ++rangeIndex;
                    }
                    if (row.Index >= iRow)
                    {
                        return rangeIndex;
                    }
                }
            }
            return -1;
        }

        private int GetLeftIndentRowNumber()
        {
            int leftIndentRowNumber = -1;

            object markValue = this.dataGridView.Rows[0].Cells[this.columnMark.Name].Value;
            if (markValue != null)
            {
                if (((McObjectId) markValue).IsNull)
                {
                    leftIndentRowNumber = 0;
                }
            }
            return leftIndentRowNumber;
        }

        private int GetRightIndentRowNumber()
        {
            int rightIndentRowNumber = -1;

            int count = this.dataGridView.Rows.Count;

            object markValue = this.dataGridView.Rows[count - 2].Cells[this.columnMark.Name].Value;
            if (markValue != null)
            {
                if (((McObjectId)markValue).IsNull)
                {
                    rightIndentRowNumber = count - 2;
                }
            }
            return rightIndentRowNumber;
        }
        #endregion

        #region Функции изменения представления таблицы DataGridView

        /// <summary>
        /// Copies one value from m_AsmDistrib into a range row's cell, using the row's range index;
        /// indent rows and rows without a mark are left as they are, and only the five named
        /// columns are handled. Callers here either run inside dataGridView_CellValueChanged or set
        /// m_bCellValueChangedInCode, so the assignment is not written back to the distribution.
        /// </summary>
        private void UpdateDataGridViewCell(int iRow, string sColName)
        {
            this.SuspendLayout();
            try
            {
                DataGridViewRow row = this.dataGridView.Rows[iRow];
                DataGridViewCell cell = row.Cells[sColName];
                object value = row.Cells[this.columnMark.Name].Value;
                if (value == null)
                    return;
                var markValue = (McObjectId)value;
                if (markValue.IsNull)
                    return;
                int iRowRange = GetRangeIndexByRow(iRow);
                if (sColName == this.columnView.Name)
                {
                    cell.Value = m_AsmDistrib.GetRangeViewID(iRowRange);
                }
                else if (sColName == this.columnLength.Name)
                {
                    cell.Value = m_AsmDistrib.GetRangeViewLength(iRowRange);
                }
                else if (sColName == this.columnAmount.Name)
                {
                    cell.Value = m_AsmDistrib.GetRangeCount(iRowRange);
                }
                else if (sColName == this.columnInterval.Name)
                {
                    cell.Value = m_AsmDistrib.GetRangeInterval(iRowRange);
                }
                else if (sColName == this.columnSumm.Name)
                {
                    cell.Value = m_AsmDistrib.GetRangeLength(iRowRange);
                }
            }
            catch
            {
            }
            finally
            {
                this.ResumeLayout();
            }
        }

        /// <summary>
        /// Re-solves the locked Amount or Interval cell of a row from its other cells, writes it to
        /// the cell and to the row's range in m_AsmDistrib. All branches rest on one relation, summ
        /// = amount * length + (amount - 1) * interval, with the interval counted between
        /// neighbouring pieces. Cell values may be strings or typed numbers; any other type falls
        /// back to 0 for lengths and interval and 1 for the count.
        /// </summary>
        private void RecalcCellValue(int iRow, string sColName)
        {
            try
            {
                DataGridViewRow row = this.dataGridView.Rows[iRow];

                DataGridViewCell curCell = row.Cells[sColName];
                DataGridViewCell intervalCell = row.Cells[this.columnInterval.Name];
                DataGridViewCell amountCell = row.Cells[this.columnAmount.Name];
                DataGridViewCell lengthCell = row.Cells[this.columnLength.Name];
                DataGridViewCell summCell = row.Cells[this.columnSumm.Name];

                double dInterval = 0;
                if (intervalCell.Value != null)
                {
                    var intervalType = intervalCell.Value.GetType();
                    if (intervalType == typeof(string))
                    {
                        dInterval = double.Parse((string)intervalCell.Value);
                    }
                    else if (intervalType == typeof(double))
                    {
                        dInterval = (double)intervalCell.Value;
                    }
                }

                double dLength = 0;
                if (lengthCell.Value != null)
                {
                    var lengthType = lengthCell.Value.GetType();
                    if (lengthType == typeof(string))
                    {
                        dLength = double.Parse((string)lengthCell.Value);
                    }
                    else if (lengthType == typeof(double))
                    {
                        dLength = (double)lengthCell.Value;
                    }
                }

                int iAmount = 1;
                if (amountCell.Value != null)
                {
                    var amountType = amountCell.Value.GetType();
                    if (amountType == typeof(string))
                    {
                        iAmount = int.Parse((string)amountCell.Value);
                    }
                    else if (amountType == typeof(int))
                    {
                        iAmount = (int)amountCell.Value;
                    }
                }

                double dSumm = 0;
                if (summCell.Value != null)
                {
                    var summType = summCell.Value.GetType();
                    if (summType == typeof(string))
                    {
                        dSumm = double.Parse((string)summCell.Value);
                    }
                    else if (summType == typeof(double))
                    {
                        dSumm = (double)summCell.Value;
                    }
                }

                if (sColName == this.columnSumm.Name)
                {
                    dSumm = (dInterval + dLength) * iAmount - dInterval;
                    curCell.Value = Math.Round(dSumm, 2);
                    return;
                }

                if (sColName == this.columnAmount.Name)
                {
                    // Largest count that fits into the summed length, never below 1. Example: summ
                    // 47, length 10, interval 5 gives floor(37 / 15) + 1 = 3, which uses 40 of the
                    // 47.
                    iAmount = (int) Math.Floor((dSumm - dLength) / (dLength + dInterval)) + 1;
                    iAmount = Math.Max(iAmount, 1);
                    curCell.Value = iAmount;

                    // Written to the distribution here because the cell assignment above reaches
                    // dataGridView_CellValueChanged only as a nested call that the guard stops.
                    int iRowRange = GetRangeIndexByRow(iRow); 
                    m_AsmDistrib.SetRangeCount(iRowRange, iAmount);
                }
                else if (sColName == this.columnInterval.Name)
                {
                    // A single piece has no gap to solve for, so the old interval is kept.
                    // Example: summ 40, length 10, amount 3 gives (40 - 10) / 2 - 10 = 5.
                    if (iAmount > 1)
                    {
                        dInterval = (dSumm - dLength) / (iAmount - 1) - dLength;
                    }
                    curCell.Value = Math.Round(dInterval, 2);

                    int iRowRange = GetRangeIndexByRow(iRow);
                    m_AsmDistrib.SetRangeInterval(iRowRange, dInterval);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Pushes the edited distribution into the project: calls Update on it, commits that
        /// object, runs the project's deferred tasks, commits the rest and refreshes the current
        /// document's objects. Handlers in this class call it after changing m_AsmDistrib and
        /// mostly read Length and Summ back only afterwards, so the grid shows values from the
        /// updated distribution.
        /// </summary>
        private void UpdateAssemblyDistribution()
        {
            m_AsmDistrib.Update();

            var rfProject = Manager.GetProject(false);
            rfProject.Commit(m_AsmDistrib.ID);
            rfProject.RunDeferredTasks();
            rfProject.Commit();
            rfProject.UpdateCurrentDocumentObjects(false);
        }

        /// <summary>
        /// A view qualifies only when all checks pass: its assembly unit is not the distribution
        /// itself, the unit and the distribution accept each other as child and parent, and the
        /// piece holding the distribution's view can contain the view's piece. Any exception, such
        /// as a container that is not an Item, counts as no.
        /// </summary>
        private bool CanDistribute(View view)
        {
            try
            {
                AssemblyUnit viewAsmUnit = view.AssemblyUnit;
                if (m_AsmDistrib.ID == viewAsmUnit.ID)
                    return false;

                if (!viewAsmUnit.CanBeChildOf(m_AsmDistrib))
                    return false;

                if (!m_AsmDistrib.CanBeParentOf(viewAsmUnit))
                    return false;

                View distribView = m_AsmDistrib.View;
                Item distribPiece = (Item)distribView.Container;
                Item viewPiece = (Item)view.Container;
                return distribPiece.CanContain(viewPiece);
            }
            catch
            {
            }
            return false;
        }  
        
        /// <summary>
        /// Index of the item class icon in the common image list, or -1 when there is no project or
        /// no class for the item's type; the caller range-checks the index before use.
        /// </summary>
        private int GetItemImage(Item item)
        {
            var project = Manager.GetProject(false);
            if (project == null) return -1;
            var itemclass = project.Settings.GetItemClass(item.Type);
            if (itemclass == null) return -1;

            return itemclass.Icon;
        }
        #endregion

        #region Обработка событий

        /// <summary>
        /// Filling happens each time the form is shown, so the distribution and piece list set
        /// through SetParameter and SetObjects since the last showing are used.
        /// </summary>
        private void DistributionDlg_Shown(object sender, EventArgs e)
        {
            Functions.EnableMainWindow(true);

            UpdateDialog();
        }

        /// <summary>
        /// Runs for every added or inserted row, including rows that MoveSelectedRows puts back
        /// into the grid. Only a row that is last when added gets an editable mark cell; its other
        /// cells stay read-only until a mark is chosen.
        /// </summary>
        private void dataGridView_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            SuspendLayout();
            try
            {
                DataGridViewRow addedRow = this.dataGridView.Rows[e.RowIndex];
                // Mono keeps the row's lock when a cell is unlocked: lock the cells instead of the row
                if (addedRow.ReadOnly)
                {
                    addedRow.ReadOnly = false;
                    foreach (DataGridViewCell cell in addedRow.Cells)
                        cell.ReadOnly = true;
                }

                // разрешим выбор марки в последней (пустой) строке
                if (e.RowIndex == this.dataGridView.Rows.Count - 1)
                {
                    addedRow.Cells[this.columnMark.Name].ReadOnly = false;
                }


                // установим кнопку для строки, при нажатии будет открыт диалог для выбора нового вида
                var headerCell = addedRow.HeaderCell as DataGridViewRowHeaderWithButtonCell;
                // A row that already carries the custom header, such as one being re-inserted,
                // keeps its header and its measure-button subscriptions, so each row gets these
                // handlers once.
                if (headerCell == null)
                {
                    headerCell = new DataGridViewRowHeaderWithButtonCell();
                    headerCell.ButtonImage = new Bitmap(McContext.CommonImageList.Images[163]);
                    headerCell.ButtonToolTipTitle = ReinforcementsNet.Properties.Resources.SelectView; //"Задать вид детали";
                    // Lets the user pick a view in the drawing while the dialog is hidden and
                    // disabled. Writing the mark first runs the mark logic of
                    // dataGridView_CellValueChanged, which fills the view list and selects its
                    // first entry; writing the view afterwards replaces that choice through the
                    // view branch. A null result from the pick changes nothing.
                    headerCell.ButtonClicked += delegate(Object obj, EventArgs ea)
                    {
                        try
                        {
                            this.Hide();
                            this.Enabled = false;

                            obj = Functions.SelectRFView();

                            this.Enabled = true;
                            this.Show();

                            this.dataGridView.ClearSelection();

                            if (obj != null)
                            {
                                var viewId = (McObjectId)obj;
                                var rfProject = Manager.GetProject(false);
                                var rfView = rfProject.GetRFObject(viewId).Cast<View>();
                                var rfPiece = rfView.Container.Cast<Item>();
                                if (rfPiece != null)
                                {
                                    addedRow.Cells[columnMark.Name].Value = rfPiece.ID;
                                    addedRow.Cells[columnView.Name].Value = rfView.ID;
                                }
                            }
                        }
                        catch
                        {
                        }
                    };
                    addedRow.HeaderCell = headerCell;

                    // подключим обработчики кнопок к событиям от столбцов "Длина", "Суммарная длина", "Шаг"
                    (addedRow.Cells[this.columnLength.Name] as DataGridViewTextBoxWithImgButtonCell).ButtonClicked += measureButton_Clicked;
                    (addedRow.Cells[this.columnSumm.Name] as DataGridViewTextBoxWithImgButtonCell).ButtonClicked += measureButton_Clicked;
                    (addedRow.Cells[this.columnInterval.Name] as DataGridViewTextBoxWithImgButtonCell).ButtonClicked += measureButton_Clicked;
                }
            }
            catch
            {
            }
            ResumeLayout();
        }

        /// <summary>
        /// Refills one row's View list with the item's views that pass CanDistribute, keyed by view
        /// id and labelled by name and number. The cell's existing KeyedSet is reused and cleared;
        /// a null item leaves the list unchanged.
        /// </summary>
        private void updateViewsTableForItem(Item item, DataGridViewSimpleComboBoxCell cell_View)
        {
            if (item == null)
                return;

            var dataSource = cell_View.DataSource as KeyedSet<object, string>;
            if (dataSource == null)
            {
                dataSource = new KeyedSet<object, string>();
                cell_View.DataSource = dataSource;
            }
            else
            {
                dataSource.Clear();
            }

            // добавим доступные на детали виды
            foreach (View view in item.Views)
            {
                if (CanDistribute(view))
                {
                    dataSource.Add(view.ID, view.Name + " " + view.Number);
                }
            }
        }

        /// <summary>
        /// Central edit pipeline, run for user edits and for values set in code. The first part,
        /// for a changed mark, always runs and decides which cells of the row are editable. The
        /// second part runs only when m_bCellValueChangedInCode is false; it writes the change into
        /// m_AsmDistrib, commits it and reads the resulting values back. Nested calls raised by its
        /// own cell assignments return at the guard.
        /// </summary>
        private void dataGridView_CellValueChanged(
                               object sender, DataGridViewCellEventArgs e)
        {
            if (m_bCellValueChangedEventNow)
                return;
            m_bCellValueChangedEventNow = true;

            try
            {
                SuspendLayout();

                int iCol = e.ColumnIndex;
                int iRow = e.RowIndex;
                // Header cells have index -1; this return still passes through finally, which
                // clears the guard and resumes layout.
                if (iCol == -1 || iRow == -1) return;

                DataGridViewRow row = this.dataGridView.Rows[iRow];
                DataGridViewCell cell = row.Cells[iCol];
                string colName = this.dataGridView.Columns[iCol].Name;

                #region Настройка ячеек строки при смене марки

                // если столбец - "Марка"
                if (colName == this.columnMark.Name)
                {
                    var markId = (McObjectId)cell.Value;

                    var rfProject = Manager.GetProject(false);
                    var rfObject = rfProject.GetRFObject(markId);
                    // Anything that does not resolve to an Item is set up by the else branch as an
                    // indent row, where only Length stays editable.
                    var piece = (rfObject != null) ? rfObject.Cast<Item>() : null;
                    if (piece != null)
                    {						
                        // настроим ячейку и список доступных видов
                        var cell_View = row.Cells[this.columnView.Name] as DataGridViewSimpleComboBoxCell;

                        updateViewsTableForItem(piece, cell_View);

                        var viewCellDataSource = cell_View.DataSource as KeyedSet<object, string>;
                        // A piece with no view that can join this distribution is refused:
                        // clearing the mark raises a nested event that stops at the guard, and the
                        // return skips the rest of the pipeline.
                        if (viewCellDataSource.Count == 0)
                        {
                            cell.Value = null;
                            McContext.ShowNotification(ReinforcementsNet.Properties.Resources.CantAddToDistrib);
                            return;
                        }

                        int image = GetItemImage(piece);
                        // A type without an icon (-1) keeps the header's image.
                        if (image >= 0 && image < McContext.CommonImageList.Images.Count)
                            (row.HeaderCell as DataGridViewRowHeaderWithButtonCell).ButtonImage = new Bitmap(McContext.CommonImageList.Images[image]);
                        row.Cells[this.columnView.Name].ReadOnly = false;
                        row.Cells[this.columnLength.Name].ReadOnly = false;
                        // Amount, Interval and Summ follow their columns' lock, so a newly chosen
                        // piece gets the same locked column as the other rows.
                        row.Cells[this.columnAmount.Name].ReadOnly = this.columnAmount.ReadOnly;
                        row.Cells[this.columnInterval.Name].ReadOnly = this.columnInterval.ReadOnly;
                        row.Cells[this.columnSumm.Name].ReadOnly = this.columnSumm.ReadOnly;
                    }
                    else
                    {
                        (row.HeaderCell as DataGridViewRowHeaderWithButtonCell).ButtonImage = new Bitmap(McContext.CommonImageList.Images[113]);
                        row.Cells[this.columnView.Name].ReadOnly = true;
                        row.Cells[this.columnLength.Name].ReadOnly = false;
                        row.Cells[this.columnAmount.Name].ReadOnly = true;
                        row.Cells[this.columnInterval.Name].ReadOnly = true;
                        row.Cells[this.columnSumm.Name].ReadOnly = true;
                    }
                }

                #endregion

                #region Текущее событие инициировано пользователем (не кодом)

                // Nothing below runs while code fills or refreshes the table.
                if (!m_bCellValueChangedInCode)
                {
                    // если столбец - "Марка"
                    if (colName == this.columnMark.Name)
                    {
                        var piece = (McObjectId)cell.Value;

                        // монолитный участок
                        if (piece.IsNull)
                        {
                            // Starts with the last indent length entered anywhere, 0 if none has
                            // been entered yet.
                            row.Cells[this.columnLength.Name].Value = m_rStoredPieceLength;
                            row.Cells[this.columnSumm.Name].Value =m_rStoredPieceLength;

                            if (row.Cells[this.columnView.Name].Value != null)
                            {
                                int iRange = GetRangeIndexByRow(iRow) + 1;
                                m_AsmDistrib.EraseRange(iRange);
                            }

                            row.Cells[this.columnView.Name].Value = null;
                            row.Cells[this.columnInterval.Name].Value = null;
                            row.Cells[this.columnAmount.Name].Value = null;

                            // If the blank last row was used, a new blank row is appended so one
                            // always remains for adding.
                            if (iRow == this.dataGridView.Rows.Count - 1)
                            {
                                this.dataGridView.Rows.Add();
                            }

                            // Indents are rebuilt from the whole table, since this row may now be
                            // the left, the right or a middle indent.
                            UpdateIndents();
                            UpdateAssemblyDistribution();
                        }
                        else
                        {
                            // настроим ячейку и список доступных видов
                            var cell_view = row.Cells[this.columnView.Name] as DataGridViewSimpleComboBoxCell;
                            var viewCellDataSource = cell_view.DataSource as KeyedSet<object, string>;
                            if (viewCellDataSource == null)
                                return;

                            if (viewCellDataSource.Count <= 0)
                                return;

                            // This row is now counted, so the value is its position among the
                            // ranges.
                            int iRange = GetRangeIndexByRow(iRow);

                            // An empty view means the row was not a range yet (the blank row or a
                            // former indent row). If it lands before existing ranges, the loop
                            // calls MoveRange from the last range down: with three ranges and
                            // iRange 1 the calls are MoveRange(3, 2) then MoveRange(2, 1). When
                            // iRange equals RangesCount the row is at the end and nothing moves.
                            if (row.Cells[this.columnView.Name].Value == null)
                            {
                                int count = m_AsmDistrib.RangesCount;
                                if (iRange != count)
                                {
                                    for (int i = count - 1; i >= iRange; i--)
                                    {
                                        m_AsmDistrib.MoveRange(i + 1, i);
                                    }
                                }
                            }

                            // Choosing a piece again for an existing range also resets its view to
                            // the first allowed one.
                            row.Cells[this.columnView.Name].Value = viewCellDataSource.Keys[0];
                            m_AsmDistrib.SetRangeViewID(iRange, (McObjectId) viewCellDataSource.Keys[0]);
                            // Defaults are applied only to a row that has none yet: one piece and
                            // a zero interval.
                            if (row.Cells[this.columnAmount.Name].Value == null)
                            {
                                row.Cells[this.columnAmount.Name].Value = 1;
                                m_AsmDistrib.SetRangeCount(iRange, 1);
                            }
                            if (row.Cells[this.columnInterval.Name].Value == null)
                            {
                                row.Cells[this.columnInterval.Name].Value = 0.0;
                                m_AsmDistrib.SetRangeInterval(iRange, 0.0);
                            }

                            if (iRow == this.dataGridView.Rows.Count - 1)
                            {
                                this.dataGridView.Rows.Add();
                            }

                            UpdateIndents();
                            UpdateAssemblyDistribution();
                            // Length and Summ are read back from the committed distribution
                            // instead of being computed here.
                            UpdateDataGridViewCell(iRow, this.columnLength.Name);
                            UpdateDataGridViewCell(iRow, this.columnSumm.Name);
                        }
                    }
                    else if (colName == this.columnView.Name)
                    {
                        var view = (McObjectId)cell.Value;
                        int iRange = GetRangeIndexByRow(iRow);
                        // A new view only changes the range's view; the count and interval stay,
                        // and Length and Summ are read back after the commit.
                        m_AsmDistrib.SetRangeViewID(iRange, view);

                        UpdateAssemblyDistribution();

                        UpdateDataGridViewCell(iRow, this.columnLength.Name);
                        UpdateDataGridViewCell(iRow, this.columnSumm.Name);
                    }
                    else if (colName == this.columnLength.Name)
                    {
                        // For an indent row the typed length becomes the default for new indent
                        // rows and also its Summ. Position decides where it goes: row 0 is the
                        // left indent, the row just above the blank row is the right indent, any
                        // other row is the indent after the nearest range above. Row 0 is checked
                        // first, so a single indent row counts as the left indent.
                        if (((McObjectId) row.Cells[this.columnMark.Name].Value).IsNull)
                        {
                            m_rStoredPieceLength = (double)cell.Value;

                            row.Cells[this.columnSumm.Name].Value = m_rStoredPieceLength;

                            if (iRow == 0)
                            {
                                m_AsmDistrib.LeftIndent = m_rStoredPieceLength;
                            }
                            else if (iRow == this.dataGridView.Rows.Count - 2)
                            {
                                m_AsmDistrib.RightIndent = m_rStoredPieceLength;
                            }
                            else
                            {
                                int iRange = GetRangeIndexByRow(iRow);
                                m_AsmDistrib.SetRangeIndent(iRange, m_rStoredPieceLength);
                            }

                            UpdateAssemblyDistribution();
                        }
                        else
                        {
                            // The length is read back from the distribution before RecalcCellValue
                            // uses it. With Interval locked the count stays and the interval is
                            // re-solved; with Amount locked the count is re-solved; with Summ
                            // locked neither happens and the summed length follows the new length.
                            int iRange = GetRangeIndexByRow(iRow);
                            double length = (double)cell.Value;
                            m_AsmDistrib.SetRangeViewLength(iRange, length);

                            UpdateDataGridViewCell(iRow, this.columnLength.Name);
                            if (row.Cells[this.columnInterval.Name].ReadOnly)
                            {
                                RecalcCellValue(iRow, this.columnInterval.Name);
                            }
                            else if (row.Cells[this.columnAmount.Name].ReadOnly)
                            {
                                RecalcCellValue(iRow, this.columnAmount.Name);
                            }

                            UpdateAssemblyDistribution();

                            UpdateDataGridViewCell(iRow, this.columnSumm.Name);
                        }
                    }
                    else if (colName == this.columnAmount.Name)
                    {
                        // Amount is editable here, so the lock is on Interval or Summ: with
                        // Interval locked the interval is re-solved for the new count, with Summ
                        // locked the summed length follows from the distribution.
                        int iRange = GetRangeIndexByRow(iRow);
                        int amount = (int)cell.Value;
                        m_AsmDistrib.SetRangeCount(iRange, amount);

                        if (row.Cells[this.columnInterval.Name].ReadOnly)
                        {
                            RecalcCellValue(iRow, this.columnInterval.Name);
                        }

                        UpdateAssemblyDistribution();

                        UpdateDataGridViewCell(iRow, this.columnSumm.Name);
                    }
                    else if (colName == this.columnInterval.Name)
                    {
                        // Interval is editable here, so the lock is on Amount or Summ: with Amount
                        // locked the count is re-solved for the new interval, otherwise the summed
                        // length changes.
                        int iRange = GetRangeIndexByRow(iRow);
                        double interval = (double)cell.Value;
                        m_AsmDistrib.SetRangeInterval(iRange, interval);

                        if (row.Cells[this.columnAmount.Name].ReadOnly)
                        {
                            RecalcCellValue(iRow, this.columnAmount.Name);
                        }

                        UpdateAssemblyDistribution();

                        UpdateDataGridViewCell(iRow, this.columnSumm.Name);
                    }
                    else if (colName == this.columnSumm.Name)
                    {
                        // Summ is editable only while Amount or Interval is locked, and the locked
                        // one is solved from the typed value; the typed summ itself is not written
                        // to the distribution. The cell is then reread, so it can change to what
                        // the distribution yields: typing 47 with length 10, interval 5 and Amount
                        // locked gives 3 pieces, and the cell then shows the distribution's summed
                        // length for them.
                        if (row.Cells[this.columnAmount.Name].ReadOnly)
                        {
                            RecalcCellValue(iRow, this.columnAmount.Name);
                        }
                        else if (row.Cells[this.columnInterval.Name].ReadOnly)
                        {
                            RecalcCellValue(iRow, this.columnInterval.Name);
                        }

                        UpdateAssemblyDistribution();

                        UpdateDataGridViewCell(iRow, this.columnSumm.Name);
                    }

                    // Every user edit, whichever column, ends with the total length box rewritten
                    // from the Summ column.
                    UpdateTotalLength();
                }
                #endregion
            }
            catch
            {
            }
            finally
            {
                m_bCellValueChangedEventNow = false;
                ResumeLayout();
            }
        }

        /// <summary>
        /// Rebuilds every indent of m_AsmDistrib from table order. Both end indents are zeroed
        /// first and each range's trailing indent is zeroed when its row is reached, so a moved or
        /// deleted indent row leaves no old value. An indent row at index 0 sets LeftIndent, one
        /// just above the blank row sets RightIndent, any other sets the trailing indent of the
        /// nearest range above. Example: [indent 50, A, indent 20, B, indent 30, blank] gives left
        /// 50, A 20, B 0, right 30.
        /// </summary>
        private void UpdateIndents()
        {
            try
            {
                m_AsmDistrib.LeftIndent = 0.0;
                m_AsmDistrib.RightIndent = 0.0;
                int rangeNumber = -1;
                foreach (DataGridViewRow row in this.dataGridView.Rows)
                {
                    var value = row.Cells[this.columnMark.Name].Value;
                    if (value != null)
                    {
                        var markValue = (McObjectId) value;
                        if (!markValue.IsNull)
                        {
                            ++rangeNumber;
                            m_AsmDistrib.SetRangeIndent(rangeNumber, 0.0);
                        }
                        else
                        {
                            double indent = (double) row.Cells[this.columnLength.Name].Value;
                            if (row.Index == 0)
                            {
                                m_AsmDistrib.LeftIndent = indent;
                            }
                            else if (row.Index == this.dataGridView.Rows.Count - 2)
                            {
                                m_AsmDistrib.RightIndent = indent;
                            }
                            else
                            {
                                m_AsmDistrib.SetRangeIndent(rangeNumber, indent);
                            }
                        }
                    }

                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Names the container of the distribution's view with the distribution resource text plus
        /// a space and the position of the first range's piece; when no first range resolves, the
        /// bare text is used. Runs only when the host asked for it and a container exists, and
        /// commits the rename.
        /// </summary>
        private void UpdateItemName()
        {
            // установка имени детали по умолчанию
            if (!m_bNeedUpdateItemName)
                return;

            if (m_AsmDistrib.View == null)
                return;

            if (m_AsmDistrib.View.Container == null)
                return;

            string name = ReinforcementsNet.Properties.Resources.Distribution; //"Распределение";
            int idx = this.GetRowIndexByRange(0);
            if (idx >= 0)
            {
                object markValue = this.dataGridView.Rows[idx].Cells[this.columnMark.Name].Value;
                if (markValue != null)
                {
                    var piece = (McObjectId)markValue;

                    var rfProject = Manager.GetProject(false);
                    if (rfProject == null)
                        return;
                    var rfObject = rfProject.GetRFObject(piece);
                    var marker = (rfObject != null) ? rfObject.Cast<Item>() : null;
                    if (marker != null)
                    {
                        string markerPosition = marker.Position;
                        name += " " + markerPosition;
                    }
                }
            }

            m_AsmDistrib.View.Container.Name = name;
            UpdateAssemblyDistribution();
        }

        /// <summary>
        /// Writes the table back into m_AsmDistrib in row order: the n-th range row sets view,
        /// interval and count of range n, then indents are rebuilt and the result committed.
        /// Lengths are not written from the table; they are read back from the distribution by the
        /// callers.
        /// </summary>
        private void UpdateDistribution()
        {
            try
            {
                int rangeCount = 0;

                foreach (DataGridViewRow row in this.dataGridView.Rows)
                {
                    var cellValue = row.Cells[this.columnMark.Name].Value;
                    if (cellValue != null)
                    {
                        var piece = (McObjectId)cellValue;
                        if (!piece.IsNull)
                        {
                            var rangeViewId = (McObjectId)row.Cells[this.columnView.Name].Value;
                            m_AsmDistrib.SetRangeViewID(rangeCount, rangeViewId);

                            double rangeInterval = (double) row.Cells[this.columnInterval.Name].Value;
                            m_AsmDistrib.SetRangeInterval(rangeCount, rangeInterval);

                            int rangeViewCount = (int) row.Cells[this.columnAmount.Name].Value;
                            m_AsmDistrib.SetRangeCount(rangeCount, rangeViewCount);

                            ++rangeCount;
                        }
                    }
                }
                UpdateIndents();
                UpdateAssemblyDistribution();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Used when the distribution has no ranges: rechecks rows still in the grid and writes
        /// them into the distribution. It walks upward from the row above the blank last row, so
        /// removals don't shift rows still to be visited. Rows without a mark, pieces that no
        /// longer resolve and pieces with no view this distribution accepts are dropped; a view not
        /// in the allowed list is replaced by the first allowed one. Returns false when nothing
        /// beyond a single row is left.
        /// </summary>
        private bool tryToRestoreTblValues()
        {
            var rfProject = Manager.GetProject(false);

            for (int i = this.dataGridView.Rows.Count - 2; i >= 0; --i)
            {
                DataGridViewRow row = this.dataGridView.Rows[i];
                object markValue = row.Cells[this.columnMark.Name].Value;
                if (markValue == null)
                {
                    this.dataGridView.Rows.Remove(row);
                    continue;
                }

                var pieceId = (McObjectId) markValue;
                if (!pieceId.IsNull)
                {
                    var rfObject = rfProject.GetRFObject(pieceId);
                    var piece = (rfObject != null) ? rfObject.Cast<Item>() : null;
                    if (piece == null)
                    {
                        this.dataGridView.Rows.Remove(row);
                        continue;
                    }

                    // настроим ячейку и список доступных видов
                    var cell_View = row.Cells[this.columnView.Name] as DataGridViewSimpleComboBoxCell;

                    updateViewsTableForItem(piece, cell_View);

                    var viewCellDataSource = cell_View.DataSource as KeyedSet<object, string>;
                    if (viewCellDataSource == null || viewCellDataSource.Count == 0)
                    {
                        // An indent row right below a dropped range is dropped too, unless it is
                        // the last row above the blank row, which holds the right indent.
                        if (i < this.dataGridView.Rows.Count - 3)
                        {
                            var markValueNext = (McObjectId)this.dataGridView.Rows[i + 1].Cells[this.columnMark.Name].Value;

                            if (markValueNext.IsNull)
                                this.dataGridView.Rows.RemoveAt(i + 1);
                        }
                        this.dataGridView.Rows.Remove(row);
                        continue;
                    }

                    markValue = row.Cells[this.columnView.Name].Value;
                    if (!viewCellDataSource.Keys.Contains(markValue))
                        row.Cells[this.columnView.Name].Value = viewCellDataSource.Keys[0];
                }
            }

            // With no rows at all a blank row is added so the user can pick a piece; a single row
            // can only be the blank row, since the loop never visits it.
            if (this.dataGridView.Rows.Count == 0)
            {
                this.dataGridView.Rows.Add();
                return false;
            }
            else if (this.dataGridView.Rows.Count == 1)
            {
                return false;
            }
            
            // The distribution is rebuilt from the table first, so the lengths shown below come
            // from the updated distribution.
            UpdateDistribution();
            for (int i = 0; i < this.dataGridView.Rows.Count; ++i)
            {
                this.UpdateDataGridViewCell(i, this.columnLength.Name);
                this.UpdateDataGridViewCell(i, this.columnSumm.Name);
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the grid from m_AsmDistrib: an optional left indent row, each range row
        /// followed by an indent row when its trailing indent is non-zero, an optional right indent
        /// row and the blank last row. Zero indents produce no row. Setting a range row's mark runs
        /// the mark part of dataGridView_CellValueChanged, which fills its view list before the
        /// values are copied in. Returns false without touching the grid when there are no ranges.
        /// </summary>
        private bool fillTblByDistribution()
        {
            int rangesCount = m_AsmDistrib.RangesCount;

            if (rangesCount == 0)
                return false;

            this.dataGridView.Rows.Clear();

            double leftIndent = m_AsmDistrib.LeftIndent;
            if (leftIndent != 0.0)
            {
                int rowIndex = this.dataGridView.Rows.Add();
                this.dataGridView.Rows[rowIndex].Cells[this.columnMark.Name].Value = new McObjectId();
                this.dataGridView.Rows[rowIndex].Cells[this.columnLength.Name].Value = leftIndent;
                this.dataGridView.Rows[rowIndex].Cells[this.columnSumm.Name].Value = leftIndent;
            }

            var rfProject = Manager.GetProject(false);

            for (int i = 0; i < rangesCount; ++i)
            {
                try
                {
                    var rangeView = (McObjectId) m_AsmDistrib.GetRangeViewID(i);
                    var rfObject = rfProject.GetRFObject(rangeView);
                    var view = rfObject.Cast<View>();
                    var piece = (Item) view.Container;
                    if (piece == null) continue;

                    int rowIndex = this.dataGridView.Rows.Add();
                    this.dataGridView.Rows[rowIndex].Cells[this.columnMark.Name].Value = piece.ID;
                    this.UpdateDataGridViewCell(rowIndex, this.columnView.Name);
                    this.UpdateDataGridViewCell(rowIndex, this.columnLength.Name);
                    this.UpdateDataGridViewCell(rowIndex, this.columnAmount.Name);
                    this.UpdateDataGridViewCell(rowIndex, this.columnInterval.Name);
                    this.UpdateDataGridViewCell(rowIndex, this.columnSumm.Name);

                    double indent = m_AsmDistrib.GetRangeIndent(i);

                    if (indent != 0)
                    {
                        rowIndex = this.dataGridView.Rows.Add();
                        this.dataGridView.Rows[rowIndex].Cells[this.columnMark.Name].Value = new McObjectId();
                        this.dataGridView.Rows[rowIndex].Cells[this.columnLength.Name].Value = indent;
                        this.dataGridView.Rows[rowIndex].Cells[this.columnSumm.Name].Value = indent;
                    }
                }
                catch
                {
                }
            }

            double rightIndent = m_AsmDistrib.RightIndent;
            if (rightIndent != 0.0)
            {

                int rowIndex = this.dataGridView.Rows.Add();
                this.dataGridView.Rows[rowIndex].Cells[this.columnMark.Name].Value = new McObjectId();
                this.dataGridView.Rows[rowIndex].Cells[this.columnLength.Name].Value = rightIndent;
                this.dataGridView.Rows[rowIndex].Cells[this.columnSumm.Name].Value = rightIndent;
            }

            if (this.dataGridView.Rows.Count == 0)
            {
                return false;
            }

            // A distribution that already has ranges is taken to have its trajectory, so OK won't
            // ask for one.
            m_bNeedSpecifyTrajectory = false;
            this.dataGridView.Rows.Add();
            return true;
        }

        /// <summary>
        /// Fills the grid with m_bCellValueChangedInCode set, so cell events raised while filling
        /// only configure rows and write nothing back. The distribution is tried first and the rows
        /// left in the grid second; when both give nothing, the item name and total are left as
        /// they are. The finally block clears the flag on every path, early returns included.
        /// </summary>
        private void UpdateDialog()
        {
            this.SuspendLayout();
            m_bCellValueChangedInCode = true;
            try
            {
                if (m_AsmDistrib == null)
                    return;

                if (!fillTblByDistribution() && !tryToRestoreTblValues())
                    return;

                UpdateItemName();

                // перепишем значения из типа double в текст
                textBoxTotalLength.Clear();
                UpdateTotalLength();

                this.dataGridView.ClearSelection();
                // Focus goes to OK with nothing selected, so the row buttons start disabled.
                btnOK.Focus();
            }
            catch
            {
            }
            finally
            {
                m_bCellValueChangedInCode = false;
                this.ResumeLayout();
            }
        }

        /// <summary>
        /// Enables the row buttons from the lowest and highest selected index; the blank last row
        /// can never be moved or deleted. With 5 rows (0 to 3 filled, 4 blank): Delete needs every
        /// selected index below 4, Up needs the lowest above 0 and the highest below 4, Down needs
        /// the highest below 3, so nothing moves into the blank row's place.
        /// </summary>
        private void dataGridView_SelectionChanged(object sender, EventArgs e)
        {
            // блокировка кнопки "удалить выбранные строки", если не выделены строки детали или деталь является последней строкой в таблице
            if (this.dataGridView.SelectedRows.Count == 0)
            {
                this.btnDel.Enabled = false;
                this.btnUp.Enabled = false;
                this.btnDown.Enabled = false;
                return;
            }

            int iIdxMax = Int32.MinValue;
            int iIdxMin = Int32.MaxValue;
            foreach (DataGridViewRow row in this.dataGridView.SelectedRows)
            {
                iIdxMin = Math.Min(iIdxMin, row.Index);
                iIdxMax = Math.Max(iIdxMax, row.Index);
            }
            btnDel.Enabled = iIdxMin < this.dataGridView.Rows.Count - 1 &&
                             iIdxMax < this.dataGridView.Rows.Count - 1;
            btnUp.Enabled = iIdxMin > 0 && iIdxMax < this.dataGridView.Rows.Count - 1;
            btnDown.Enabled = iIdxMax < this.dataGridView.Rows.Count - 2;
        }

        /// <summary>
        /// Read-only cells are painted with the control colour, which is how the locked column and
        /// the fixed cells of indent rows and the blank row are shown.
        /// </summary>
        private void dataGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            try
            {
                if (e.RowIndex == -1 || e.ColumnIndex == -1)
                    return;

                DataGridViewCell cell = this.dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];
                if (cell.ReadOnly)
                    e.CellStyle.BackColor = SystemColors.Control;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rejects an emptied editable cell outside Mark, and non-numeric text in Interval, Summ
        /// and Length, by calling CancelEdit; that discards the edit and keeps the old value
        /// instead of holding the user in the cell, since e.Cancel is never set. Amount is not
        /// checked here.
        /// </summary>
        private void dataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            try
            {
                bool bCancel = false;

                if (Multicad.Util.ObjectToString(e.FormattedValue).Length == 0)
                {
                    DataGridViewCell cell = this.dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];
                    if (!cell.ReadOnly &&
                        e.ColumnIndex != this.columnMark.Index)
                    {
                        bCancel = true;
                    }
                }
                else
                {
                    DataGridViewColumn col = this.dataGridView.Columns[e.ColumnIndex];
                    if (col.Name == this.columnInterval.Name ||
                        col.Name == this.columnSumm.Name ||
                        col.Name == this.columnLength.Name)
                    {
                        double dbl = 0;
                        bCancel = !double.TryParse(Multicad.Util.ObjectToString(e.FormattedValue), out dbl);
                    }
                }

                if (bCancel)
                {
                    this.dataGridView.CancelEdit();
                }
            }
            catch
            {
            }
        }

        // указать траекторию
        private void SpecifyTrajectory()
        {
            // Asks for two points in the drawing: the first becomes the distribution's origin, the
            // vector to the second its direction, and that vector's length the trajectory length.
            // The distribution itself and dimensions are excluded from picking. Cancelling either
            // prompt returns before anything is changed, leaving m_bNeedSpecifyTrajectory as it
            // was.
            try
            {
                var jig = new InputJig();
                jig.ExcludeObject(m_AsmDistrib.ID);
                jig.ExcludeDims = true;

                // первая точка траектории
                var res = jig.GetPoint(ReinforcementsNet.Properties.Resources.SpecifyPosition); //"Укажите положение";
                if (res.Result == InputResult.ResultCode.Cancel)
                    return;

                Point3d org = res.Point;
                // DashLine is switched on only for the second prompt, which gets org as its base
                // point.
                jig.DashLine = true;

                // вторая точка траектории
                res = jig.GetPoint(ReinforcementsNet.Properties.Resources.SpecifyDirection, org); //"Укажите направление";
                if (res.Result == InputResult.ResultCode.Cancel)
                    return;

                Vector3d dir = res.Point - org;

                m_AsmDistrib.Origin = org;
                m_AsmDistrib.Direction = dir;
                UpdateAssemblyDistribution();

                double dblTotalLength = dir.Length;

                // актуализируем представление таблицы
                m_bCellValueChangedInCode = true;
                for (int i = 0; i < this.dataGridView.Rows.Count; ++i)
                {
                    UpdateDataGridViewCell(i, this.columnLength.Name);
                    UpdateDataGridViewCell(i, this.columnSumm.Name);
                }
                m_bCellValueChangedInCode = false;

                // запишем длину траектории и подгоним под неё распределение
                if (textBoxTotalLength.Enabled)
                {
                    textBoxTotalLength.Text = dblTotalLength.ToString(McContext.GetCulture());
                    FitDistributionToTotalLength();
                }

                UpdateTotalLength();
                Functions.RefreshMainWindow();

                m_bNeedSpecifyTrajectory = false;
            }
            catch
            {
            }
        }

        private void btnTraj_Click(object sender, EventArgs e)
        {
            // для корректности задания траектории связей скроем диалоговое окно
            this.Hide();
            
            // The dialog is hidden only for the picking and is shown again whether or not a
            // trajectory was given.
            SpecifyTrajectory();

            // покажем диалоговое окно
            this.Show();
        }

        // обработчик сообщения кнопки "Справка"
        private void btnHelp_Click(object sender, EventArgs e)
        {
            // Same help topic as F1 on the form.
            McContext.CallHelp("MCS_HELP_RF_GRID_DISTRIBUTION", this.Handle);
        }

        private void headerAmount_ButtonClicked(object sender, EventArgs e)
        {
            // Locks Amount and unlocks Interval and Summ. Clicking the header of the column that
            // is already locked does nothing, so exactly one of the three stays locked. With Summ
            // editable the total length box is enabled and the trajectory button's tooltip
            // changes.
            if (!this.columnAmount.ReadOnly)
            {
                // блокировка таблицы по количеству началок
                this.columnAmount.ReadOnly = true;
                this.headerAmount.ButtonToolTipTitle = ReinforcementsNet.Properties.Resources.Unlock;
                UpdateColumn(this.columnAmount.Name);

                // разблокировка таблицы по шагу
                this.columnInterval.ReadOnly = false;
                this.headerInterval.ButtonToolTipTitle = ReinforcementsNet.Properties.Resources.Lock;
                UpdateColumn(this.columnInterval.Name);

                // разблокировка таблицы по суммарной длине
                this.columnSumm.ReadOnly = false;
                this.headerSumm.ButtonToolTipTitle = ReinforcementsNet.Properties.Resources.Lock;
                UpdateColumn(this.columnSumm.Name);

                this.dataGridView.Refresh();

                this.textBoxTotalLength.Enabled = true;
                this.toolTip.SetToolTip(this.btnTraj, ReinforcementsNet.Properties.Resources.SpecifyTraj1); //"Указать траекторию" 
            }
        }

        private void headerInterval_ButtonClicked(object sender, EventArgs e)
        {
            // Locks Interval and unlocks Amount and Summ; a click while Interval is already locked
            // does nothing. Summ becomes editable, so the total length box is enabled.
            if (!this.columnInterval.ReadOnly)
            {
                // разблокировка таблицы по количеству началок
                this.columnAmount.ReadOnly = false;
                this.headerAmount.ButtonToolTipTitle = ReinforcementsNet.Properties.Resources.Lock;
                UpdateColumn(this.columnAmount.Name);

                // блокировка таблицы по шагу
                this.columnInterval.ReadOnly = true;
                this.headerInterval.ButtonToolTipTitle = ReinforcementsNet.Properties.Resources.Unlock;
                UpdateColumn(this.columnInterval.Name);

                // разблокировка таблицы по суммарной длине
                this.columnSumm.ReadOnly = false;
                this.headerSumm.ButtonToolTipTitle = ReinforcementsNet.Properties.Resources.Lock;
                UpdateColumn(this.columnSumm.Name);

                this.dataGridView.Refresh();

                this.textBoxTotalLength.Enabled = true;
                this.toolTip.SetToolTip(this.btnTraj, ReinforcementsNet.Properties.Resources.SpecifyTraj1); //"Указать траекторию" 
            }
        }

        private void headerSumm_ButtonClicked(object sender, EventArgs e)
        {
            // Locks Summ and unlocks Amount and Interval; a click while Summ is already locked
            // does nothing. With Summ locked the total length can't be fitted, so the box is
            // disabled.
            if (!this.columnSumm.ReadOnly)
            {
                // разблокировка таблицы по количеству началок
                this.columnAmount.ReadOnly = false;
                this.headerAmount.ButtonToolTipTitle = ReinforcementsNet.Properties.Resources.Lock;
                UpdateColumn(this.columnAmount.Name);

                // разблокировка таблицы по шагу
                this.columnInterval.ReadOnly = false;
                this.headerInterval.ButtonToolTipTitle = ReinforcementsNet.Properties.Resources.Lock;
                UpdateColumn(this.columnInterval.Name);

                // блокировка таблицы по суммарной длине
                this.columnSumm.ReadOnly = true;
                this.headerSumm.ButtonToolTipTitle = ReinforcementsNet.Properties.Resources.Unlock;
                UpdateColumn(this.columnSumm.Name);
                
                this.dataGridView.Refresh();

                this.textBoxTotalLength.Enabled = false;
                this.toolTip.SetToolTip(this.btnTraj, ReinforcementsNet.Properties.Resources.SpecifyTraj2); //"Указать новую траекторию" 
            }
        }

        /// <summary>
        /// Applies a column's lock to its cells: a locked column makes every cell read-only, an
        /// unlocked one makes range rows editable and indent rows read-only. Rows without a mark
        /// are skipped, and the blank last row is always read-only. The header image is then
        /// switched to match the lock.
        /// </summary>
        private void UpdateColumn(string sColName)
        {
            try
            {
                DataGridViewColumn col = this.dataGridView.Columns[sColName];
                for (int i = 0; i < this.dataGridView.Rows.Count - 1; ++i)
                {
                    DataGridViewRow row = this.dataGridView.Rows[i];
                    object value = row.Cells[this.columnMark.Name].Value;
                    if (value != null)
                    {
                        if (col.ReadOnly)
                        {
                            row.Cells[sColName].ReadOnly = true;
                        }
                        else
                        {
                            var markValue = (McObjectId)value;
                            if (markValue.IsNull)
                            {
                                row.Cells[sColName].ReadOnly = true;
                                continue;
                            }
                            row.Cells[sColName].ReadOnly = false;
                        }
                    }
                }
                this.dataGridView.Rows[this.dataGridView.Rows.Count - 1].Cells[sColName].ReadOnly = true;

                var header = col.HeaderCell as DataGridViewColumnHeaderWithButtonCell;
                if (header != null)
                {
                    header.ButtonImage = col.ReadOnly ? lockImg : unlockImg;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sums the Summ column over all rows: range rows add their summed lengths, indent rows
        /// their indent length, and rows with no value nothing. Example: indent 50, range 400,
        /// indent 50 gives 500.
        /// </summary>
        private double GetTotalLength()
        {
            double rTotalLength = 0;
            try
            {
                foreach (DataGridViewRow row in this.dataGridView.Rows)
                {
                    object value = row.Cells[this.columnSumm.Name].Value;
                    if (value != null)
                    {
                        var dbl = (double)value;
                        rTotalLength += dbl;
                    }
                }
            }
            catch
            {
            }
            return rTotalLength;
        }

        // обновить поле суммарной длины
        private void UpdateTotalLength()
        {
            // The F format gives two decimals in the current culture.
            textBoxTotalLength.Text = GetTotalLength().ToString("F");
        }

        /// <summary>
        /// Empty text passes; text that doesn't parse as a number cancels validation and keeps
        /// focus in the box.
        /// </summary>
        private void textBoxTotalLength_Validating(object sender, CancelEventArgs e)
        {
            try
            {
                if (textBoxTotalLength.Text.Length != 0)
                {
                    double dbl = 0;
                    bool bCancel = double.TryParse(textBoxTotalLength.Text, out dbl);
                    e.Cancel = !bCancel;
                }
            }
            catch
            {
                e.Cancel = true;
            }
        }

        private void textBoxTotalLength_Validated(object sender, EventArgs e)
        {
            // For empty text the parse in FitDistributionToTotalLength throws and is caught, so
            // only the rewrite of the box from the table happens.
            FitDistributionToTotalLength();
            UpdateTotalLength();
        }

        /// <summary>
        /// Puts the whole difference between the typed total and the table's sum into the last row
        /// above the blank row, never below 0. Example: total 1000, table 950 ending with a right
        /// indent of 50: that indent becomes 100. The assignment goes through the normal edit
        /// pipeline: an indent row's Length sets RightIndent, a range row's Summ re-solves its
        /// locked Amount or Interval.
        /// </summary>
        private void FitDistributionToTotalLength()
        {
            try
            {
                double dTotalLength = double.Parse(textBoxTotalLength.Text);
                double dSummTableLength = GetTotalLength();

                double dDiff = dTotalLength - dSummTableLength;

                int rightIndentRowIndex = this.dataGridView.Rows.Count - 2;
                DataGridViewRow row = this.dataGridView.Rows[rightIndentRowIndex];
                object value = row.Cells[this.columnMark.Name].Value;
                if (value == null)
                    return;
                var markValue = (McObjectId)value;
                double rightIndent = (double)row.Cells[this.columnSumm.Name].Value;
                if (markValue.IsNull)
                {
                    row.Cells[this.columnLength.Name].Value = Math.Max(0, rightIndent + dDiff);
                }
                else
                {
                    row.Cells[this.columnSumm.Name].Value = Math.Max(0, rightIndent + dDiff);
                }
            }
            catch
            {
            }
        }

        private void textBoxTotalLength_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Moves focus to the control after OK in tab order, so the box loses focus and
                // Validating and Validated run.
                this.SelectNextControl(btnOK, true, false, false, true);
            }
        }

        private void DistributionDlg_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // KeyPreview lets the form see Escape from any control; setting DialogResult
                // closes the modal dialog with Cancel.
                DialogResult = DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Orders rows by ascending grid index, so the move and delete loops work in a known row
        /// order whatever the order of SelectedRows.
        /// </summary>
        private int ComparisonRowsByIndex(DataGridViewRow row1, DataGridViewRow row2)
        {
            if (row1.Index > row2.Index)
            {
                return 1;
            }
            else if (row1.Index < row2.Index)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }
        
        /// <summary>
        /// Shifts every selected row by one position and repeats the move for range rows with
        /// MoveRange(old range index, new range index). Moving up works top to bottom and moving
        /// down bottom to top, so adjacent selected rows move as a block: with rows 2 and 3 going
        /// up, 2 goes to 1 before 3 goes to 2. Moving a range past an indent row keeps its range
        /// index. Indents are rebuilt afterwards, since indent rows may now be first or last.
        /// </summary>
        private void MoveSelectedRows(bool up)
        {
            DataGridViewRow[] rows = new DataGridViewRow[this.dataGridView.SelectedRows.Count];
            this.dataGridView.SelectedRows.CopyTo(rows, 0);
            Array.Sort(rows, ComparisonRowsByIndex);

            if (up)
            {
                for (int i = 0; i < rows.Length; ++i)
                {
                    int rowIndex = rows[i].Index;
                    var value = (McObjectId) rows[i].Cells[this.columnMark.Name].Value;
                    // Range index before removal and after reinsertion: in [A, B] moving B up
                    // gives 1 before and 0 after, so range 1 moves to 0.
                    int rangeIndex = GetRangeIndexByRow(rowIndex);
                    this.dataGridView.Rows.Remove(rows[i]);
                    this.dataGridView.Rows.Insert(rowIndex - 1, rows[i]);
                    int rangeNewIndex = GetRangeIndexByRow(rowIndex - 1);
                    if (!value.IsNull)
                    {
                        m_AsmDistrib.MoveRange(rangeIndex, rangeNewIndex);
                    }
                }
            }
            else
            {
                for (int i = rows.Length - 1; i >= 0; --i)
                {
                    int rowIndex = rows[i].Index;
                    var value = (McObjectId)rows[i].Cells[this.columnMark.Name].Value;
                    int rangeIndex = GetRangeIndexByRow(rowIndex);
                    this.dataGridView.Rows.Remove(rows[i]);
                    this.dataGridView.Rows.Insert(rowIndex + 1, rows[i]);
                    int rangeNewIndex = GetRangeIndexByRow(rowIndex + 1);
                    if (!value.IsNull)
                    {
                        m_AsmDistrib.MoveRange(rangeIndex, rangeNewIndex);
                    }
                }
            }

            // Setting CurrentCell can change the selection, so the moved rows are selected again
            // after it.
            this.dataGridView.CurrentCell = rows[0].Cells[0];
            this.dataGridView.ClearSelection();
            foreach (DataGridViewRow row in rows)
            {
                row.Selected = true;
            }

            UpdateIndents();
            UpdateAssemblyDistribution();
        }

		// Переместить выделенные строки выше
        private void btnUp_Click(object sender, EventArgs e)
        {
            try
            {
                MoveSelectedRows(true);
            }
            catch
            {
            }
        }
		
		// Переместить выделенные строки ниже
        private void btnDown_Click(object sender, EventArgs e)
        {
            try
            {
                MoveSelectedRows(false);
            }
            catch
            {
            }
        }

		// обработчик сообщения кнопки "Удалить строку"
        private void btnDel_Click(object sender, EventArgs e)
        {
            try
            {
                // Removes selected rows top to bottom, erasing each range just before its row
                // leaves the grid, so each next range index is counted against the already
                // shortened distribution: deleting A and C from A, B, C erases range 0, then C is
                // range 1 and range 1 is erased. When no range is left the dialog closes without
                // OK.
                DataGridViewRow[] rows = new DataGridViewRow[this.dataGridView.SelectedRows.Count];
                this.dataGridView.SelectedRows.CopyTo(rows, 0);
                Array.Sort(rows, ComparisonRowsByIndex);

                foreach (DataGridViewRow row in rows)
                {
                    var value = (McObjectId)row.Cells[this.columnMark.Name].Value;
                    if (!value.IsNull)
                    {
                        int iRow = GetRangeIndexByRow(row.Index);
                        m_AsmDistrib.EraseRange(iRow);
                    }
                    this.dataGridView.Rows.Remove(row);
                }

                UpdateIndents();
                UpdateAssemblyDistribution();

                if (m_AsmDistrib.RangesCount == 0)
                {
                    this.Close();
                    return;
                }

                UpdateTotalLength();
            }
            catch
            {
            }
        }

        // обработчик сообщения кнопки "Замерить длину"
        private void measureButton_Clicked(DataGridViewCell cell)
        {
            try
            {
                // Hides and disables the dialog while the user measures in the drawing, then shows
                // it again before the result is checked.
                this.Hide();
                this.Enabled = false;

                double length = Functions.Measure();

                this.Enabled = true;
                this.Show();

                if (cell == null)
                    return;

                // A measured length that rounds to 0.00 leaves the cell unchanged.
                if (FEQ(length, 0))
                {
                    return;
                }

                // Any pending typed edit is dropped before the measured value is stored, and
                // storing it runs the usual edit pipeline for that column.
                dataGridView.CancelEdit();
                cell.Value = length;
                dataGridView.EndEdit();

                dataGridView.ClearSelection();
            }
            catch
            {
            }
        }

        // обработчик сообщения кнопки "OK"
        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                // Without a trajectory the user is asked for one first; the dialog still closes
                // with OK if that prompt is cancelled.
                if (m_bNeedSpecifyTrajectory)
                {
                    // для корректности задания траектории связей скроем диалоговое окно
                    this.Hide();
                
                    SpecifyTrajectory();
                }

                DialogResult = DialogResult.OK;
            }
            catch
            {
            }
        }

        private void DistributionDlg_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            // F1 opens the same help topic as the help button.
            McContext.CallHelp("MCS_HELP_RF_GRID_DISTRIBUTION", this.Handle);
        }
        #endregion
    }
}
