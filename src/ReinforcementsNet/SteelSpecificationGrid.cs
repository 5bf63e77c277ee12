/*
 * Shows a steel specification as a grid in which a bold header row for each section is followed by
 * one entry row per steel type. Each entry row's four cells carry cell data objects that all point
 * to one shared SteelTypeInfo, so an edit in any cell is written back to that entry. fill builds
 * the rows from the structure, and CreateSubType and DeleteSelectedRow add or erase single
 * entries. The CellValueChanged handlers check each edit against the allowed lists and revert any
 * value that is not allowed. A row move erases the old entry and puts a copy in the section the
 * row lands in; the structure itself comes from the XML settings or the current project.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Multicad;
using Multicad.Reinforcements;
using System.Drawing;
using ReinforcementsNet.Properties;


namespace ReinforcementsNet
{
	/// <summary>
	/// The "Code" designer category makes Visual Studio open this class in code view instead of the
	/// forms designer.
	/// </summary>
	[DesignerCategory( "Code" )]
	public class SteelSpecificationGrid : SpecificationGrid
	{
		#region Constructors

		/// <summary>
		/// The column order given to AddRange sets each column's Index, and every setValue and
		/// getCellData call below uses that Index.
		/// </summary>
		public SteelSpecificationGrid()
		{
			TypeColumn.Name = "TypeColumn";
			TypeColumn.HeaderText = Resources.SteelSectionOrType;
			TypeColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			TypeColumn.EnableEditing = false;

			SubTypeColumn.Name = "SubTypeColumn";
			SubTypeColumn.HeaderText = Resources.ElementSubtype;
			SubTypeColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            ParentTypeColumn.Name = "ParentTypeColumn";
            ParentTypeColumn.HeaderText = Resources.ItemType;
			ParentTypeColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            ParentSubTypeColumn.Name = "ParentSubTypeColumn";
            ParentSubTypeColumn.HeaderText = Resources.ItemSubType;
            ParentSubTypeColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

			this.Columns.AddRange( TypeColumn, SubTypeColumn, ParentTypeColumn, ParentSubTypeColumn );
		}


		#endregion

		#region SpecificationGrid realization

		/// <summary>
		/// Rows are rebuilt from the structure: each existing section gets a read-only header row,
		/// then one row for each entry that has a type and is not erased.
		/// </summary>
		protected override void fill()
		{
			// This array sets the display order of the sections, with strain armature first; a
			// section the structure lacks is skipped and gets no header.
			SteelSpecificationSection.SteelSectionType[] sections = new SteelSpecificationSection.SteelSectionType[] { SteelSpecificationSection.SteelSectionType.SST_StrainArmature, SteelSpecificationSection.SteelSectionType.SST_Armature, SteelSpecificationSection.SteelSectionType.SST_EmbeddedArmature, SteelSpecificationSection.SteelSectionType.SST_EmbeddedRolling };
			foreach ( SteelSpecificationSection.SteelSectionType sectiontype in sections )
			{
				SteelSpecificationSection section = getSteelSection( sectiontype );
				if ( section == null )
					continue;

				int iRow = Rows.Add();
				string typeLabel = SectionType2Str( sectiontype );
				setValue( iRow, TypeColumn.Index, typeLabel );
				setFontStyle( iRow, TypeColumn.Index, FontStyle.Bold | FontStyle.Underline );
				setLeftIndent( iRow, TypeColumn.Index, 10 );
				// The two-argument setReadOnly locks the whole header row, so no cell of a header
				// can be edited.
				setReadOnly( iRow, true );

				SectionCellData sectionData = new SectionCellData();
				sectionData.SectionType = sectiontype;
				// SectionCellData on the type cell is what marks the row as a header for
				// IsSectionRow and for GetPreviousSectionRow lookups.
				setCellData( iRow, TypeColumn.Index, sectionData );

				for ( int si = 0; si < section.SteelTypesCount; ++si )
				{
					SteelTypeInfo type = section.GetSteelType( si );
					if ( type == null || !type.HasType )
						continue;

					// The list depends only on the section type: the three armature sections give
					// ArmatureTypesList and embedded rolling gives RollingTypesList.
					KeyedSet<object, string> available = getAvailableSteelTypes( sectiontype );
					if ( available == null || available.Count <= 0 || type.Erased )
						continue;

					iRow = Rows.Add();
					setLeftIndent( iRow, TypeColumn.Index, 30 );
					setDataSource( iRow, TypeColumn.Index, available );
					// Each of the four cells gets its own data object, but all of them refer to
					// the same SteelTypeInfo; OnAfterRowsMoved relies on this and re-points all
					// four.
					TypeCellData typeData = new TypeCellData();
					typeData.SteelTypeInfo = type;
					typeData.CellValueChanged += new CellData.CellValueChangedEventHandler( TypeCell_CellValueChanged );
					setCellData( iRow, TypeColumn.Index, typeData );

					SubTypeCellData subTypeData = new SubTypeCellData();
					subTypeData.SteelTypeInfo = type;
					subTypeData.CellValueChanged += new CellData.CellValueChangedEventHandler( SubTypeCell_CellValueChanged );
					setCellData( iRow, SubTypeColumn.Index, subTypeData );

					// Parent type choices come from item_data, not from the section's list, so any
					// item type in that set can be a parent.
					setDataSource( iRow, ParentTypeColumn.Index, item_data );
					ParentTypeCellData parentTypeData = new ParentTypeCellData();
					parentTypeData.SteelTypeInfo = type;
					parentTypeData.CellValueChanged += new CellData.CellValueChangedEventHandler( ParentTypeCell_CellValueChanged );
					setCellData( iRow, ParentTypeColumn.Index, parentTypeData );

					ParentSubTypeCellData parentSubTypeData = new ParentSubTypeCellData();
					parentSubTypeData.SteelTypeInfo = type;
					parentSubTypeData.CellValueChanged += new CellData.CellValueChangedEventHandler( ParentSubTypeCell_CellValueChanged );
					setCellData( iRow, ParentSubTypeColumn.Index, parentSubTypeData );

					setValue( iRow, TypeColumn.Index, type.Type );
					if ( type.HasSubType )
						setValue( iRow, SubTypeColumn.Index, type.SubType );

					if ( type.HasParentType )
					{
						setValue( iRow, ParentTypeColumn.Index, type.ParentType );
						if ( type.HasParentSubType )
							setValue( iRow, ParentSubTypeColumn.Index, type.ParentSubType );
					}
					else
						setReadOnly( iRow, ParentSubTypeColumn.Index, true );
				}
			}
		}

		/// <summary>
		/// Sections are fixed, so there is nothing to create here; UpdateButtonsState keeps this
		/// button disabled.
		/// </summary>
		public override void CreateType()
		{
			;
		}

		/// <summary>
		/// Works only with exactly one row selected. On a header row, a new entry is added at the
		/// end of that section with the first allowed type. On an entry row, a new row is inserted
		/// directly below it and its cell values are copied from the selected entry.
		/// </summary>
		public override void CreateSubType()
		{
			if ( SelectedRows.Count != 1 )
				return;

			DataGridViewRow selectedRow = SelectedRows[0];
			if ( selectedRow == null )
				return;

			CellData typeCellData = getCellData( selectedRow.Index, TypeColumn.Index );

			int iNewRow = -1;
			SteelSpecificationSection.SteelSectionType eSectionType;
			if ( typeCellData is SectionCellData )
			{
				// The search starts on the row after the header so that the header itself is not
				// taken as the end of the section.
				iNewRow = GetNextSectionRow( selectedRow.Index + 1 );
				SectionCellData sectionCellData = typeCellData as SectionCellData;
				if ( sectionCellData == null )
					return;

				eSectionType = sectionCellData.SectionType;
			}
			else
			{
				iNewRow = selectedRow.Index + 1;

				// For an entry row, the section comes from the nearest header above it.
				int sectionRow = GetPreviousSectionRow( selectedRow.Index );
				SectionCellData sectionCellData = getCellData( sectionRow, TypeColumn.Index ) as SectionCellData;
				if ( sectionCellData == null )
					return;

				eSectionType = sectionCellData.SectionType;
			}

			SteelSpecificationSection section = getSteelSection( eSectionType );
			if ( section == null )
				return;

			// AddSteelType returns the index of the new entry in the section, and that index is
			// then used to fetch the entry.
			int iNewSteelType = section.AddSteelType();
			SteelTypeInfo newSteelType = section.GetSteelType( iNewSteelType );
			if ( newSteelType == null )
				return;

			KeyedSet<object, string> available = getAvailableSteelTypes( eSectionType );
			if ( available == null )
				return;
			if ( available.Count <= 0 )
				return;

			// One empty row is inserted at iNewRow, which shifts the rows below it down by one.
			Rows.Insert( iNewRow, 1 );

			setLeftIndent( iNewRow, TypeColumn.Index, 30 );
			setDataSource( iNewRow, TypeColumn.Index, available );

			TypeCellData newTypeData = new TypeCellData();
			newTypeData.SteelTypeInfo = newSteelType;
			newTypeData.CellValueChanged += new CellData.CellValueChangedEventHandler( TypeCell_CellValueChanged );
			setCellData( iNewRow, TypeColumn.Index, newTypeData );

			SubTypeCellData newSubTypeData = new SubTypeCellData();
			newSubTypeData.SteelTypeInfo = newSteelType;
			newSubTypeData.CellValueChanged += new CellData.CellValueChangedEventHandler( SubTypeCell_CellValueChanged );
			setCellData( iNewRow, SubTypeColumn.Index, newSubTypeData );

			setDataSource( iNewRow, ParentTypeColumn.Index, item_data );
			ParentTypeCellData parentTypeData = new ParentTypeCellData();
			parentTypeData.SteelTypeInfo = newSteelType;
			parentTypeData.CellValueChanged += new CellData.CellValueChangedEventHandler( ParentTypeCell_CellValueChanged );
			setCellData( iNewRow, ParentTypeColumn.Index, parentTypeData );

			ParentSubTypeCellData parentSubTypeData = new ParentSubTypeCellData();
			parentSubTypeData.SteelTypeInfo = newSteelType;
			parentSubTypeData.CellValueChanged += new CellData.CellValueChangedEventHandler( ParentSubTypeCell_CellValueChanged );
			setCellData( iNewRow, ParentSubTypeColumn.Index, parentSubTypeData );

			// A new entry made from a header starts with the first allowed key; for example, an
			// armature section gives Item.ItemType.PartRod and embedded rolling gives PartMR. Both
			// subtype cells stay locked until a type or parent type is chosen.
			if ( typeCellData is SectionCellData )
			{
				setValue( iNewRow, TypeColumn.Index, available.Keys[0] );

				setReadOnly( iNewRow, SubTypeColumn.Index, true );
				setReadOnly( iNewRow, ParentSubTypeColumn.Index, true );
			}
			else if ( typeCellData is TypeCellData )
			{
				TypeCellData prevData = typeCellData as TypeCellData;
				if ( prevData == null )
					return;
				SteelTypeInfo prevType = prevData.SteelTypeInfo;
				if ( prevType == null )
					return;

				// The new row copies what the selected entry holds: its type and subtype, and its
				// parent type and parent subtype. A part that is not set leaves the matching
				// subtype cell locked.
				if ( prevType.HasType )
				{
					setValue( iNewRow, TypeColumn.Index, prevType.Type );
					if ( prevType.HasSubType )
						setValue( iNewRow, SubTypeColumn.Index, prevType.SubType );
				}
				else
					setReadOnly( iNewRow, SubTypeColumn.Index, true );

				if ( prevType.HasParentType )
				{
					setValue( iNewRow, ParentTypeColumn.Index, prevType.ParentType );
					if ( prevType.HasParentSubType )
						setValue( iNewRow, ParentSubTypeColumn.Index, prevType.ParentSubType );
				}
				else
					setReadOnly( iNewRow, ParentSubTypeColumn.Index, true );

			}
		}

		/// <summary>
		/// Header rows cannot be deleted. For an entry row, the SteelTypeInfo stays in its section
		/// and is only flagged Erased, which fill skips; then the row is removed.
		/// </summary>
		public override void DeleteSelectedRow()
		{
			if ( SelectedRows.Count != 1 )
				return;

			DataGridViewRow selectedRow = SelectedRows[0];
			if ( selectedRow == null )
				return;

			CellData cell = getCellData( selectedRow.Index, TypeColumn.Index );
			if ( cell is SectionCellData )
				return;

			TypeCellData typeCell = cell as TypeCellData;
			if ( typeCell == null )
				return;
			SteelTypeInfo type = typeCell.SteelTypeInfo;
			if ( type == null )
				return;

			type.Erased = true;
			Rows.Remove( selectedRow );
		}

		/// <summary>
		/// This grid has no default entry, so the method does nothing.
		/// </summary>
		public override void SetSelectedDefault()
		{
			;
		}

		/// <summary>
		/// Create-type and set-default are always off. Delete and create-subtype need exactly one
		/// selected row, and on a header row only create-subtype is enabled. If that one selected
		/// row is null, the method returns and leaves those two buttons as they were.
		/// </summary>
		public override void UpdateButtonsState()
		{
			CreateTypeBtn.Enabled = false;
			SetDefaultBtn.Enabled = false;
			CreateTypeBtn.ToolTipText = "";
			SetDefaultBtn.ToolTipText = "";

			if ( SelectedRows.Count != 1 )
			{
				DeleteBtn.Enabled = false;
				CreateSubTypeBtn.Enabled = false;
				DeleteBtn.ToolTipText = "";
				CreateSubTypeBtn.ToolTipText = "";
				return;
			}

			DataGridViewRow selectedRow = SelectedRows[0];
			if ( selectedRow == null )
				return;

			// On a header the button adds a new entry to the section; on an entry row it copies
			// that entry, which is why the tooltip differs.
			CreateSubTypeBtn.Enabled = true;
			if ( IsSectionRow( selectedRow.Index ) )
			{
				DeleteBtn.Enabled = false;
				CreateSubTypeBtn.ToolTipText = Resources.CreateNewType;
				DeleteBtn.ToolTipText = "";
			}
			else
			{
				DeleteBtn.Enabled = true;
				CreateSubTypeBtn.ToolTipText = Resources.CopySelectedType;
				DeleteBtn.ToolTipText = Resources.DeleteSelectedType;
			}
		}

		/// <summary>
		/// Loading and saving go to the structure that getSteelSpecificationStructure picks; with
		/// no structure, for example when there is no project, they do nothing.
		/// </summary>
		protected override void load()
		{
			SteelSpecificationStructure steelSpecification = getSteelSpecificationStructure();
			if ( steelSpecification == null )
				return;

			steelSpecification.Load();
		}

		protected override void save()
		{
			SteelSpecificationStructure steelSpecification = getSteelSpecificationStructure();
			if ( steelSpecification == null )
				return;

			steelSpecification.Save();
		}

		/// <summary>
		/// Header rows cannot be dragged, which keeps every section starting with its header.
		/// </summary>
		protected override bool EnableMoving( int iRowToMove )
		{
			return !IsSectionRow( iRowToMove );
		}

		/// <summary>
		/// A row is a header exactly when its type cell holds SectionCellData, so entry rows and
		/// empty rows both give false.
		/// </summary>
		protected override bool IsSectionRow( int iRow )
		{
			return getCellData( iRow, TypeColumn.Index ) is SectionCellData;
		}

		/// <summary>
		/// This grid shows no legend.
		/// </summary>
		protected override string GetLegendText()
		{
			return "";
		}

		#endregion

		/// <summary>
		/// Maps each section type to its localized header text; all four types used in fill have an
		/// entry, so SectionType2Str does not miss for them.
		/// </summary>
		protected static readonly KeyedSet<SteelSpecificationSection.SteelSectionType, string> steelSectionData = new KeyedSet<SteelSpecificationSection.SteelSectionType, string>
		{
			{ SteelSpecificationSection.SteelSectionType.SST_Armature, Resources.Armature },
			{ SteelSpecificationSection.SteelSectionType.SST_EmbeddedArmature, Resources.EmbeddedArmature },
			{ SteelSpecificationSection.SteelSectionType.SST_EmbeddedRolling, Resources.EmbeddedRolling },
			{ SteelSpecificationSection.SteelSectionType.SST_StrainArmature, Resources.StrainArmature }
		};
		protected string SectionType2Str( SteelSpecificationSection.SteelSectionType st )
		{
			return steelSectionData[st];
		}

		/// <summary>
		/// Locks or unlocks the whole row, while the three-argument setReadOnly used elsewhere
		/// affects a single cell.
		/// </summary>
		private void setReadOnly( int iRow, bool ro )
		{
			Rows[iRow].ReadOnly = ro;
		}

		#region Data

		/// <summary>
		/// Each column object is created once per grid and added to Columns in the constructor.
		/// </summary>
		private DataGridViewSimpleComboBoxColumn TypeColumn = new DataGridViewSimpleComboBoxColumn();
		private DataGridViewSimpleComboBoxColumn SubTypeColumn = new DataGridViewSimpleComboBoxColumn();
		private DataGridViewSimpleComboBoxColumn ParentTypeColumn = new DataGridViewSimpleComboBoxColumn();
		private DataGridViewSimpleComboBoxColumn ParentSubTypeColumn = new DataGridViewSimpleComboBoxColumn();

		/// <summary>
		/// Armature sections allow only PartRod. The keys are Item.ItemType values, so a choice
		/// from this list passes the type check in TypeCell_CellValueChanged.
		/// </summary>
		private KeyedSet<object, string> ArmatureTypesList = new KeyedSet<object, string>
		{
			{ Item.ItemType.PartRod, "PartRod" }
		};
		/// <summary>
		/// Embedded rolling allows only PartMR.
		/// </summary>
		private KeyedSet<object, string> RollingTypesList = new KeyedSet<object, string>
		{
			{ Item.ItemType.PartMR, "PartMR" }
		};

		#endregion

		#region Support methods

		/// <summary>
		/// Получить секцию соответствующую xml структуре
		/// </summary>
		private SteelSpecificationSection getSteelSection( SteelSpecificationSection.SteelSectionType sst )
		{
			// Returns null if there is no structure or the structure has no such section; callers
			// skip that section.
			SteelSpecificationStructure specification = getSteelSpecificationStructure();
			if ( specification == null )
				return null;

			return specification.GetSection( sst );
		}

		/// <summary>
		/// Any section type other than these four gives null, and callers then add no entry row.
		/// </summary>
		private KeyedSet<object, string> getAvailableSteelTypes( SteelSpecificationSection.SteelSectionType sst )
		{
			switch ( sst )
			{
				case SteelSpecificationSection.SteelSectionType.SST_Armature:
				case SteelSpecificationSection.SteelSectionType.SST_EmbeddedArmature:
				case SteelSpecificationSection.SteelSectionType.SST_StrainArmature:
					{
						return ArmatureTypesList;
					}
				case SteelSpecificationSection.SteelSectionType.SST_EmbeddedRolling:
					{
						return RollingTypesList;
					}
			};

			return null;
		}

		/// <summary>
		/// When SourceIsXml is set, the structure comes from the XML settings; otherwise it comes
		/// from the current project, and it is null when Manager.GetProject(false) returns no
		/// project.
		/// </summary>
		private SteelSpecificationStructure getSteelSpecificationStructure()
		{
			if ( SourceIsXml )
			{
				return Manager.XmlSettings.SteelSpecificationStructure;
			}

			Project project = Manager.GetProject( false );
			if ( project == null )
				return null;

			return project.Settings.SteelSpecificationStructure;
		}

		#endregion

		#region Events

		/// <summary>
		/// A null or empty value is ignored. A value that is not an Item.ItemType, or is not
		/// allowed in the row's section, is reverted to the stored type, or to null if there is
		/// none. An accepted value is written to the entry, and then the subtype list is reloaded.
		/// </summary>
		private void TypeCell_CellValueChanged( DataGridViewCell cell )
		{
			TypeCellData tag = cell.Tag as TypeCellData;
			if ( tag == null )
				return;

			SteelTypeInfo type = tag.SteelTypeInfo;
			if ( type == null )
				return;


			object value = cell.Value;
			if ( value == null )
				return;

			string sValue = Util.ObjectToString( value );
			if ( sValue.Length <= 0 )
				return;

			if ( !( value is Item.ItemType ) )
			{
				if ( type.HasType )
					cell.Value = type.Type;
				else
					cell.Value = null;
				return;
			}

			// The nearest header above the row decides which type list applies; for example,
			// PartMR in an armature section is reverted.
			int iSectionRow = GetPreviousSectionRow( cell.RowIndex );
			SectionCellData pSectionCellData = getCellData( iSectionRow, TypeColumn.Index ) as SectionCellData;
			if ( pSectionCellData == null )
				return;

			Item.ItemType itemType = ( Item.ItemType ) value;
			KeyedSet<object, string> availableList = getAvailableSteelTypes( pSectionCellData.SectionType );
			if ( availableList.Keys.Contains( itemType ) )
			{
				type.Type = itemType;
				type.HasType = true;

				// Настройки типов могут онлайн меняться, поэтому заново перезаполним список типов
				List<string> tList = getSubTypesList( itemType );
				if ( tList.Count == 0 )
				{
					// A type with no subtypes clears the subtype cell's list and value and locks
					// it.
					setDataSource( cell.RowIndex, SubTypeColumn.Index, null );
					setValue( cell.RowIndex, SubTypeColumn.Index, null );
					setReadOnly( cell.RowIndex, SubTypeColumn.Index, true );
				}
				else
				{
					setDataSource( cell.RowIndex, SubTypeColumn.Index, tList );
					// The new list is set before this call, so the current subtype is checked
					// against the type that was just chosen.
					validateSubTypeCellValue( cell.RowIndex, SubTypeColumn.Index );
					setReadOnly( cell.RowIndex, SubTypeColumn.Index, false );
				}
			}
			else
			{
				if ( type.HasType )
					cell.Value = type.Type;
				else
					cell.Value = null;
			}
		}

		/// <summary>
		/// A null or empty value clears HasSubType but leaves the SubType string in the entry
		/// unchanged.
		/// </summary>
		private void SubTypeCell_CellValueChanged( DataGridViewCell cell )
		{
			SubTypeCellData tag = cell.Tag as SubTypeCellData;
			if ( tag == null )
				return;

			object value = cell.Value;
			if ( value == null )
			{
				tag.SteelTypeInfo.HasSubType = false;
				return;
			}

			string sValue = Util.ObjectToString( value );
			if ( sValue.Length <= 0 )
			{
				tag.SteelTypeInfo.HasSubType = false;
				return;
			}

			List<string> elementTypes = getDataSource( cell.RowIndex, cell.ColumnIndex ) as List<string>;
			// A subtype is accepted only if it is in the list the type cell last loaded; a type
			// without subtypes has no list. Anything else reverts to the stored subtype.
			if ( elementTypes != null && elementTypes.Contains( sValue ) )
			{
				tag.SteelTypeInfo.SubType = sValue;
				tag.SteelTypeInfo.HasSubType = true;
			}
			else
			{
				if ( tag.SteelTypeInfo.HasSubType )
					cell.Value = tag.SteelTypeInfo.SubType;
				else
					cell.Value = null;
			}
		}

		/// <summary>
		/// Handles the parent type in the same way as TypeCell_CellValueChanged, except that the
		/// allowed set is item_data. Clearing the value also clears HasParentType, empties the
		/// parent subtype cell and locks it.
		/// </summary>
		private void ParentTypeCell_CellValueChanged( DataGridViewCell cell )
		{
			ParentTypeCellData tag = cell.Tag as ParentTypeCellData;
			if ( tag == null )
				return;

			SteelTypeInfo type = tag.SteelTypeInfo;
			if ( type == null )
				return;

			object value = cell.Value;
			if ( value == null )
			{
				type.HasParentType = false;

				setDataSource( cell.RowIndex, ParentSubTypeColumn.Index, null );
				setValue( cell.RowIndex, ParentSubTypeColumn.Index, null );
				setReadOnly( cell.RowIndex, ParentSubTypeColumn.Index, true );
				return;
			}

			string sValue = Util.ObjectToString( value );
			if ( sValue.Length <= 0 )
			{
				// An empty string is turned into null in the cell, and the entry is not changed
				// here.
				setValue( cell.RowIndex, cell.ColumnIndex, null );
				return;
			}

			if ( !( value is Item.ItemType ) )
			{
				if ( type.HasParentType )
					cell.Value = type.ParentType;
				else
					cell.Value = null;
				return;
			}

			Item.ItemType itemType = ( Item.ItemType ) value;
			// Any item type that is a key in item_data is accepted, whatever the row's section.
			if ( item_data.Keys.Contains( itemType ) )
			{
				type.ParentType = itemType;
				type.HasParentType = true;

				// Настройки типов могут онлайн меняться, поэтому заново перезаполним список типов
				List<string> tList = getSubTypesList( itemType );
				if ( tList.Count == 0 )
				{
					setDataSource( cell.RowIndex, ParentSubTypeColumn.Index, null );
					setValue( cell.RowIndex, ParentSubTypeColumn.Index, null );
					setReadOnly( cell.RowIndex, ParentSubTypeColumn.Index, true );
				}
				else
				{
					setDataSource( cell.RowIndex, ParentSubTypeColumn.Index, tList );
					validateSubTypeCellValue( cell.RowIndex, ParentSubTypeColumn.Index );
					setReadOnly( cell.RowIndex, ParentSubTypeColumn.Index, false );
				}
			}
			else
			{
				if ( type.HasParentType )
					cell.Value = type.ParentType;
				else
					cell.Value = null;
			}
		}

		/// <summary>
		/// A null or empty value clears HasParentSubType but keeps the ParentSubType string.
		/// </summary>
		private void ParentSubTypeCell_CellValueChanged( DataGridViewCell cell )
		{
			ParentSubTypeCellData tag = cell.Tag as ParentSubTypeCellData;
			if ( tag == null )
				return;

			object value = cell.Value;
			if ( value == null )
			{
				tag.SteelTypeInfo.HasParentSubType = false;
				return;
			}

			string sValue = Util.ObjectToString( value );
			if ( sValue.Length <= 0 )
			{
				tag.SteelTypeInfo.HasParentSubType = false;
				return;
			}

			List<string> elementTypes = getDataSource( cell.RowIndex, cell.ColumnIndex ) as List<string>;
			// This works the same way as the subtype check, using the list loaded by the parent
			// type cell; a parent type without subtypes has no list.
			if ( elementTypes != null && elementTypes.Contains( sValue ) )
			{
				tag.SteelTypeInfo.ParentSubType = sValue;
				tag.SteelTypeInfo.HasParentSubType = true;
			}
			else
			{
				if ( tag.SteelTypeInfo.HasParentSubType )
					cell.Value = tag.SteelTypeInfo.ParentSubType;
				else
					cell.Value = null;
			}
		}

		protected override bool CanMoveRows( List<DataGridViewRow> rows, int iRowToInsert )
		{
			// An entry row needs a header row above it, so only a header may go before the first row.
			return iRowToInsert > 0 || IsSectionRow( rows[0].Index );
		}

		/// <summary>
		/// Only single-row moves of entry rows are handled. The entry under the row is flagged
		/// Erased before the move, so it no longer counts in its old section.
		/// </summary>
		protected override void OnBeforeRowsMoved( List<DataGridViewRow> rows )
		{
			if ( rows.Count != 1 )
				return;

			int iRow = rows[0].Index;

			if ( IsSectionRow( iRow ) )
				return;

			TypeCellData tag = getCellData( iRow, TypeColumn.Index ) as TypeCellData;
			if ( tag == null )
				return;

			SteelTypeInfo type = tag.SteelTypeInfo;

			type.Erased = true;
		}

		/// <summary>
		/// After a single entry row has moved, a new entry is added to the section of the header
		/// now above it, and the old entry's values are copied into it. This makes a move between
		/// sections change which section holds the entry.
		/// </summary>
		protected override void OnAfterRowsMoved( List<DataGridViewRow> rows )
		{
			if ( rows.Count != 1 )
				return;

			int iRow = rows[0].Index;

			if ( IsSectionRow( iRow ) )
				return;

			TypeCellData tag = getCellData( iRow, TypeColumn.Index ) as TypeCellData;
			if ( tag == null )
				return;

			SteelTypeInfo steeltype = tag.SteelTypeInfo;

			if ( steeltype == null )
				return;

			// The section is found from the row's new position, not from where it was before the
			// move.
			int sectionRow = GetPreviousSectionRow( iRow );
			SectionCellData sectionCellData = getCellData( sectionRow, TypeColumn.Index ) as SectionCellData;
			SteelSpecificationSection.SteelSectionType sectiontype = sectionCellData.SectionType;
			SteelSpecificationSection section = getSteelSection( sectiontype );
			if ( section == null )
				return;

			int iNewSteelType = section.AddSteelType();
			SteelTypeInfo newSteelType = section.GetSteelType( iNewSteelType );
			if ( newSteelType == null )
				return;

			// Each value is copied together with its Has flag, so the copy shows exactly what the
			// row showed, even for parts that are not set.
			newSteelType.Type = steeltype.Type;
			newSteelType.HasType = steeltype.HasType;

			newSteelType.HasSubType = steeltype.HasSubType;
			newSteelType.SubType = steeltype.SubType;

			newSteelType.ParentType = steeltype.ParentType;
			newSteelType.HasParentType = steeltype.HasParentType;

			newSteelType.ParentSubType = steeltype.ParentSubType;
			newSteelType.HasParentSubType = steeltype.HasParentSubType;

			// All four cell data objects are pointed at the copy, so later edits go to the new
			// entry and not to the erased one.
			tag.SteelTypeInfo = newSteelType;

			SubTypeCellData subtypeData = getCellData( iRow, SubTypeColumn.Index ) as SubTypeCellData;
			if ( subtypeData != null )
				subtypeData.SteelTypeInfo = newSteelType;

			ParentTypeCellData parentTypeData = getCellData( iRow, ParentTypeColumn.Index ) as ParentTypeCellData;
			if ( parentTypeData != null )
				parentTypeData.SteelTypeInfo = newSteelType;

			ParentSubTypeCellData parentSubTypeData = getCellData( iRow, ParentSubTypeColumn.Index ) as ParentSubTypeCellData;
			if ( parentSubTypeData != null )
				parentSubTypeData.SteelTypeInfo = newSteelType;
		}

		#endregion
		
		#region Nested types

		/// <summary>
		/// Marks a header row's type cell and records which section follows it.
		/// </summary>
		private class SectionCellData : CellData
		{
			public SteelSpecificationSection.SteelSectionType SectionType;
		}

		/// <summary>
		/// Type, subtype, parent type and parent subtype cell data each hold the row's shared
		/// entry; their different types let each handler tell its own cell apart by casting Tag.
		/// </summary>
		private class TypeCellData : CellData
		{
			public SteelTypeInfo SteelTypeInfo;
		}
		private class SubTypeCellData : CellData
		{
			public SteelTypeInfo SteelTypeInfo;
		}
		private class ParentTypeCellData : CellData
		{
			public SteelTypeInfo SteelTypeInfo;
		}
		private class ParentSubTypeCellData : CellData
		{
			public SteelTypeInfo SteelTypeInfo;
		}

		#endregion
	}
}
