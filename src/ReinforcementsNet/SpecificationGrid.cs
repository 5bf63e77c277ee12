/*
 * Serves as the abstract base for a Windows Forms specification grid: single-selection, full-row,
 * with rows that can be reordered by dragging. Subclasses supply the data through fill/load/save
 * and set the rules for moving rows through the abstract hooks. The base class keeps a filled flag
 * so that Fill rebuilds rows only after Load, Save or a change of SourceIsXml. A drag runs through
 * three handlers: mouse down records the start row, mouse move picks the insertion row and
 * repaints the marker line, and mouse up moves the rows. Selection changes refresh the button
 * states and a context menu that mirrors the enabled toolbar buttons.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using Multicad;
using Multicad.DatabaseServices;
using Multicad.Geometry;
using Multicad.Runtime;
using Multicad.Symbols;

using Reinf = Multicad.Reinforcements;
using Item = Multicad.Reinforcements.Item;

namespace ReinforcementsNet {
	[DesignerCategory("Code")]
	public abstract class SpecificationGrid : DataGridView {

		/// <summary>
		/// Lookup table for ItemType2Str, pairing each listed item type with its display name.
		/// </summary>
		protected static readonly KeyedSet<object, string> item_data
			= new KeyedSet<object, string> {
			{ Item.ItemType.Construction, "Construction" },
			{ Item.ItemType.Variant, "Variant" },
			{ Item.ItemType.Element, "Element" },
			{ Item.ItemType.Block, "Block" },
			{ Item.ItemType.Product, "Product" },
			{ Item.ItemType.Part, "Part" },
			{ Item.ItemType.PartRod, "PartRod" },
			{ Item.ItemType.PartMR, "PartMR" },
			{ Item.ItemType.Grid, "Grid" },
			{ Item.ItemType.Material, "Material" },
		};

		/// <summary>
		/// Holds per-cell callbacks, attached to a cell through its Tag; the grid's
		/// OnCellValueChanged forwards each change of that cell here.
		/// </summary>
		protected class CellData {
			public delegate void CellValueChangedEventHandler(DataGridViewCell cell);
			public event CellValueChangedEventHandler CellValueChanged;
			public void OnCellValueChanged(DataGridViewCell cell) {
				CellValueChanged(cell);
			}
		}

		protected SpecificationGrid() {
			this.BorderStyle = BorderStyle.None;
			ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			MultiSelect = false;
			SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.Dock = DockStyle.Fill;
			AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
			AllowUserToResizeRows = false;
			RowHeadersVisible = false;
			AllowUserToAddRows = false;
			AllowUserToDeleteRows = false;
		}

		/// <summary>
		/// Rows are rebuilt only when the flag is clear, so calling Fill again keeps whatever the
		/// user has edited since the last fill.
		/// </summary>
		public void Fill() {
			if(m_bFilled)
				return;
			Rows.Clear();
			fill();
			m_bFilled = true;
		}
		/// <summary>
		/// Clearing the flag after loading makes the next Fill rebuild the rows from the freshly
		/// loaded data.
		/// </summary>
		public void Load() {
			load();
			m_bFilled = false;
		}

		/// <summary>
		/// Does nothing if the grid was never filled, so untouched data is not written back;
		/// afterwards the next Fill repopulates.
		/// </summary>
		public void Save() {
			if(!m_bFilled)
				return;
			save();
			m_bFilled = false;
		}

		public abstract void CreateType();
		public abstract void CreateSubType();
		public abstract void DeleteSelectedRow();
		public abstract void SetSelectedDefault();
		public abstract void UpdateButtonsState();

		public ToolStripButton CreateTypeBtn { get; set; }
		public ToolStripButton CreateSubTypeBtn { get; set; }
		public ToolStripButton SetDefaultBtn { get; set; }
		public ToolStripButton DeleteBtn { get; set; }
		public Label Legend { get; set; }

		/// <summary>
		/// Changing the source clears the filled flag, and getItemClass then reads item classes
		/// from the XML settings instead of the open project.
		/// </summary>
		public bool SourceIsXml {
			get {
				return m_bSourceIsXml;
			}
			set {
				m_bSourceIsXml = value;
				m_bFilled = false;
			}
		}

		bool m_bFilled = false;
		bool m_bSourceIsXml = false;
		
		protected abstract void fill();
		protected abstract void load();
		protected abstract void save();

		protected abstract bool EnableMoving(int iRowToMove);
		protected abstract bool IsSectionRow(int iRow);
		protected abstract string GetLegendText();
		protected abstract void OnBeforeRowsMoved(List<DataGridViewRow> rows);
		protected abstract void OnAfterRowsMoved(List<DataGridViewRow> rows);
		protected abstract bool CanMoveRows(List<DataGridViewRow> rows, int iRowToInsert);

		protected object getValue(int iRow, int iCol) { return Rows[iRow].Cells[iCol].Value; }
		/// <summary>
		/// The cell's ValueType follows the runtime type of a non-null value; a null value keeps
		/// the previous ValueType.
		/// </summary>
		protected void setValue(int iRow, int iCol, object val) {
			Rows[iRow].Cells[iCol].Value = val;
			if(val != null)
				Rows[iRow].Cells[iCol].ValueType = val.GetType();
		}
		protected void setFontStyle(int iRow, int iCol, FontStyle style) { Rows[iRow].Cells[iCol].Style.Font = new Font(Font, style); }
		protected void setLeftIndent(int iRow, int iCol, int iLeftIndent) { Rows[iRow].Cells[iCol].Style.Padding = new Padding(iLeftIndent, 0, 0, 0); }

		/// <summary>
		/// The cell at this position must be a DataGridViewSimpleComboBoxCell.
		/// </summary>
		protected void setDataSource(int iRow, int iCol, object DataSource) {
			(Rows[iRow].Cells[iCol] as DataGridViewSimpleComboBoxCell).DataSource = DataSource;
		}
		protected object getDataSource(int iRow, int iCol) {
			return (Rows[iRow].Cells[iCol] as DataGridViewSimpleComboBoxCell).DataSource;
		}

		protected void setCellData(int iRow, int iCol, CellData data) { Rows[iRow].Cells[iCol].Tag = data; }
		protected CellData getCellData(int iRow, int iCol) { return (CellData)Rows[iRow].Cells[iCol].Tag; }

		protected void setReadOnly(int iRow, int iCol, bool ro) { Rows[iRow].Cells[iCol].ReadOnly = ro; }

		protected string ItemType2Str(Item.ItemType it) {
			return item_data[it];
		}

		/// <summary>
		/// Returns null when the source is not XML and no project is open, and callers treat that
		/// as having no subtypes.
		/// </summary>
		protected Reinf.ItemClass getItemClass(Item.ItemType it) {
			if(SourceIsXml)
				return Reinf.Manager.XmlSettings.GetItemClass(it);
			Reinf.Project prj = Reinf.Manager.GetProject(false);
			if(prj == null)
				return null;
			return prj.Settings.GetItemClass(it);
		}

		/// <summary>
		/// Returns the subtype identifiers as stored; getLocalSubTypesList maps each one to its
		/// name through GetSubTypeName, in the same order.
		/// </summary>
		protected virtual List<string> getSubTypesList(Item.ItemType it) {
			Reinf.ItemClass itemClass = getItemClass(it);
			if(itemClass == null)
				return null;
			return itemClass.SubTypes;
		}

		protected List<string> getLocalSubTypesList(Item.ItemType it) {
			Reinf.ItemClass itemClass = getItemClass(it);
			if(itemClass == null)
				return null;
			List<string> result = new List<string>();
			foreach(string sid in itemClass.SubTypes) {
				string sname = itemClass.GetSubTypeName(sid);
				result.Add(sname);
			}
			return result;
		}

		/// <summary>
		/// A null or empty value is left alone, a value with no list or an empty list is cleared,
		/// and a value missing from the list is replaced by its first entry; for example, with list
		/// {"A","B"}, the value "C" becomes "A".
		/// </summary>
		protected void validateSubTypeCellValue(int iRow, int iCol) {
			DataGridViewSimpleComboBoxCell cell = Rows[iRow].Cells[iCol] as DataGridViewSimpleComboBoxCell;
			if(cell == null)
				return;
			if(cell.Value == null)
				return;
			string sSubType = Multicad.Util.ObjectToString(cell.Value);
			if(sSubType.Length == 0)
				return;
			List<string> subTypesList = getDataSource(cell.RowIndex, cell.ColumnIndex) as List<string>;
			if(subTypesList == null) {
				cell.Value = null;
				return;
			}
			if(subTypesList.Count == 0) {
				cell.Value = null;
				return;
			}
			if(!subTypesList.Contains(sSubType))
				cell.Value = subTypesList[0];
		}

		/// <summary>
		/// Drag state: -1 means no drag or no target, and m_bInsertBefore puts the marker at the
		/// top of the target row instead of its bottom.
		/// </summary>
		int m_iRowWhenBeginMove = -1;
		int m_iRowToInsert = -1;
		bool m_bInsertBefore = true;

		/// <summary>
		/// Returns -1 over the start row. A plain row targets the row under the cursor, or
		/// Rows.Count in the lower half of the last row. A section row snaps to the nearer section
		/// boundary, ties going to the next one: with the hit at row 5 and sections at 3 and 6, the
		/// distances are 2 and 1, so it returns 6.
		/// </summary>
		protected int GetNearestSectionRow(int iRowWhenBeginMove, MouseEventArgs e) {
			DataGridView.HitTestInfo hitTestInfo = HitTest(e.X, e.Y);
			if(hitTestInfo.RowIndex == iRowWhenBeginMove)
				return -1;
			if(!IsSectionRow(iRowWhenBeginMove)) {
				if(hitTestInfo.RowIndex == Rows.Count - 1) {
					Rectangle rect = GetRowDisplayRectangle(hitTestInfo.RowIndex, true);
					if(e.Y * 2 > rect.Bottom + rect.Top)
						return Rows.Count;
				}
				return hitTestInfo.RowIndex;
			}
			int iPrevSectionRow = GetPreviousSectionRow(hitTestInfo.RowIndex);
			int iNextSectionRow = GetNextSectionRow(hitTestInfo.RowIndex);
			if(iPrevSectionRow == iNextSectionRow)
				return hitTestInfo.RowIndex;
			int iPrevDistance = Math.Abs(hitTestInfo.RowIndex - iPrevSectionRow);
			int iNextDistance = Math.Abs(hitTestInfo.RowIndex - iNextSectionRow);
			if(iPrevDistance >= iNextDistance)
				return iNextSectionRow;
			return iPrevSectionRow;
		}

		/// <summary>
		/// The scan includes iRow itself, so a hit on a section row returns that row; if no section
		/// is found it returns 0.
		/// </summary>
		protected int GetPreviousSectionRow(int iRow) {
			for(int rowIdx = iRow; rowIdx >= 0; rowIdx--)
				if(IsSectionRow(rowIdx))
					return rowIdx;
			return 0;
		}

		/// <summary>
		/// Returns Rows.Count when no later section exists, which works as the boundary after the
		/// last row.
		/// </summary>
		protected int GetNextSectionRow(int iRow) {
			for(int rowIdx = iRow; rowIdx < Rows.Count; rowIdx++)
				if(IsSectionRow(rowIdx))
					return rowIdx;
			return Rows.Count;
		}

		/// <summary>
		/// A section row takes every row up to the next section along with it; any other row moves
		/// alone.
		/// </summary>
		protected List<DataGridViewRow> GetRowsToMove(int iStartRow) {
			DataGridViewRow row = Rows[iStartRow];
			List<DataGridViewRow> result = new List<DataGridViewRow>();
			result.Add(row);
			if(IsSectionRow(iStartRow)) {
				int iNextSectionRow = GetNextSectionRow(iStartRow + 1);
				for(int rowIdx = iStartRow + 1; rowIdx < iNextSectionRow; rowIdx++)
					result.Add(Rows[rowIdx]);
			}
			return result;
		}

		private ContextMenuStrip contextMenu = new ContextMenuStrip();

		/// <summary>
		/// The menu is rebuilt from scratch, reusing each enabled button's tooltip and image, so
		/// the buttons must be assigned before the first selection change.
		/// </summary>
		private void UpdateContextMenuStrip() {
			contextMenu.Items.Clear();
			if(CreateTypeBtn.Enabled)
				contextMenu.Items.Add(CreateTypeBtn.ToolTipText, CreateTypeBtn.Image, (sender, e) => CreateType());
			if(CreateSubTypeBtn.Enabled)
				contextMenu.Items.Add(CreateSubTypeBtn.ToolTipText, CreateSubTypeBtn.Image, (sender, e) => CreateSubType());
			if(SetDefaultBtn.Enabled)
				contextMenu.Items.Add(SetDefaultBtn.ToolTipText, SetDefaultBtn.Image, (sender, e) => SetSelectedDefault());
			if(DeleteBtn.Enabled)
				contextMenu.Items.Add(DeleteBtn.ToolTipText, DeleteBtn.Image, (sender, e) => DeleteSelectedRow());
		}

		private void UpdateLabel() {
			Legend.Text = GetLegendText();
		}

		/// <summary>
		/// The value is passed to the cell's CellData, if it has one; any exception raised by the
		/// handler is swallowed.
		/// </summary>
		protected override void OnCellValueChanged(DataGridViewCellEventArgs e) {
			base.OnCellValueChanged(e);
			try {
				int iRow = e.RowIndex;
				int iCol = e.ColumnIndex;
				if(iRow < 0 || iRow >= Rows.Count)
					return;
				if(iCol < 0 || iCol >= Columns.Count)
					return;
				DataGridViewCell cell = Rows[iRow].Cells[iCol];
				CellData data = cell.Tag as CellData;
				if(data == null)
					return;
				data.OnCellValueChanged(cell);
			} catch { }
		}

		/// <summary>
		/// The base painting is replaced: read-only cells get the Control background, and every
		/// cell of the target row gets a 3-pixel highlight line at its top or bottom edge.
		/// </summary>
		protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e) {
			base.OnCellPainting(e);
			try {
				if(e.RowIndex == -1 || e.ColumnIndex == -1)
					return;
				DataGridViewCell cell = Rows[e.RowIndex].Cells[e.ColumnIndex];
				if(cell == null)
					return;
				if(cell.ReadOnly)
					e.CellStyle.BackColor = SystemColors.Control;
				e.Paint(e.ClipBounds, DataGridViewPaintParts.All);
				e.Handled = true;
				if(m_iRowToInsert == e.RowIndex) {
					Pen pen = new Pen(SystemColors.Highlight, 3);
					if(m_bInsertBefore)
						e.Graphics.DrawLine(pen, e.CellBounds.Left, e.CellBounds.Top + 1, e.CellBounds.Right, e.CellBounds.Top + 1);
					else
						e.Graphics.DrawLine(pen, e.CellBounds.Left, e.CellBounds.Bottom - 3, e.CellBounds.Right, e.CellBounds.Bottom - 3);
					pen.Dispose();
				}
			} catch { }
		}

		/// <summary>
		/// Any click resets the drag state; only a left press on a row that EnableMoving allows
		/// starts a drag.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);
			try {
				m_iRowToInsert = -1;
				m_iRowWhenBeginMove = -1;
				if((e.Button & MouseButtons.Left) != MouseButtons.Left)
					return;
				DataGridView.HitTestInfo hitTestInfo = HitTest(e.X, e.Y);
				if(hitTestInfo == null)
					return;
				if(!EnableMoving(hitTestInfo.RowIndex))
					return;
				m_iRowWhenBeginMove = hitTestInfo.RowIndex;
			} catch { }
		}

		/// <summary>
		/// Releasing the left button outside OnMouseUp cancels the drag. A Rows.Count target
		/// becomes the last row with the insert-after marker.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			try {
				if(m_iRowWhenBeginMove < 0 || m_iRowWhenBeginMove >= Rows.Count) {
					m_iRowToInsert = -1;
					return;
				}
				if((e.Button & MouseButtons.Left) != MouseButtons.Left) {
					m_iRowWhenBeginMove = -1;
					m_iRowToInsert = -1;
					return;
				}
				m_iRowToInsert = GetNearestSectionRow(m_iRowWhenBeginMove, e);
				if(m_iRowToInsert == -1) {
					Cursor = DefaultCursor;
					return;
				}
				if(m_iRowToInsert == Rows.Count) {
					m_iRowToInsert -= 1;
					m_bInsertBefore = false;
				} else {
					m_bInsertBefore = true;
				}
				Invalidate();
				Cursor = Cursors.SizeAll;
			} catch { }
		}

		/// <summary>
		/// Moving up, the rows are inserted in reverse at one index so they keep their order.
		/// Moving down, removing the rows shifts the target up by one: rows a–f, with b moved
		/// before e, gives index 3, and removing b then inserting it gives a c d b e f. The finally
		/// block ends the drag in every case.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);
			try {
				Cursor = Cursors.Default;
				if(m_iRowToInsert >= 0 && m_iRowToInsert < Rows.Count && m_iRowWhenBeginMove >= 0 && m_iRowWhenBeginMove < Rows.Count && m_iRowToInsert != m_iRowWhenBeginMove) {
					List<DataGridViewRow> rows = GetRowsToMove(m_iRowWhenBeginMove);
					if(rows != null && rows.Count > 0 && CanMoveRows(rows, m_iRowToInsert)) {
						OnBeforeRowsMoved(rows);
						int iRowToInsert = m_iRowToInsert;
						if(m_iRowWhenBeginMove > m_iRowToInsert) {
							if(!m_bInsertBefore)
								iRowToInsert++;
							for(int itemIdx = rows.Count - 1; itemIdx >= 0; itemIdx--) {
								Rows.Remove(rows[itemIdx]);
								Rows.Insert(iRowToInsert, rows[itemIdx]);
							}
						} else {
							if(m_bInsertBefore)
								iRowToInsert--;
							for(int itemIdx = 0; itemIdx < rows.Count; itemIdx++) {
								Rows.Remove(rows[itemIdx]);
								Rows.Insert(iRowToInsert, rows[itemIdx]);
							}
						}
						OnAfterRowsMoved(rows);
						ClearSelection();
					}
				}
			} catch { } finally {
				m_iRowWhenBeginMove = -1;
				m_iRowToInsert = -1;
				Invalidate();
			}
		}

		/// <summary>
		/// A right click selects the clicked row, so the menu built for that selection appears at
		/// the cursor.
		/// </summary>
		protected override void OnCellMouseClick(DataGridViewCellMouseEventArgs e) {
			base.OnCellMouseClick(e);
			try {
				if((e.Button & MouseButtons.Right) != MouseButtons.Right)
					return;
				if(e.RowIndex < 0 || e.ColumnIndex < 0)
					return;
				Rows[e.RowIndex].Selected = true;
				contextMenu.Show(Cursor.Position);
			} catch { }
		}

		/// <summary>
		/// Only Escape is handled here: it clears the selection and refreshes the buttons.
		/// </summary>
		protected override void OnKeyPress(KeyPressEventArgs e) {
			if(e.KeyChar != (char)Keys.Escape)
				return;
			ClearSelection();
			UpdateButtonsState();
		}

		protected override void OnSelectionChanged(EventArgs e) {
			base.OnSelectionChanged(e);
			try {
				UpdateButtonsState();
				UpdateContextMenuStrip();
			} catch { }
		}

		/// <summary>
		/// The legend text is recomputed through GetLegendText each time the current cell changes.
		/// </summary>
		protected override void OnCurrentCellChanged(EventArgs e) {
			base.OnCurrentCellChanged(e);
			try {
				UpdateLabel();
			} catch { }
		}
	}
}
