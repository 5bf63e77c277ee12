/*
 * Edits the element specification structure as a two-column grid of section rows, each followed by
 * its element-type rows. fill reads the sections and their types, sorts each by Order, and adds a
 * bold section row followed by indented type rows. It attaches CellData objects that tie each cell
 * to its section or ElementTypeInfo and carry the edit handlers. The create, delete and move
 * operations change rows and structure together, marking removed entries Erased instead of
 * deleting them. UpdateOrders renumbers Order from the row layout, and save runs it before
 * storing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Multicad;
using Multicad.Reinforcements;
using static Multicad.Reinforcements.Item;
using Multicad.Reinforcements.UI.SpecificationSettings;
using ReinforcementsNet.Properties;

namespace ReinforcementsNet
{
  [DesignerCategory("Code")]
  public class ElementSpecificationGrid : SpecificationGrid
  {
    /// <summary>
    /// Each cell data class ties a cell to the structure object it edits; the handlers read it back
    /// through cell.Tag.
    /// </summary>
    private class SectionCellData : CellData 
    {
      public ElementsSpecificationSection Section;
    }

    private class TypeCellData : CellData 
    {
      public ElementTypeInfo ElementTypeInfo;
    }

    private class SubTypeCellData : CellData
    {
      public ElementTypeInfo ElementTypeInfo;
    }

    /// <summary>
    /// TypeColumn shows a section header on section rows and an item type on type rows;
    /// SubTypeColumn is read-only on section rows.
    /// </summary>
    private DataGridViewSimpleComboBoxColumn TypeColumn    = new DataGridViewSimpleComboBoxColumn();
    private DataGridViewSimpleComboBoxColumn SubTypeColumn = new DataGridViewSimpleComboBoxColumn();

    public ElementSpecificationGrid()
    {
      TypeColumn.Name             = "TypeColumn";
      TypeColumn.HeaderText       = Resources.ElementsSectionOrType;
      TypeColumn.AutoSizeMode     = DataGridViewAutoSizeColumnMode.Fill;

      SubTypeColumn.Name          = "SubTypeColumn";
      SubTypeColumn.HeaderText    = Resources.Subtype;
      SubTypeColumn.AutoSizeMode  = DataGridViewAutoSizeColumnMode.Fill;

      Columns.AddRange(new DataGridViewColumn[] { TypeColumn, SubTypeColumn });
    }

    protected override void fill()
    {
      // Without a structure (no project and not in XML mode) the grid stays empty.
      ElementsSpecificationStructure elementsSpecificationStructure = getElementsSpecificationStructure();

      if (elementsSpecificationStructure == null)
        return;

      List<ElementsSpecificationSection> sections = new List<ElementsSpecificationSection>(elementsSpecificationStructure.SectionsCount);

      for (int sectionIndex = 0; sectionIndex < elementsSpecificationStructure.SectionsCount; sectionIndex++)
      {
        ElementsSpecificationSection section = elementsSpecificationStructure.GetSection(sectionIndex);

        if (section != null)
          sections.Add(section);
      }

      // Sections appear in ascending Order. List.Sort is unstable, so sections with equal Order
      // may come in either sequence.
      sections.Sort(ComparisonSectionsOrder);

      foreach (ElementsSpecificationSection section in sections)
      {
        // Erased sections and sections with a null header are not shown. An empty header is shown
        // as the Resources.Empty placeholder.
        if (section.Erased)
          continue;

        string header = section.Header;

        if (header == null)
          continue;

        int iRow = Rows.Add();

        if (header.Length <= 0)
          header = Resources.Empty;

        setValue(iRow, TypeColumn.Index, header);
        // Bold underlined text with indent 10 marks a section row; type rows use indent 30 and
        // offer item_data in their type cell.
        setFontStyle(iRow, TypeColumn.Index, FontStyle.Bold | FontStyle.Underline);
        setLeftIndent(iRow, TypeColumn.Index, 10);

        SectionCellData sectionCellData         = new SectionCellData();
        sectionCellData.Section                 = section;

        sectionCellData.CellValueChanged       += SectionCell_CellValueChanged;

        setCellData(iRow, TypeColumn.Index, sectionCellData);

        setReadOnly(iRow, SubTypeColumn.Index, true);

        List<ElementTypeInfo> elementTypeInfoList = new List<ElementTypeInfo>(section.ElementTypesCount);

        for (int typeIndex = 0; typeIndex < section.ElementTypesCount; typeIndex++)
        {
          ElementTypeInfo type = section.GetElementType(typeIndex);
          if (type == null)
            continue;

          elementTypeInfoList.Add(type);
        }

        elementTypeInfoList.Sort(ComparisonElementTypeInfoOrder);

        foreach (ElementTypeInfo type in elementTypeInfoList)
        {
          // Erased types get no row. A type without HasType or HasSubType leaves that cell empty.
          if (type.Erased)
            continue;

          iRow = Rows.Add();

          setLeftIndent(iRow, TypeColumn.Index, 30);
          setDataSource(iRow, TypeColumn.Index, item_data);

          TypeCellData typeCellData               = new TypeCellData();
          typeCellData.ElementTypeInfo            = type;

          typeCellData.CellValueChanged          += TypeCell_CellValueChanged;

          setCellData(iRow, TypeColumn.Index, typeCellData);

          SubTypeCellData subTypeCellData         = new SubTypeCellData();
          subTypeCellData.ElementTypeInfo         = type;

          subTypeCellData.CellValueChanged       += SubTypeCell_CellValueChanged;

          setCellData(iRow, SubTypeColumn.Index, subTypeCellData);

          if (type.HasType)
            setValue(iRow, TypeColumn.Index, type.Type);

          if (type.HasSubType)
            setValue(iRow, SubTypeColumn.Index, type.SubType);
        }
      }
    } // fill

    public override void CreateType()
    {
      // With zero or several rows selected, the new section goes to the end with an empty header.
      // With one section row selected, it takes that section's header and is inserted at the row
      // GetNextSectionRow returns.
      ElementsSpecificationStructure elementsSpecificationStructure = getElementsSpecificationStructure();

      if (elementsSpecificationStructure == null)
        return;

      int iSectionIndex = elementsSpecificationStructure.AddSection();

      ElementsSpecificationSection section = elementsSpecificationStructure.GetSection(iSectionIndex);

      if (section == null)
        return;

      SectionCellData sectionCellData = new SectionCellData();
      sectionCellData.Section         = section;

      sectionCellData.CellValueChanged += SectionCell_CellValueChanged;

      int    iRow      = -1;
      string sHeader   = "";

      if (SelectedRows.Count != 1)
        iRow = Rows.Count;
      else
      {
        DataGridViewRow selectedRow = SelectedRows[0];

        SectionCellData selectedSectionCellData = getCellData(selectedRow.Index, TypeColumn.Index) as SectionCellData;

        if (selectedSectionCellData == null)
          return;

        ElementsSpecificationSection selectedSection = selectedSectionCellData.Section;

        if (selectedSection == null)
          return;

        sHeader = selectedSection.Header;

        // The search starts one row below the selection so that the selected section row itself is
        // not found.
        iRow = GetNextSectionRow(selectedRow.Index + 1);
      }

      Rows.Insert(iRow, 1);

      setCellData(iRow, TypeColumn.Index, sectionCellData);
      setValue(iRow, TypeColumn.Index, sHeader);
      setFontStyle(iRow, TypeColumn.Index, FontStyle.Bold | FontStyle.Underline);
      setLeftIndent(iRow, TypeColumn.Index, 10);
      setReadOnly(iRow, SubTypeColumn.Index, true);

      // Renumbering from the rows gives the new section an Order that matches its place.
      UpdateOrders();
    }

    public override void CreateSubType()
    {
      if (SelectedRows.Count != 1)
        return;

      DataGridViewRow selectedRow = SelectedRows[0];

      CellData cellData = getCellData(selectedRow.Index, TypeColumn.Index);

      // A selected section gets a new empty type, placed at the row GetNextSectionRow returns
      // below it.
      if (cellData is SectionCellData)
      {
        SectionCellData sectionCellData = cellData as SectionCellData;

        ElementsSpecificationSection section = sectionCellData.Section;

        if (section == null)
          return;

        int iTypeIndex = section.AddElementType();

        ElementTypeInfo elementTypeInfo = section.GetElementType(iTypeIndex);

        if (elementTypeInfo == null)
          return;

        int iRow = GetNextSectionRow(selectedRow.Index + 1);

        Rows.Insert(iRow, 1);

        setLeftIndent(iRow, TypeColumn.Index, 30);
        setDataSource(iRow, TypeColumn.Index, item_data);

        TypeCellData typeCellData = new TypeCellData();
        typeCellData.ElementTypeInfo = elementTypeInfo;
        typeCellData.CellValueChanged += TypeCell_CellValueChanged;

        setCellData(iRow, TypeColumn.Index, typeCellData);

        SubTypeCellData subTypeCellData = new SubTypeCellData();
        subTypeCellData.ElementTypeInfo = elementTypeInfo;
        subTypeCellData.CellValueChanged += SubTypeCell_CellValueChanged;

        setCellData(iRow, SubTypeColumn.Index, subTypeCellData);
      }
      else if (cellData is TypeCellData)
      {
        // A selected type is copied. A new type is added to the section found above the row,
        // placed directly under the selected row, and given the same type and subtype values.
        TypeCellData typeCellData = cellData as TypeCellData;

        ElementTypeInfo selectedElementTypeInfo = typeCellData.ElementTypeInfo;

        if (selectedElementTypeInfo == null)
          return;

        int iSectionRow = GetPreviousSectionRow(selectedRow.Index);

        SectionCellData selectedSectionCellData = getCellData(iSectionRow, TypeColumn.Index) as SectionCellData;

        if (selectedSectionCellData == null)
          return;

        ElementsSpecificationSection section = selectedSectionCellData.Section;

        if (section == null)
          return;

        int iTypeIndex = section.AddElementType();

        ElementTypeInfo elementTypeInfo = section.GetElementType(iTypeIndex);

        if (elementTypeInfo == null)
          return;

        int iRow = selectedRow.Index + 1;

        Rows.Insert(iRow, 1);

        setLeftIndent(iRow, TypeColumn.Index, 30);
        setDataSource(iRow, TypeColumn.Index, item_data);

        TypeCellData newTypeCellData = new TypeCellData();
        newTypeCellData.ElementTypeInfo = elementTypeInfo;
        newTypeCellData.CellValueChanged += TypeCell_CellValueChanged;

        setCellData(iRow, TypeColumn.Index, newTypeCellData);

        SubTypeCellData newSubTypeCellData = new SubTypeCellData();
        newSubTypeCellData.ElementTypeInfo = elementTypeInfo;
        newSubTypeCellData.CellValueChanged += SubTypeCell_CellValueChanged;

        setCellData(iRow, SubTypeColumn.Index, newSubTypeCellData);

        if (selectedElementTypeInfo.HasType)
          setValue(iRow, TypeColumn.Index, selectedElementTypeInfo.Type);

        if (selectedElementTypeInfo.HasSubType)
          setValue(iRow, SubTypeColumn.Index, selectedElementTypeInfo.SubType);
      }
    } // CreateSubType

    public override void DeleteSelectedRow()
    {
      if (SelectedRows.Count != 1)
        return;

      DataGridViewRow selectedRow = SelectedRows[0];

      CellData cellData = getCellData(selectedRow.Index, TypeColumn.Index);

      if (cellData is SectionCellData)
      {
        SectionCellData sectionCellData = cellData as SectionCellData;

        ElementsSpecificationSection section = sectionCellData.Section;

        if (section == null)
          return;

        section.Erased = true;

        int iSectionRight = GetNextSectionRow(selectedRow.Index + 1);
        int iSectionLeft  = selectedRow.Index;

        // Rows are removed from the bottom up so each index still points to the intended row. The
        // section's type rows go with it, but only the section is marked Erased, which is enough
        // for fill to skip them all.
        for (int iRow = iSectionRight - 1; iRow >= iSectionLeft; iRow--)
          Rows.RemoveAt(iRow);
      }
      else if (cellData is TypeCellData)
      {
        TypeCellData typeCellData = cellData as TypeCellData;

        ElementTypeInfo elementTypeInfo = typeCellData.ElementTypeInfo;

        if (elementTypeInfo == null)
          return;

        // The type stays in its section's list, marked Erased, so fill no longer shows it.
        elementTypeInfo.Erased = true;

        Rows.Remove(selectedRow);
      }

      UpdateOrders();
    } // DeleteSelectedRow

    public override void SetSelectedDefault()
    {}

    public override void UpdateButtonsState()
    {
      // Setting defaults is never offered here. Without a single selection only a new section can
      // be created. A section row allows copying it, adding a type and deleting it; a type row
      // allows copying and deleting the type.
      SetDefaultBtn.Enabled    = false;
      SetDefaultBtn.ToolTipText  = "";

      if (SelectedRows.Count != 1)
      {
        CreateTypeBtn.Enabled    = true;
        CreateSubTypeBtn.Enabled = false;
        DeleteBtn.Enabled        = false;

        CreateTypeBtn.ToolTipText    = Resources.CreateNewSection;
        CreateSubTypeBtn.ToolTipText = "";
        DeleteBtn.ToolTipText        = "";

        return;
      }

      DataGridViewRow selectedRow = SelectedRows[0];

      CreateSubTypeBtn.Enabled = true;
      DeleteBtn.Enabled        = true;

      if (IsSectionRow(selectedRow.Index))
      {
        CreateTypeBtn.Enabled    = true;
        
        CreateTypeBtn.ToolTipText    = Resources.CopySelectedSection;
        CreateSubTypeBtn.ToolTipText = Resources.CreateNewType;
        DeleteBtn.ToolTipText        = Resources.DeleteSelectedSection;
      }
      else
      {
        CreateTypeBtn.Enabled = false;
        CreateTypeBtn.ToolTipText = "";

        CreateSubTypeBtn.ToolTipText = Resources.CopySelectedType;
        DeleteBtn.ToolTipText = Resources.DeleteSelectedType;
      }
    } // UpdateButtonsState

    protected override void load()
    {
      ElementsSpecificationStructure elementsSpecificationStructure = getElementsSpecificationStructure();

      if (elementsSpecificationStructure == null)
        return;

      elementsSpecificationStructure.Load();
    }

    protected override void save()
    {
      ElementsSpecificationStructure elementsSpecificationStructure = getElementsSpecificationStructure();

      if (elementsSpecificationStructure == null)
        return;

      // Orders are refreshed from the current rows first, so the saved Order values match what the
      // grid shows.
      UpdateOrders();
      elementsSpecificationStructure.Save();
    }

    protected override bool EnableMoving(int iRowToMove)
    {
      return true;
    }

    protected override bool IsSectionRow(int iRow)
    {
      return getCellData(iRow, TypeColumn.Index) is SectionCellData;
    }

    protected override string GetLegendText()
    {
      return "";
    }

    /// <summary>
    /// Ascending by Order; equal values compare as 0.
    /// </summary>
    private int ComparisonSectionsOrder(ElementsSpecificationSection section1, ElementsSpecificationSection section2)
    {
      if (section1.Order > section2.Order)
        return 1;

      if (section1.Order < section2.Order)
        return -1;

      return 0;
    }

    private int ComparisonElementTypeInfoOrder(ElementTypeInfo info1, ElementTypeInfo info2)
    {
      if (info1.Order > info2.Order)
        return 1;

      if (info1.Order < info2.Order)
        return -1;

      return 0;
    }

    /// <summary>
    /// Walks the rows top to bottom. Each section row gets the next section number from 1 and
    /// resets the type counter, and each type row gets the next number within its section. For
    /// example, rows S,T,T,S,T give section orders 1,2 and type orders 1,2,1.
    /// </summary>
    private void UpdateOrders()
    {
      int iSectionNumber = 1;
      int iTypeNumber    = 1;

      ElementsSpecificationSection currentSection = null;

      foreach (DataGridViewRow row in Rows)
      {
        DataGridViewCell cell = row.Cells[TypeColumn.Index];

        SectionCellData sectionCellData = cell.Tag as SectionCellData;

        if (sectionCellData != null)
        {
          currentSection = sectionCellData.Section;

          currentSection.Order = iSectionNumber++;
          iTypeNumber          = 1;
        }
        else
        {
          TypeCellData typeCellData = cell.Tag as TypeCellData;

          if (typeCellData != null)
          {
            ElementTypeInfo type = typeCellData.ElementTypeInfo;

            type.Order = iTypeNumber++;
          }
        }
      } // foreach (DataGridViewRow row in Rows)
    } // UpdateOrders

    /// <summary>
    /// Uses the XML settings in XML mode, otherwise the current project's settings. It returns null
    /// when there is no project, and every caller then does nothing.
    /// </summary>
    private ElementsSpecificationStructure getElementsSpecificationStructure()
    {
      if (SourceIsXml)
        return Manager.XmlSettings.ElementsSpecificationStructure;

      Project project = Manager.GetProject(false);

      if (project == null)
        return null;

      return project.Settings.ElementsSpecificationStructure;
    }

    private void SectionCell_CellValueChanged(DataGridViewCell cell)
    {
      SectionCellData sectionCellData = cell.Tag as SectionCellData;

      if (sectionCellData == null)
        return;

      ElementsSpecificationSection section = sectionCellData.Section;

      if (section == null)
        return;

      // Null or empty input is replaced by the placeholder instead of being stored. The
      // placeholder maps back to an empty header, so the header is kept as an empty string while
      // the cell shows the placeholder.
      if (cell.Value == null)
      {
        cell.Value = Resources.Empty;
        return;
      }

      string sValue = Util.ObjectToString(cell.Value);

      if (sValue.Length <= 0)
      {
        cell.Value = Resources.Empty;
        return;
      }

      if (sValue == Resources.Empty)
        section.Header = "";
      else
        section.Header = sValue;
    } // SectionCell_CellValueChanged

    private void TypeCell_CellValueChanged(DataGridViewCell cell)
    {
      TypeCellData typeCell = cell.Tag as TypeCellData;

      if (typeCell == null)
        return;

      ElementTypeInfo type = typeCell.ElementTypeInfo;

      if (type == null)
        return;

      // Clearing the type drops HasType and removes the subtype choices.
      if (cell.Value == null)
      {
        type.HasType = false;
        setDataSource(cell.RowIndex, SubTypeColumn.Index, null);

        return;
      }

      string strValue = Util.ObjectToString(cell.Value);

      if (strValue.Length <= 0)
      {
        type.HasType = false;
        setDataSource(cell.RowIndex, SubTypeColumn.Index, null);

        return;
      }

      // Only an ItemType present in item_data is accepted. It also fills the subtype list with the
      // local subtypes for that type, headed by the placeholder that stands for an empty subtype.
      if (cell.Value is ItemType)
      {
        ItemType itemType = (ItemType)cell.Value;

        if (item_data.Keys.Contains(itemType))
        {
          type.Type = itemType;
          type.HasType = true;

          List<string> localSubTypesList = getLocalSubTypesList(itemType);
          localSubTypesList.Insert(0, Resources.Empty);

          setDataSource(cell.RowIndex, SubTypeColumn.Index, localSubTypesList);

          return;
        }
      }

      // Any other value is rejected by restoring the previous type, or null if there was none.
      if (type.HasType)
        cell.Value = type.Type;
      else
        cell.Value = null;
    } // TypeCell_CellValueChanged

    private void SubTypeCell_CellValueChanged(DataGridViewCell cell)
    {
      SubTypeCellData subTypeCell = cell.Tag as SubTypeCellData;

      if (subTypeCell == null)
        return;

      ElementTypeInfo type = subTypeCell.ElementTypeInfo;

      if (type == null)
        return;

      object objValue = cell.Value;

      // Null means no subtype. An empty string is swapped for the placeholder and not stored. The
      // placeholder stores an empty subtype with HasSubType set to true.
      if (objValue == null)
      {
        type.HasSubType = false;
        return;
      }

      string strValue = Util.ObjectToString(objValue);

      if (strValue.Length <= 0)
      {
        setValue(cell.RowIndex, cell.ColumnIndex, Resources.Empty);
        return;
      }

      if (strValue == Resources.Empty)
        strValue = "";

      type.HasSubType = true;
      type.SubType    = strValue;
    } // SubTypeCell_CellValueChanged

    protected override bool CanMoveRows(List<DataGridViewRow> rows, int iRowToInsert)
    {
      // A type row needs a section row above it, so only a section may go before the first row.
      return iRowToInsert > 0 || IsSectionRow(rows[0].Index);
    }

    /// <summary>
    /// For a single moved type row, the current ElementTypeInfo is marked Erased. OnAfterRowsMoved
    /// then puts a copy into the section above the row's new place, so a type moved between
    /// sections belongs to the new one.
    /// </summary>
    protected override void OnBeforeRowsMoved(List<DataGridViewRow> rows)
    {
      if (rows.Count != 1)
        return;

      int iRow = rows[0].Index;

      if (IsSectionRow(iRow))
        return;

      TypeCellData typeCell = getCellData(iRow, TypeColumn.Index) as TypeCellData;

      if (typeCell == null)
        return;

      typeCell.ElementTypeInfo.Erased = true;
    }

    protected override void OnAfterRowsMoved(List<DataGridViewRow> rows)
    {
      // Moves of several rows skip the copy and are only renumbered.
      if (rows.Count == 1)
      {
        int iRow = rows[0].Index;

        if (IsSectionRow(iRow))
        {
          // nothing to do
        }
        else
        {
          TypeCellData typeCell = getCellData(iRow, TypeColumn.Index) as TypeCellData;

          if (typeCell == null)
            return;

          ElementTypeInfo type = typeCell.ElementTypeInfo;

          if (type == null)
            return;

          // The section is taken from the row's new position, and the new type copies Type,
          // HasType, SubType and HasSubType from the erased one.
          int iSectionRow = GetPreviousSectionRow(iRow);

          SectionCellData sectionCellData = getCellData(iSectionRow, TypeColumn.Index) as SectionCellData;
          
          ElementsSpecificationSection section = sectionCellData.Section;

          int iNewIndex = section.AddElementType();

          ElementTypeInfo newType = section.GetElementType(iNewIndex);

          if (newType == null)
            return;

          newType.Type        = type.Type;
          newType.HasType     = type.HasType;

          newType.HasSubType  = type.HasSubType;
          newType.SubType     = type.SubType;

          // Both cells of the row are pointed at the copy, so later edits reach the live entry
          // instead of the erased one.
          typeCell.ElementTypeInfo = newType;

          SubTypeCellData subTypeCell = getCellData(iRow, SubTypeColumn.Index) as SubTypeCellData;

          if (subTypeCell == null)
            return;

          subTypeCell.ElementTypeInfo = newType;
        }
      }

      // Renumbering after the move gives sections and types Order values that follow the new row
      // order.
      UpdateOrders();
    } // OnAfterRowsMoved
  } // ElementSpecificationGrid class
} // namespace ReinforcementsNet
