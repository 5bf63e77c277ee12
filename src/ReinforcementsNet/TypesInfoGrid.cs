/*
 * Shows each reinforcement item class from Manager.ItemClasses that getItemClass resolves as a
 * section row, followed by one indented row per subtype, and writes cell edits back to the
 * matching ItemClass. Every row's Tag holds a TypeRowData or a SubTypeRowData naming its ItemType
 * and, for subtypes, a subtype ID. Handlers read that tag first, then fetch the ItemClass through
 * getItemClass. fill builds the rows, and OnCellValueChanged routes each edit by row kind and
 * column to a per-column handler. The create, delete, default and move actions change the
 * ItemClass and the rows together so both keep the same layout, and new IDs and names come from
 * generateNewString.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using Multicad;
using Multicad.AplicationServices;
using Multicad.Geometry;
using Multicad.Reinforcements;
using static Multicad.Reinforcements.Item;

namespace ReinforcementsNet
{
	/// <summary>
	/// Makes the Visual Studio designer open this class as code rather than as a design surface.
	/// </summary>
	[DesignerCategory("Code")]
	public class TypesInfoGrid : SpecificationGrid
	{
		/// <summary>
		/// Common base for row tags, so getRowData can use a single as-cast and returns null for
		/// rows that carry any other Tag.
		/// </summary>
		private class RowData
		{
		};

		/// <summary>
		/// Tag of a section row; IsSectionRow is true only for rows tagged with this class, and the
		/// subtype rows below it belong to its ItemType.
		/// </summary>
		private class TypeRowData : RowData
		{
			public ItemType ItemType;
		};

		/// <summary>
		/// Tag of a subtype row: the pair of ItemType and sSubTypeID is the key for every
		/// GetSubType* and SetSubType* call. SubTypeIDCell_CellValueChanged and OnAfterRowsMoved
		/// rewrite these fields in place, so later edits on the same row reach the renamed or moved
		/// subtype.
		/// </summary>
		private class SubTypeRowData : RowData
		{
			public string sSubTypeID;
			public ItemType ItemType;
		};

		// Таблица содержит следующие столбцы:
		// 1. Иконка
		// 2. Префикс (только для типов)
		// 3. Идентификатор типа или подтипа
		// 4. Локализованное имя типа или подтипа
		// 5. Множественное локализованное имя типа или подтипа
		// 6. Маркировка
		// 7. Имя по умолчанию
		// 8. Примечание
		// 9. Комментарий

		private DataGridViewSimpleComboBoxColumn ImageColumn = new DataGridViewSimpleComboBoxColumn();
		private DataGridViewTextBoxColumn PrefixColumn = new DataGridViewTextBoxColumn();
		/// <summary>
		/// The button image of this column's cells is where updateSubTypeImage and
		/// TypeImageCell_CellValueChanged place the row's icon, together with the default-subtype
		/// marker.
		/// </summary>
		private DataGridViewTextBoxWithImgButtonColumn IDColumn = new DataGridViewTextBoxWithImgButtonColumn();
		private DataGridViewTextBoxColumn LocalNameColumn = new DataGridViewTextBoxColumn();
		private DataGridViewTextBoxColumn PluralLocalNameColumn = new DataGridViewTextBoxColumn();
		private DataGridViewTextBoxColumn DesignationColumn = new DataGridViewTextBoxColumn();
		private DataGridViewTextBoxColumn DefaultNameColumn = new DataGridViewTextBoxColumn();
		private DataGridViewTextBoxColumn NoteColumn = new DataGridViewTextBoxColumn();
		private DataGridViewTextBoxColumn CommentColumn = new DataGridViewTextBoxColumn();

		/// <summary>
		/// The order of the Columns.Add calls fixes the Index of each column, which every handler
		/// compares against. The icon combo pairs the strings "0", "1", … positionally with the
		/// images of McContext.CommonImageList, so a cell value is an image index as text. For
		/// example, picking the third image stores "2", and the image handlers parse it back with
		/// int.TryParse.
		/// </summary>
		public TypesInfoGrid()
		{
			List<string> strings = new List<string>();
			List<Image> lst_images = new List<Image>();
			// Both lists are filled once, here, from the image list as it is at construction time.
			for(int i=0; i < McContext.CommonImageList.Images.Count; i++)
			{
				lst_images.Add(McContext.CommonImageList.Images[i]);
				strings.Add(i.ToString());
			}

			ImageColumn.Name = "ImageColumn";
			ImageColumn.HeaderText = Properties.Resources.Icon;
			ImageColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
			ImageColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
			ImageColumn.DataSource = strings;
			ImageColumn.ImageList = lst_images;
			Columns.Add(ImageColumn);

			PrefixColumn.Name = "PrefixColumn";
			PrefixColumn.HeaderText = Properties.Resources.Prefix;
			PrefixColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
			PrefixColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
			Columns.Add(PrefixColumn);

			IDColumn.Name = "IDColumn";
			IDColumn.HeaderText = Properties.Resources.TypeIDOrSubType;
			IDColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
			IDColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
			Columns.Add(IDColumn);

			LocalNameColumn.Name = "LocalNameColumn";
			LocalNameColumn.HeaderText = Properties.Resources.LocName;
			LocalNameColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
			LocalNameColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
			Columns.Add(LocalNameColumn);

			PluralLocalNameColumn.Name = "PluralLocalNameColumn";
			PluralLocalNameColumn.HeaderText = Properties.Resources.PluralName;
			PluralLocalNameColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
			PluralLocalNameColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
			Columns.Add(PluralLocalNameColumn);

			DesignationColumn.Name = "DesignationColumn";
			DesignationColumn.HeaderText = Properties.Resources.Designation;
			DesignationColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
			DesignationColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
			Columns.Add(DesignationColumn);

			DefaultNameColumn.Name = "DefaultNameColumn";
			DefaultNameColumn.HeaderText = Properties.Resources.DefaultName;
			DefaultNameColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
			DefaultNameColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
			Columns.Add(DefaultNameColumn);

			NoteColumn.Name = "NoteColumn";
			NoteColumn.HeaderText = Properties.Resources.Note;
			NoteColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
			NoteColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
			Columns.Add(NoteColumn);

			CommentColumn.Name = "CommentColumn";
			CommentColumn.HeaderText = Properties.Resources.Comment;
			// Only the comment column fills the remaining width; the minimum of 100 keeps it
			// usable when the other columns take most of the grid.
			CommentColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			CommentColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
			CommentColumn.MinimumWidth = 100;
			Columns.Add(CommentColumn);
		}

		/// <summary>
		/// Adds rows in section order: a type row, then its subtypes in the order of
		/// itemClass.SubTypes, then the next type. GetNextSectionRow, GetPreviousSectionRow and
		/// findSubTypeRow rely on this layout to find a section's bounds. SuspendLayout and
		/// ResumeLayout batch the many row additions into one layout pass.
		/// </summary>
		protected override void fill()
		{
			this.SuspendLayout();
			foreach(ItemType it in Multicad.Reinforcements.Manager.ItemClasses)
			{
				// Types without an ItemClass get no row at all, so every row's tag refers to a
				// class that getItemClass returned.
				ItemClass itemClass = getItemClass(it);
				if(itemClass == null)
					continue;

				int i = Rows.Add();
				TypeRowData rowData = new TypeRowData();
				rowData.ItemType = it;
				// The tag is set before any value, so each cell already belongs to a typed row
				// when setValue writes it.
				setRowData(i, rowData);

				setValue(i, ImageColumn.Index, itemClass.Icon);
				setValue(i, PrefixColumn.Index, itemClass.Prefix);
				setValue(i, IDColumn.Index, ItemType2Str(it));
				// Type IDs are produced by ItemType2Str and cannot be edited;
				// TypeIDCell_CellValueChanged does nothing.
				setReadOnly(i, IDColumn.Index, true);
				setValue(i, LocalNameColumn.Index, itemClass.Name);
				setValue(i, PluralLocalNameColumn.Index, itemClass.PluralName);
				setValue(i, DesignationColumn.Index, itemClass.DefaultDesignation);
				setValue(i, DefaultNameColumn.Index, itemClass.DefaultName);
				setValue(i, NoteColumn.Index, itemClass.DefaultNote);
				setValue(i, CommentColumn.Index, itemClass.Comment);


				// Добавление подтипов
				foreach(string sSubTypeID in itemClass.SubTypes)
				{
					// The loop variable i is reused, so each subtype row is appended directly
					// after the previous row of its type.
					i = Rows.Add();
					SubTypeRowData subRowData = new SubTypeRowData();
					subRowData.sSubTypeID = sSubTypeID;
					subRowData.ItemType = it;
					setRowData(i, subRowData);

					int iIcon = itemClass.GetSubTypeIcon(sSubTypeID);

					setValue(i, ImageColumn.Index, iIcon);
					setValue(i, PrefixColumn.Index, itemClass.GetSubTypePrefix(sSubTypeID));
					setValue(i, IDColumn.Index, sSubTypeID);
					// Built-in subtypes keep a fixed ID. Other IDs can be renamed through
					// SubTypeIDCell_CellValueChanged.
					setReadOnly(i, IDColumn.Index, isSystemSubType(it, sSubTypeID));
					// The 20-pixel indent sets subtype IDs visually under their type row.
					setLeftIndent(i, IDColumn.Index, 20);
					setValue(i, LocalNameColumn.Index, itemClass.GetSubTypeName(sSubTypeID));
					setValue(i, PluralLocalNameColumn.Index, itemClass.GetSubTypePluralName(sSubTypeID));
					setValue(i, DesignationColumn.Index, itemClass.GetSubTypeDefaultDesignation(sSubTypeID));
					setValue(i, DefaultNameColumn.Index, itemClass.GetSubTypeDefaultName(sSubTypeID));
					setValue(i, NoteColumn.Index, itemClass.GetSubTypeDefaultNote(sSubTypeID));
					setValue(i, CommentColumn.Index, itemClass.GetSubTypeComment(sSubTypeID));
				}
			}
			this.ResumeLayout();
		}

		public override void CreateType()
		{
//			Не используется
		}

		/// <summary>
		/// Acts on one selected row. On a type row it adds a blank subtype with an icon of -1, so
		/// updateSubTypeImage falls back to the type's icon, and appends it at the end of that
		/// section. On a subtype row it copies the subtype under a fresh ID and inserts it directly
		/// below the source. For example, copying "Bar2" while "Bar" and "Bar2" exist yields the ID
		/// "Bar1".
		/// </summary>
		public override void CreateSubType()
		{
			if(SelectedRows.Count != 1)
				return;
			
			DataGridViewRow row = SelectedRows[0];
			RowData data = row.Tag as RowData;
			
			if(data is TypeRowData)
			{
				TypeRowData rowData = data as TypeRowData;

				ItemClass itemClass = getItemClass(rowData.ItemType);
				if(itemClass == null)
					return;

				// For example, with "NewSubType" already present the new ID becomes "NewSubType1";
				// with none present it stays "NewSubType".
				string sNewSubTypeID = generateNewSubTypeID(rowData.ItemType, "NewSubType");

				itemClass.AddSubType(sNewSubTypeID);
				itemClass.SetSubTypeIcon(sNewSubTypeID, -1);
				// The localized name gets its own free number, checked against the localized
				// names, independently of the ID.
				string sNewSubTypeName = generateNewSubTypeName(rowData.ItemType, Properties.Resources.NewSubType);
				itemClass.SetSubTypeName(sNewSubTypeID, sNewSubTypeName);

				// GetNextSectionRow from the row after the type gives the index where the next
				// section starts, so the insert lands after this type's last subtype.
				int iInsertRow = GetNextSectionRow(row.Index + 1);
				Rows.Insert(iInsertRow, 1);

				SubTypeRowData subRowData = new SubTypeRowData();
				subRowData.ItemType = rowData.ItemType;
				subRowData.sSubTypeID = sNewSubTypeID;
				// The tag goes on the new row before its cells are filled, so any cell-change
				// handling for those values finds the new SubTypeRowData.
				setRowData(iInsertRow, subRowData);

				setValue(iInsertRow, ImageColumn.Index, -1);
				setValue(iInsertRow, IDColumn.Index, sNewSubTypeID);
				setLeftIndent(iInsertRow, IDColumn.Index, 20);
				setValue(iInsertRow, LocalNameColumn.Index, sNewSubTypeName);
			}
			else if(data is SubTypeRowData)
			{
				SubTypeRowData subTypeRowData = data as SubTypeRowData;

				ItemClass itemClass = getItemClass(subTypeRowData.ItemType);
				if(itemClass == null)
					return;

				// The new ID is derived from the source subtype's ID, keeping its base text and
				// taking the smallest free number.
				string sNewSubTypeID = generateNewSubTypeID(subTypeRowData.ItemType, subTypeRowData.sSubTypeID);

				// Добавляем в таблицу

				itemClass.AddSubType(sNewSubTypeID);
				// Only AddSubType touches the ItemClass in this branch; the source subtype's
				// values are read here and placed into the new row's cells below.
				int iIconIndex = itemClass.GetSubTypeIcon(subTypeRowData.sSubTypeID);
				string strLocalName = itemClass.GetSubTypeName(subTypeRowData.sSubTypeID);
				string strPluralLocalName = itemClass.GetSubTypePluralName(subTypeRowData.sSubTypeID);
				string strPrefix = itemClass.GetSubTypePrefix(subTypeRowData.sSubTypeID);
				string strDefaultName = itemClass.GetSubTypeDefaultName(subTypeRowData.sSubTypeID);
				string strDefaultDesignation = itemClass.GetSubTypeDefaultDesignation(subTypeRowData.sSubTypeID);
				string strDefaultNote = itemClass.GetSubTypeDefaultNote(subTypeRowData.sSubTypeID);
				string strComment = itemClass.GetSubTypeComment(subTypeRowData.sSubTypeID);

				// The copy goes directly below its source, which keeps it inside the same section.
				int iInsertRow = row.Index+1;
				Rows.Insert(iInsertRow, 1);

				SubTypeRowData subRowData = new SubTypeRowData();
				subRowData.ItemType = subTypeRowData.ItemType;
				subRowData.sSubTypeID = sNewSubTypeID;
				setRowData(iInsertRow, subRowData);

				setValue(iInsertRow, ImageColumn.Index, iIconIndex);
				setValue(iInsertRow, IDColumn.Index, sNewSubTypeID);
				setLeftIndent(iInsertRow, IDColumn.Index, 20);
				setValue(iInsertRow, LocalNameColumn.Index, strLocalName);
				setValue(iInsertRow, PluralLocalNameColumn.Index, strPluralLocalName);
				setValue(iInsertRow, PrefixColumn.Index, strPrefix);
				setValue(iInsertRow, DesignationColumn.Index, strDefaultDesignation);
				setValue(iInsertRow, DefaultNameColumn.Index, strDefaultName);
				setValue(iInsertRow, NoteColumn.Index, strDefaultNote);
				setValue(iInsertRow, CommentColumn.Index, strComment);
			}
		}

		/// <summary>
		/// Only subtype rows can be deleted; type rows and untagged rows return without change. The
		/// ItemClass is changed first and the grid row is removed last, so row.Index still locates
		/// the section for GetPreviousSectionRow.
		/// </summary>
		public override void DeleteSelectedRow()
		{
			if(SelectedRows.Count != 1)
				return;
			
			DataGridViewRow row = SelectedRows[0];
			SubTypeRowData subTypeRowData = getRowData(row.Index) as SubTypeRowData;
			if(subTypeRowData == null)
				return;

			SubTypeRowData subRowData = subTypeRowData;

			ItemClass itemClass = getItemClass(subRowData.ItemType);
			if(itemClass == null)
				return;

			// Whether the removed subtype was the default must be read before RemoveSubType.
			// Afterwards, the DefaultSubType the class then reports is looked up in the same
			// section, and its icon is redrawn with the marker. When no row matches,
			// findSubTypeRow returns -1, which updateSubTypeImage ignores.
			bool bIsDefault = subRowData.sSubTypeID == itemClass.DefaultSubType;
			itemClass.RemoveSubType(subRowData.sSubTypeID);

			if(bIsDefault)
			{
				int iTypeRow = GetPreviousSectionRow(row.Index);
				int iSubTypeRow = findSubTypeRow(iTypeRow, itemClass.DefaultSubType);
				updateSubTypeImage(iSubTypeRow);
			}
			
			Rows.Remove(row);
		}
		
		/// <summary>
		/// Makes the selected subtype the default of its class, then redraws two icons. The new
		/// default's icon gets the marker. The previous default's icon is rebuilt without it,
		/// because that subtype no longer equals DefaultSubType.
		/// </summary>
		public override void SetSelectedDefault()
		{
			if(SelectedRows.Count != 1)
				return;
			
			DataGridViewRow row = SelectedRows[0];
			SubTypeRowData subTypeRowData = getRowData(row.Index) as SubTypeRowData;
			if(subTypeRowData == null)
				return;

			SubTypeRowData subRowData = subTypeRowData;

			ItemClass itemClass = getItemClass(subRowData.ItemType);
			if(itemClass == null)
				return;

			string sOldDefaultSubType = itemClass.DefaultSubType;
			// Selecting the current default again returns before any redraw.
			if(sOldDefaultSubType == subRowData.sSubTypeID)
				return;

			itemClass.DefaultSubType = subRowData.sSubTypeID;
			updateSubTypeImage(row.Index);

			// The old default is searched only in the selected row's own section, which holds
			// every subtype of this ItemType.
			int iTypeRow = GetPreviousSectionRow(row.Index);
			int iSubTypeRow = findSubTypeRow(iTypeRow, sOldDefaultSubType);
			updateSubTypeImage(iSubTypeRow);
		}

		/// <summary>
		/// Calls Load on each resolvable ItemClass, with the same null filter fill uses.
		/// </summary>
		protected override void load()
		{
			foreach(ItemType it in Multicad.Reinforcements.Manager.ItemClasses)
			{
				ItemClass itemClass = getItemClass(it);
				if(itemClass == null)
					continue;

				itemClass.Load();
			}
		}
		
		/// <summary>
		/// Calls Save on each resolvable ItemClass; types whose class is null are skipped.
		/// </summary>
		protected override void save()
		{
			foreach(ItemType it in Multicad.Reinforcements.Manager.ItemClasses)
			{
				ItemClass itemClass = getItemClass(it);
				if(itemClass == null)
					continue;

				itemClass.Save();
			}
		}
		
		/// <summary>
		/// Creating types is always disabled. With exactly one row selected, a type row allows only
		/// creating a blank subtype. A subtype row allows copying, setting the default and, unless
		/// the subtype is built in, deleting. Any other selection disables every button and clears
		/// its tooltip.
		/// </summary>
		public override void UpdateButtonsState()
		{
			CreateTypeBtn.Enabled = false;
			CreateTypeBtn.ToolTipText = "";

			if(SelectedRows.Count != 1)
			{
				CreateSubTypeBtn.Enabled = false;
				SetDefaultBtn.Enabled = false;
				DeleteBtn.Enabled = false;
				
				CreateSubTypeBtn.ToolTipText = "";
				SetDefaultBtn.ToolTipText = "";
				DeleteBtn.ToolTipText = "";
			}
			else if (SelectedRows.Count > 0)
			{
				DataGridViewRow curRow = SelectedRows[0];

				CreateSubTypeBtn.Enabled = true;
				if(IsSectionRow(curRow.Index))
				{
					SetDefaultBtn.Enabled = false;
					DeleteBtn.Enabled = false;

					CreateSubTypeBtn.ToolTipText = Properties.Resources.CreateNewSubType;
					SetDefaultBtn.ToolTipText = "";
					DeleteBtn.ToolTipText = "";
				}
				else
				{
					SetDefaultBtn.Enabled = true;
					SubTypeRowData subTypeRowData = getRowData(curRow.Index) as SubTypeRowData;
					if(subTypeRowData == null)
						DeleteBtn.Enabled = false;
					else
						DeleteBtn.Enabled = !isSystemSubType(subTypeRowData.ItemType, subTypeRowData.sSubTypeID);

					CreateSubTypeBtn.ToolTipText = Properties.Resources.CopySelectedSubType;
					SetDefaultBtn.ToolTipText = Properties.Resources.SetSelectedSubTypeDefault;
					DeleteBtn.ToolTipText = Properties.Resources.DeleteSelectedSubType;
				}
			}
		}

		/// <summary>
		/// Every row may be dragged; whether the drop is accepted is decided in CanMoveRows.
		/// </summary>
		protected override bool EnableMoving(int iRowToMove)
		{
			return true;
		}
		
		protected override bool IsSectionRow(int iRow)
		{
			return getRowData(iRow) is TypeRowData;
		}

		/// <summary>
		/// Shows the legend text only when a single row is selected and the current cell is the
		/// default-name cell of the ROD subtype of PART_ROD; every other case yields an empty
		/// string.
		/// </summary>
		protected override string GetLegendText()
		{
			if(SelectedRows.Count != 1)
				return "";
			
			if(CurrentCell == null)
				return "";
			
			int iRow = CurrentCell.RowIndex;
			int iCol = CurrentCell.ColumnIndex;
			
			if(iCol != DefaultNameColumn.Index)
				return "";

			SubTypeRowData subRowData = getRowData(iRow) as SubTypeRowData;
			if(subRowData == null)
				return "";

			if(subRowData.ItemType != ItemType.PART_ROD)
				return "";

			if(subRowData.sSubTypeID != PartRodSubTypes.ROD)
				return "";

			return Properties.Resources.LabelText;
		}

		/// <summary>
		/// The row's Tag is the only link between a grid row and its ItemClass entry.
		/// </summary>
		private void setRowData(int iRow, RowData data)
		{
			Rows[iRow].Tag = data;
		}

		private RowData getRowData(int iRow)
		{
			return Rows[iRow].Tag as RowData;
		}

		/// <summary>
		/// The image is placed on the ID column's button cell of the row; iCol is not used for the
		/// lookup. InvalidateRow repaints the row so the new image shows at once.
		/// </summary>
		private void setCellImage(int iRow, int iCol, Image img)
		{
			DataGridViewTextBoxWithImgButtonCell cell = Rows[iRow].Cells[IDColumn.Index] as DataGridViewTextBoxWithImgButtonCell;
			if(cell == null)
				return;

			cell.ButtonImage = img;
			InvalidateRow(iRow);
		}

		/// <summary>
		/// Reads back the same ID-column button image that setCellImage writes, or null when that
		/// cell is not a button cell.
		/// </summary>
		private Image getCellImage(int iRow, int iCol)
		{
			DataGridViewTextBoxWithImgButtonCell cell = Rows[iRow].Cells[IDColumn.Index] as DataGridViewTextBoxWithImgButtonCell;
			if(cell == null)
				return null;

			return cell.ButtonImage;
		}

		/// <summary>
		/// Lists the built-in subtype IDs of each ItemType, which cannot be renamed or deleted from
		/// this grid; ItemTypes not listed have none. sSubType is the receiver of Equals, so it
		/// must not be null.
		/// </summary>
		private bool isSystemSubType(ItemType it, string sSubType)
		{
			switch(it)
			{
				case ItemType.PART_ROD:
				{
					return sSubType.Equals(PartRodSubTypes.CATCH)
						|| sSubType.Equals(PartRodSubTypes.CLAMP)
						|| sSubType.Equals(PartRodSubTypes.CLAW)
						|| sSubType.Equals(PartRodSubTypes.HINGE)
						|| sSubType.Equals(PartRodSubTypes.ROD)
						|| sSubType.Equals(PartRodSubTypes.STUD);
				}
				case ItemType.PRODUCT:
				{
					return sSubType.Equals(ProductSubTypes.EMBEDDED)
						|| sSubType.Equals(ProductSubTypes.FRAME)
						|| sSubType.Equals(ProductSubTypes.PRODUCT);
				}

				case ItemType.BLOCK:
				{
					return sSubType.Equals(BlockSubTypes.BLOCK)
						|| sSubType.Equals(BlockSubTypes.EDGE)
						|| sSubType.Equals(BlockSubTypes.SLAB);
				}

				case ItemType.GRID:
				{
					return sSubType.Equals(GridSubTypes.GRID);
				}

				case ItemType.ELEMENT:
				{
					return sSubType.Equals(ElementSubTypes.ELEMENT);
				}

				case ItemType.PART_MR:
				{
					return sSubType.Equals(PartMRSubTypes.METALL_ROLLING);
				}

				default:
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Scans from the row after the type row up to the row before the next section row. It
		/// returns the first subtype row whose ID matches, or -1 when none does.
		/// </summary>
		private int findSubTypeRow(int iTypeRow, string sSubType)
		{
			int iFrom = iTypeRow+1;
			int iTo = GetNextSectionRow(iFrom)-1;
			
			for(int i=iFrom; i<=iTo; i++)
			{
				SubTypeRowData subTypeData = getRowData(i) as SubTypeRowData;
				if(subTypeData != null && sSubType == subTypeData.sSubTypeID)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Chooses the subtype's own icon when it is a valid index into the common image list.
		/// Otherwise it uses the type's icon, otherwise null. For example, a subtype icon of -1
		/// with a type icon of 5 shows image 5. For the class's default subtype the marker is drawn
		/// over the chosen image. With a null image, MarkImage's catch swallows the failure and no
		/// marker appears.
		/// </summary>
		private void updateSubTypeImage(int iRow)
		{
			if(iRow < 0 || iRow >= Rows.Count)
				return;
			
			SubTypeRowData subTypeData = getRowData(iRow) as SubTypeRowData;
			if(subTypeData == null)
				return;

			ItemClass itemClass = getItemClass(subTypeData.ItemType);
			if(itemClass == null)
				return;

			int iIcon = itemClass.GetSubTypeIcon(subTypeData.sSubTypeID);
			Image img = null;

			if(iIcon >=0 && iIcon < Multicad.AplicationServices.McContext.CommonImageList.Images.Count)
			{
				img = Multicad.AplicationServices.McContext.CommonImageList.Images[iIcon];
			}
			else if(itemClass.Icon >= 0 && itemClass.Icon < Multicad.AplicationServices.McContext.CommonImageList.Images.Count)
			{
				img = Multicad.AplicationServices.McContext.CommonImageList.Images[itemClass.Icon];
			}

			if(itemClass.DefaultSubType == subTypeData.sSubTypeID)
				MarkImage(img);

			setCellImage(iRow, ImageColumn.Index, img);
		}

		/// <summary>
		/// Returns the base text of source_string followed by the smallest non-negative number not
		/// yet used by any string in the list with the same base. A string without trailing digits
		/// counts as number 0, and 0 is returned as the bare base. Trace with source "Bar2" and
		/// list {"Bar", "Bar2"}: the base is "Bar" and the used numbers sort to {0, 2}. The count
		/// stops at 1, so the result is "Bar1".
		/// </summary>
		private string generateNewString(List<string> strings, string source_string)
		{
			string pure_str = "";
			int sourceNumber = 0;

			List<int> lstNumbers = new List<int>();
			// The source's own number counts as used even if no list entry has it, so the result
			// never equals source_string when it ends in digits.
			if(splitString(source_string, ref pure_str, ref sourceNumber))
				lstNumbers.Add(sourceNumber);

			foreach(string str in strings)
			{
				string curPureStr = ""; int curNumber = 0;
				// When a string has no digits, splitString returns false and leaves curNumber at
				// 0, so that string claims number 0 for its base.
				splitString(str, ref curPureStr, ref curNumber);
				
				if(pure_str != curPureStr)
					continue;

				if(lstNumbers.Contains(curNumber))
					continue;

				lstNumbers.Add(curNumber);
			}
			lstNumbers.Sort();

			// Walks the sorted, duplicate-free numbers while they run 0, 1, 2, …, so iNumIndex
			// ends at the first gap, or after the last number if there is none.
			int iNumIndex = 0;
			foreach(int iCurNumber in lstNumbers)
			{
				if(iCurNumber != iNumIndex)
					break;
				iNumIndex++;
			}

			if(iNumIndex == 0)
				return pure_str;

			return pure_str + iNumIndex.ToString();
		}

		/// <summary>
		/// IDs are made unique against the type's subtype IDs.
		/// </summary>
		private string generateNewSubTypeID(ItemType it, string sSubTypeID)
		{
			return generateNewString(getSubTypesList(it), sSubTypeID);
		}

		/// <summary>
		/// Localized names are made unique against the type's localized subtype names, which are
		/// separate from the IDs.
		/// </summary>
		private string generateNewSubTypeName(ItemType it, string sSubTypeName)
		{
			return generateNewString(getLocalSubTypesList(it), sSubTypeName);
		}

		/// <summary>
		/// Splits off the trailing decimal digits. "Rod12" gives "Rod" and 12 and returns true.
		/// "Rod" sets pure_str to "Rod" and returns false, and "12" gives an empty base and 12. An
		/// empty string returns false and leaves both outputs untouched. A digit tail too large for
		/// int makes TryParse return false and set number to 0.
		/// </summary>
		private bool splitString(string str, ref string pure_str, ref int number)
		{
			if(str.Length <= 0)
				return false;

			int lastIndex = str.Length -1;
			StringBuilder numStrBuilder = new StringBuilder();
			for(; lastIndex >= 0; lastIndex--)
			{
				char ch = str[lastIndex];
				if(!char.IsDigit(ch))
					break;

				numStrBuilder.Insert(0, ch);
			}
			pure_str = str.Substring(0, lastIndex+1);

			string strNum = numStrBuilder.ToString();
			if(strNum.Length <= 0)
				return false;

			return int.TryParse(strNum, out number);
		}

		/// <summary>
		/// Draws a marker image from the common image list stretched over the whole of img,
		/// changing img in place. The caller then passes that same Image to setCellImage. Any
		/// exception, including a null img, ends the method without drawing.
		/// </summary>
		private void MarkImage(Image img)
		{
			try
			{
				Image markerImage = McContext.CommonImageList.Images[406];
				if(markerImage == null)
					return;

				Graphics g = Graphics.FromImage(img);
				GraphicsUnit units = GraphicsUnit.Pixel;
				RectangleF destRect = img.GetBounds(ref units);
				g.DrawImage(markerImage, destRect);
				g.Dispose();
			}
			catch
			{ }
		}

		/// <summary>
		/// Handles every committed cell change. It skips header or out-of-range indices, which
		/// arrive as -1, then dispatches on the row's tag and the column. Exceptions thrown by the
		/// handlers end here without being reported.
		/// </summary>
		protected override void OnCellValueChanged(DataGridViewCellEventArgs e)
		{
			base.OnCellValueChanged(e);
		
			try
			{
				// Проверки на корректность столбцов, индексов и т.д.
				int iRow = e.RowIndex;
				int iCol = e.ColumnIndex;

				if(iRow < 0 || iRow >= Rows.Count)
					return;

				if(iCol < 0 || iCol >= Columns.Count)
					return;



				// Для типов
				RowData data = getRowData(iRow);
				if(data is TypeRowData)
				{
					if(iCol == ImageColumn.Index)
					{	// Столбец "Иконка"
						TypeImageCell_CellValueChanged(iRow);
					}
					else if(iCol == PrefixColumn.Index)
					{	// Столбец "Префикс"
						TypePrefixCell_CellValueChanged(iRow);
					}
					else if(iCol == IDColumn.Index)
					{	// Столбец "ID"
						TypeIDCell_CellValueChanged(iRow);
					}
					else if(iCol == LocalNameColumn.Index)
					{	// Столбец "Локализованное имя"
						TypeLocalNameCell_CellValueChanged(iRow);
					}
					else if(iCol == PluralLocalNameColumn.Index)
					{	// Столбец "Множественное локализованное имя"
						TypePluralLocalNameCell_CellValueChanged(iRow);
					}
					else if(iCol == DesignationColumn.Index)
					{	// Столбец "Маркировка"
						TypeDesignationCell_CellValueChanged(iRow);
					}
					else if(iCol == DefaultNameColumn.Index)
					{	// Столбец "Имя по умолчанию"
						TypeDefaultNameCell_CellValueChanged(iRow);
					}
					else if(iCol == NoteColumn.Index)
					{	// Столбец "Примечание"
						TypeNoteCell_CellValueChanged(iRow);
					}
					else if(iCol == CommentColumn.Index)
					{	// Столбец "Комментарий"
						TypeCommentCell_CellValueChanged(iRow);
					}
				}
				else if(data is SubTypeRowData)
				{	// Для подтипов
					if(iCol == ImageColumn.Index)
					{	// Столбец "Иконка"
						SubTypeImageCell_CellValueChanged(iRow);
					}
					else if(iCol == PrefixColumn.Index)
					{	// Столбец "Префикс"
						SubTypePrefixCell_CellValueChanged(iRow);
					}
					else if(iCol == IDColumn.Index)
					{	// Столбец "ID"
						SubTypeIDCell_CellValueChanged(iRow);
					}
					else if(iCol == LocalNameColumn.Index)
					{	// Столбец "Локализованное имя"
						SubTypeLocalNameCell_CellValueChanged(iRow);
					}
					else if(iCol == PluralLocalNameColumn.Index)
					{	// Столбец "Множественное локализованное имя"
						SubTypePluralLocalNameCell_CellValueChanged(iRow);
					}
					else if(iCol == DesignationColumn.Index)
					{	// Столбец "Маркировка"
						SubTypeDesignationCell_CellValueChanged(iRow);
					}
					else if(iCol == DefaultNameColumn.Index)
					{	// Столбец "Имя по умолчанию"
						SubTypeDefaultNameCell_CellValueChanged(iRow);
					}
					else if(iCol == NoteColumn.Index)
					{	// Столбец "Примечание"
						SubTypeNoteCell_CellValueChanged(iRow);
					}
					else if(iCol == CommentColumn.Index)
					{	// Столбец "Комментарий"
						SubTypeCommentCell_CellValueChanged(iRow);
					}
				}
			}
			catch
			{}
		}
	
		/// <summary>
		/// A left click on a text cell starts editing at once, with its text selected, instead of
		/// needing a second click; combo cells are left to the base behaviour.
		/// </summary>
		protected override void OnCellMouseClick(DataGridViewCellMouseEventArgs e)
		{
			base.OnCellMouseClick(e);
			try
			{
				if((MouseButtons.Left & e.Button) != MouseButtons.Left)
					return;

				int iRow = e.RowIndex;
				int iCol = e.ColumnIndex;

				if(iRow < 0 || iRow >= Rows.Count)
					return;

				if(iCol < 0 || iCol >= Columns.Count)
					return;

				if(Rows[iRow].Cells[iCol] is DataGridViewSimpleComboBoxCell)
					return;

				BeginEdit(true);
			}
			catch
			{}
		}

		// Для типов
		private void TypeImageCell_CellValueChanged(int iRow)
		{
			// Takes the icon index from the combo cell. An empty or null value stores -1, clearing
			// the type's own icon. An index outside the image list is not stored: the cell is
			// reset to the current valid icon, or to null, and the ItemClass stays unchanged. For
			// example, with 300 images and a current icon of 12, the value "350" turns the cell
			// back to "12".
			TypeRowData data = getRowData(iRow) as TypeRowData;
			if(data == null)
				return;

			ItemClass itemClass = getItemClass(data.ItemType);
			if(itemClass == null)
				return;
			
			// -1 is the value stored when the cell is empty, and updateSubTypeImage treats it as
			// having no icon.
			int iIcon = -1;

			// Считываем значение из ячейки
			object value = getValue(iRow, ImageColumn.Index);
			if(value != null)
			{
				string sValue = Util.ObjectToString(value);

				if(sValue.Length != 0)
				{
					int.TryParse(sValue, out iIcon);
					if(iIcon < 0 || iIcon >= Multicad.AplicationServices.McContext.CommonImageList.Images.Count)
					{
						iIcon = itemClass.Icon;
						if(iIcon < 0 || iIcon >= Multicad.AplicationServices.McContext.CommonImageList.Images.Count)
						{
							setValue(iRow, ImageColumn.Index, null);
							return;
						}
						else
						{
							setValue(iRow, ImageColumn.Index, iIcon.ToString());
							return;
						}
					}
				}

			}

			// Записываем в классы изменения
			itemClass.Icon = iIcon;
			// After the ItemClass change, the type row's image is set from the new index, or
			// cleared when it is -1.
			Image img = null;
			if(iIcon >= 0 && iIcon < Multicad.AplicationServices.McContext.CommonImageList.Images.Count)
			{
				img = Multicad.AplicationServices.McContext.CommonImageList.Images[iIcon];
			}
			setCellImage(iRow, ImageColumn.Index, img);

			// Subtypes without a valid icon of their own show the type's icon, so every subtype
			// row in the section is redrawn.
			int iNextSectionRow = GetNextSectionRow(iRow+1);
			for(int i=iRow+1; i<iNextSectionRow; i++)
			{
				updateSubTypeImage(i);
			}
		}

		/// <summary>
		/// Like the other Type*Cell handlers below, it turns a null cell into an empty string and
		/// writes it to one ItemClass property. getItemClass is not null-checked, relying on fill
		/// creating rows only for types whose class exists.
		/// </summary>
		private void TypePrefixCell_CellValueChanged(int iRow)
		{
			TypeRowData data = getRowData(iRow) as TypeRowData;
			if(data == null)
				return;

			string sPrefix = "";

			object value = getValue(iRow, PrefixColumn.Index);
			if(value != null)
				sPrefix = Util.ObjectToString(value);

			ItemClass itemClass = getItemClass(data.ItemType);
			itemClass.Prefix = sPrefix;
		}

		private void TypeIDCell_CellValueChanged(int iRow)
		{
		}

		/// <summary>
		/// Writes the singular localized name of the type; unlike subtype names, it has no
		/// uniqueness check.
		/// </summary>
		private void TypeLocalNameCell_CellValueChanged(int iRow)
		{
			TypeRowData data = getRowData(iRow) as TypeRowData;
			if(data == null)
				return;

			string sLocalName = "";

			object value = getValue(iRow, LocalNameColumn.Index);
			if(value != null)
				sLocalName = Util.ObjectToString(value);

			ItemClass itemClass = getItemClass(data.ItemType);
			itemClass.Name = sLocalName;
		}

		/// <summary>
		/// Writes the type's plural localized name, using the same null-to-empty rule.
		/// </summary>
		private void TypePluralLocalNameCell_CellValueChanged(int iRow)
		{
			TypeRowData data = getRowData(iRow) as TypeRowData;
			if(data == null)
				return;

			string sPluralLocalName = "";

			object value = getValue(iRow, PluralLocalNameColumn.Index);
			if(value != null)
				sPluralLocalName = Util.ObjectToString(value);

			ItemClass itemClass = getItemClass(data.ItemType);
			itemClass.PluralName = sPluralLocalName;
		}

		/// <summary>
		/// Writes the default designation of the type to the ItemClass.
		/// </summary>
		private void TypeDesignationCell_CellValueChanged(int iRow)
		{
			TypeRowData data = getRowData(iRow) as TypeRowData;
			if(data == null)
				return;
			
			string sDesignation = "";

			object value = getValue(iRow, DesignationColumn.Index);
			if(value != null)
				sDesignation = Util.ObjectToString(value);

			ItemClass itemClass = getItemClass(data.ItemType);
			itemClass.DefaultDesignation = sDesignation;
		}

		/// <summary>
		/// Writes the type's default name; for type rows GetLegendText shows no legend for this
		/// column.
		/// </summary>
		private void TypeDefaultNameCell_CellValueChanged(int iRow)
		{
			TypeRowData data = getRowData(iRow) as TypeRowData;
			if(data == null)
				return;
			
			string sDefaultName = "";

			object value = getValue(iRow, DefaultNameColumn.Index);
			if(value != null)
				sDefaultName = Util.ObjectToString(value);

			ItemClass itemClass = getItemClass(data.ItemType);
			itemClass.DefaultName = sDefaultName;
		}

		/// <summary>
		/// Writes the type's default note, an empty string when the cell is null.
		/// </summary>
		private void TypeNoteCell_CellValueChanged(int iRow)
		{
			TypeRowData data = getRowData(iRow) as TypeRowData;
			if(data == null)
				return;
			
			string sNote = "";

			object value = getValue(iRow, NoteColumn.Index);
			if(value != null)
				sNote = Util.ObjectToString(value);

			ItemClass itemClass = getItemClass(data.ItemType);
			itemClass.DefaultNote = sNote;
		}

		/// <summary>
		/// Writes the type's comment, an empty string when the cell is null.
		/// </summary>
		private void TypeCommentCell_CellValueChanged(int iRow)
		{
			TypeRowData data = getRowData(iRow) as TypeRowData;
			if(data == null)
				return;
			
			string sComment = "";

			object value = getValue(iRow, CommentColumn.Index);
			if(value != null)
				sComment = Util.ObjectToString(value);

			ItemClass itemClass = getItemClass(data.ItemType);
			itemClass.Comment = sComment;
		}

		// Для подтипов
		private void SubTypeImageCell_CellValueChanged(int iRow)
		{
			// Follows the same parsing as the type handler. An out-of-range index falls back to
			// the subtype's currently stored icon rather than the type's. After storing,
			// updateSubTypeImage applies the type-icon fallback and the default marker, so a value
			// of -1 shows the type's icon.
			SubTypeRowData subTypeData = getRowData(iRow) as SubTypeRowData;
			if(subTypeData == null)
				return;
				
			ItemClass itemClass = getItemClass(subTypeData.ItemType);
			if(itemClass == null)
				return;

			int iIcon = -1;

			// Считываем значение из ячейки
			object value = getValue(iRow, ImageColumn.Index);
			if(value != null)
			{
				string sValue = Util.ObjectToString(value);

				if(sValue.Length != 0)
				{
					int.TryParse(sValue, out iIcon);
					if(iIcon < 0 || iIcon >= Multicad.AplicationServices.McContext.CommonImageList.Images.Count)
					{
						iIcon = itemClass.GetSubTypeIcon(subTypeData.sSubTypeID);
						if(iIcon < 0 || iIcon >= Multicad.AplicationServices.McContext.CommonImageList.Images.Count)
						{
							setValue(iRow, ImageColumn.Index, null);
							return;
						}
						else
						{
							setValue(iRow, ImageColumn.Index, iIcon.ToString());
							return;
						}
					}
				}
			}

			// Записываем в классы изменения
			itemClass.SetSubTypeIcon(subTypeData.sSubTypeID, iIcon);
			updateSubTypeImage(iRow);
		}

		/// <summary>
		/// Writes the subtype's prefix, an empty string when the cell is null.
		/// </summary>
		private void SubTypePrefixCell_CellValueChanged(int iRow)
		{
			SubTypeRowData subTypeData = getRowData(iRow) as SubTypeRowData;
			if(subTypeData == null)
				return;

			string sPrefix = "";

			object value = getValue(iRow, PrefixColumn.Index);
			if(value != null)
				sPrefix = Util.ObjectToString(value);

			ItemClass itemClass = getItemClass(subTypeData.ItemType);
			itemClass.SetSubTypePrefix(subTypeData.sSubTypeID, sPrefix);
		}

		/// <summary>
		/// Renames a subtype in several steps. A built-in subtype or a null cell puts the old ID
		/// back into the cell. An unchanged value does nothing. A value already used by another
		/// subtype is replaced in the cell by a free variant, for example "Hook1" when "Hook"
		/// exists, and nothing is written to the ItemClass on that path. Otherwise a subtype under
		/// the new ID gets copies of all the old subtype's values, the old ID is removed, and the
		/// row tag is updated.
		/// </summary>
		private void SubTypeIDCell_CellValueChanged(int iRow)
		{
			SubTypeRowData subTypeData = getRowData(iRow) as SubTypeRowData;
			if(subTypeData == null)
				return;
			
			if(isSystemSubType(subTypeData.ItemType, subTypeData.sSubTypeID))
			{
				setValue(iRow, IDColumn.Index, subTypeData.sSubTypeID);
				return;
			}

			string sValue = "";
			object obj = getValue(iRow, IDColumn.Index);
			if(obj == null)
			{
				setValue(iRow, IDColumn.Index, subTypeData.sSubTypeID);
				return;
			}

			sValue = Util.ObjectToString(obj);
			// Comparing with the stored ID first stops the subtype's own ID from being treated as
			// a duplicate in the check below.
			if(subTypeData.sSubTypeID == sValue)
				return;

			List<string> subTypes = getSubTypesList(subTypeData.ItemType);
			if(subTypes.Contains(sValue))
			{
				sValue = generateNewSubTypeID(subTypeData.ItemType, sValue);
				setValue(iRow, IDColumn.Index, sValue);
				return;
			}

			ItemClass itemClass = getItemClass(subTypeData.ItemType);
			itemClass.AddSubType(sValue);

			int iIcon = itemClass.GetSubTypeIcon(subTypeData.sSubTypeID);
			itemClass.SetSubTypeIcon(sValue, iIcon);

			string sLocalName = itemClass.GetSubTypeName(subTypeData.sSubTypeID);
			itemClass.SetSubTypeName(sValue, sLocalName);

			string sPluralLocalName = itemClass.GetSubTypePluralName(subTypeData.sSubTypeID);
			itemClass.SetSubTypePluralName(sValue, sPluralLocalName);

			string sPrefix = itemClass.GetSubTypePrefix(subTypeData.sSubTypeID);
			itemClass.SetSubTypePrefix(sValue, sPrefix);

			itemClass.SetSubTypeDefaultName(sValue, itemClass.GetSubTypeDefaultName(subTypeData.sSubTypeID));
			itemClass.SetSubTypeDefaultDesignation(sValue, itemClass.GetSubTypeDefaultDesignation(subTypeData.sSubTypeID));
			itemClass.SetSubTypeDefaultNote(sValue, itemClass.GetSubTypeDefaultNote(subTypeData.sSubTypeID));
			itemClass.SetSubTypeComment(sValue, itemClass.GetSubTypeComment(subTypeData.sSubTypeID));
			// Moving the default marker must happen while the old ID still exists, so the class
			// never points its default at a removed ID.
			if(itemClass.DefaultSubType == subTypeData.sSubTypeID)
				itemClass.DefaultSubType = sValue;

			// The old subtype goes only after its values are copied to the new id.
			itemClass.RemoveSubType(subTypeData.sSubTypeID);
			// Updating the tag makes later edits on this row and findSubTypeRow use the new ID.
			subTypeData.sSubTypeID = sValue;
		}

		/// <summary>
		/// Localized subtype names must be unique within one type. A name already in use is
		/// replaced in the cell by a numbered variant, and the method returns without writing to
		/// the ItemClass.
		/// </summary>
		private void SubTypeLocalNameCell_CellValueChanged(int iRow)
		{
			SubTypeRowData subTypeData = getRowData(iRow) as SubTypeRowData;
			if(subTypeData == null)
				return;

			string sLocalName = "";

			object value = getValue(iRow, LocalNameColumn.Index);
			if(value != null)
				sLocalName = Util.ObjectToString(value);

			ItemClass itemClass = getItemClass(subTypeData.ItemType);

			string strOldLocalname = itemClass.GetSubTypeName(subTypeData.sSubTypeID);
			// Comparing with the stored name first stops the subtype's own name from counting as a
			// duplicate.
			if(sLocalName == strOldLocalname)
				return;
			
			List<string> lstLocalNames = getLocalSubTypesList(subTypeData.ItemType);
			if(lstLocalNames.Contains(sLocalName))
			{
				sLocalName = generateNewSubTypeName(subTypeData.ItemType, sLocalName);
				setValue(iRow, LocalNameColumn.Index, sLocalName);
				return;
			}

			itemClass.SetSubTypeName(subTypeData.sSubTypeID, sLocalName);
		}

		/// <summary>
		/// The plural name is written without the uniqueness check that the singular name gets.
		/// </summary>
		private void SubTypePluralLocalNameCell_CellValueChanged(int iRow)
		{
			SubTypeRowData subTypeData = getRowData(iRow) as SubTypeRowData;
			if(subTypeData == null)
				return;

			string sPluralLocalName = "";

			object value = getValue(iRow, PluralLocalNameColumn.Index);
			if(value != null)
				sPluralLocalName = Util.ObjectToString(value);

			ItemClass itemClass = getItemClass(subTypeData.ItemType);
			itemClass.SetSubTypePluralName(subTypeData.sSubTypeID, sPluralLocalName);
		}

		/// <summary>
		/// Writes the subtype's default designation, an empty string when the cell is null.
		/// </summary>
		private void SubTypeDesignationCell_CellValueChanged(int iRow)
		{
			SubTypeRowData subTypeData = getRowData(iRow) as SubTypeRowData;
			if(subTypeData == null)
				return;
			
			string sDesignation = "";

			object value = getValue(iRow, DesignationColumn.Index);
			if(value != null)
				sDesignation = Util.ObjectToString(value);

			ItemClass itemClass = getItemClass(subTypeData.ItemType);
			itemClass.SetSubTypeDefaultDesignation(subTypeData.sSubTypeID, sDesignation);
		}

		/// <summary>
		/// Writes the subtype's default name; this is the column for which GetLegendText can show a
		/// legend.
		/// </summary>
		private void SubTypeDefaultNameCell_CellValueChanged(int iRow)
		{
			SubTypeRowData subTypeData = getRowData(iRow) as SubTypeRowData;
			if(subTypeData == null)
				return;
			
			string sDefaultName = "";

			object value = getValue(iRow, DefaultNameColumn.Index);
			if(value != null)
				sDefaultName = Util.ObjectToString(value);

			ItemClass itemClass = getItemClass(subTypeData.ItemType);
			itemClass.SetSubTypeDefaultName(subTypeData.sSubTypeID, sDefaultName);
		}

		/// <summary>
		/// Writes the subtype's default note, an empty string when the cell is null.
		/// </summary>
		private void SubTypeNoteCell_CellValueChanged(int iRow)
		{
			SubTypeRowData subTypeData = getRowData(iRow) as SubTypeRowData;
			if(subTypeData == null)
				return;
			
			string sNote = "";

			object value = getValue(iRow, NoteColumn.Index);
			if(value != null)
				sNote = Util.ObjectToString(value);

			ItemClass itemClass = getItemClass(subTypeData.ItemType);
			itemClass.SetSubTypeDefaultNote(subTypeData.sSubTypeID, sNote);
		}

		/// <summary>
		/// Writes the subtype's comment, an empty string when the cell is null.
		/// </summary>
		private void SubTypeCommentCell_CellValueChanged(int iRow)
		{
			SubTypeRowData subTypeData = getRowData(iRow) as SubTypeRowData;
			if(subTypeData == null)
				return;
			
			string sComment = "";

			object value = getValue(iRow, CommentColumn.Index);
			if(value != null)
				sComment = Util.ObjectToString(value);

			ItemClass itemClass = getItemClass(subTypeData.ItemType);
			itemClass.SetSubTypeComment(subTypeData.sSubTypeID, sComment);
		}

		/// <summary>
		/// Moves of several rows and moves of type rows are always accepted. A single subtype row
		/// may move within its own type, or into another type's section only if that type has no
		/// subtype with the same ID. Otherwise OnAfterRowsMoved would add an ID that already exists
		/// there.
		/// </summary>
		protected override bool CanMoveRows(List<DataGridViewRow> rows, int iRowToInsert)
		{
			if(rows.Count != 1)
				return true;

			DataGridViewRow row = rows[0];
			int iRow = row.Index;

			if(IsSectionRow(iRow))
				return true;

			SubTypeRowData subTypeData = getRowData(iRow) as SubTypeRowData;
			if(subTypeData == null)
				return false;

			// The section that receives the row is the one containing the row just above the drop
			// position.
			int iNewTypeRow = GetPreviousSectionRow(iRowToInsert-1);

			TypeRowData typeData = getRowData(iNewTypeRow) as TypeRowData;
			if(typeData == null)
				return false;

			if(subTypeData.ItemType == typeData.ItemType)
				return true;

			ItemClass newItemClass = getItemClass(typeData.ItemType);

			List<string> strCurSubTypes = newItemClass.SubTypes;
			if(strCurSubTypes.Contains(subTypeData.sSubTypeID))
				return false;

			return true;
		}

		protected override void OnBeforeRowsMoved(List<DataGridViewRow> rows)
		{
		}

		/// <summary>
		/// A subtype dragged into another type's section is transferred under the same ID: the new
		/// class gains it with copies of all its values, the old class loses it, and the tag takes
		/// the new ItemType. A move within one section changes only the grid order, and the
		/// DefaultSubType of neither class is changed here.
		/// </summary>
		protected override void OnAfterRowsMoved(List<DataGridViewRow> rows)
		{
			// Эта функция обрабатывает изменение столбца подтипа с предваритеьным переносом
			
			if(rows.Count != 1)
				return;

			DataGridViewRow row = rows[0];
			int iRow = row.Index;

			if(IsSectionRow(iRow))
				return;

			SubTypeRowData subTypeData = getRowData(iRow) as SubTypeRowData;
			if(subTypeData == null)
				return;

			int iRowType = GetPreviousSectionRow(iRow);
			TypeRowData typeData = getRowData(iRowType) as TypeRowData;
			if(typeData == null)
				return;

			if(typeData.ItemType == subTypeData.ItemType)
				return;

			ItemClass newItemClass = getItemClass(typeData.ItemType);
			// The subtype is added to the new class before anything is removed from the old one,
			// so its values can still be read from oldItemClass.
			newItemClass.AddSubType(subTypeData.sSubTypeID);

			ItemClass oldItemClass = getItemClass(subTypeData.ItemType);

			int iIcon = oldItemClass.GetSubTypeIcon(subTypeData.sSubTypeID);
			newItemClass.SetSubTypeIcon(subTypeData.sSubTypeID, iIcon);

			string sName = oldItemClass.GetSubTypeName(subTypeData.sSubTypeID);
			newItemClass.SetSubTypeName(subTypeData.sSubTypeID, sName);

			string sPluralName = oldItemClass.GetSubTypePluralName(subTypeData.sSubTypeID);
			newItemClass.SetSubTypePluralName(subTypeData.sSubTypeID, sPluralName);

			string sPrefix = oldItemClass.GetSubTypePrefix(subTypeData.sSubTypeID);
			newItemClass.SetSubTypePrefix(subTypeData.sSubTypeID, sPrefix);

			string sDefaultName = oldItemClass.GetSubTypeDefaultName(subTypeData.sSubTypeID);
			newItemClass.SetSubTypeDefaultName(subTypeData.sSubTypeID, sDefaultName);

			string sDefaultDesignation = oldItemClass.GetSubTypeDefaultDesignation(subTypeData.sSubTypeID);
			newItemClass.SetSubTypeDefaultDesignation(subTypeData.sSubTypeID, sDefaultDesignation);

			string sDefaultNote = oldItemClass.GetSubTypeDefaultNote(subTypeData.sSubTypeID);
			newItemClass.SetSubTypeDefaultNote(subTypeData.sSubTypeID, sDefaultNote);

			string sComment = oldItemClass.GetSubTypeComment(subTypeData.sSubTypeID);
			newItemClass.SetSubTypeComment(subTypeData.sSubTypeID, sComment);

			oldItemClass.RemoveSubType(subTypeData.sSubTypeID);
			// The tag is switched last so that later edits on this row go to the new class.
			subTypeData.ItemType = typeData.ItemType;
		}
	};
}
