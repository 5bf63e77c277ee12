/*
 * Builds a bill of parts from frame elements and writes it into a table template. Elements are
 * grouped by their RfType, sorted with TypesOrderComparer, then by a Position key whose comparer
 * merges elements with equal position, designation and name, and each key keeps per-level counts.
 * A separate LevelCounts over all added elements decides which level columns the table gets.
 * ReportTable finds marker cells in the template, copies a column per level, then copies the
 * template row once as a header for each type and once for each position. It fills name, totals,
 * per-level counts, mass and note, hides the template row, and places the table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Multicad.Symbols.Tables;
using Multicad.DatabaseServices;
using Multicad;
using Multicad.Geometry;
using System.Windows.Forms;

namespace Reinforcements.Frame
{
    public class PartList
    {
        /// <summary>
        /// Column positions of the template's marker cells; -1 means a marker was not found, and
        /// SetValueToCell then skips that column.
        /// </summary>
        private class TableColumnsIndexes
        {
            public int RfPosition { get; set; }
            public int Designation { get; set; }
            public int RfName { get; set; }
            public int Total { get; set; }
            public int Mass { get; set; }
            public int RfNote { get; set; }

            public int TemplateRowIndex { get; set; }
            public Dictionary<double, int> LevelIndexes { get; set; }

            /// <summary>
            /// Level columns are copied before FillTableIndexes runs, so the indexes it records are
            /// read from the table as already changed.
            /// </summary>
            public TableColumnsIndexes(McTable table, PartList.LevelCounts levels)
            {
                LevelIndexes = new Dictionary<double, int>();
                // Stays -1 when the @rfPosition marker is missing, in which case no other index is
                // filled.
                TemplateRowIndex = -1;

                CreateLevelColumns(table, levels);

                FillTableIndexes(table);
            }

            /// <summary>
            /// Заполнить индексы колонок.
            /// </summary>
            /// <param name="table"></param>
            private void FillTableIndexes(McTable table)
            {
                // The @rfPosition cell defines the template row; the other markers are looked up
                // only after it is found.
                Cell templateRowCell = FindCellByValue(table, "@rfPosition");

                if (templateRowCell == null)
                    return;

                RfPosition = templateRowCell.ColumnIndex;
                TemplateRowIndex = templateRowCell.RowIndex;

                // Остальные колонки.
                templateRowCell = FindCellByValue(table, "@Designation");
                Designation = templateRowCell != null ? templateRowCell.ColumnIndex : (-1);

                templateRowCell = FindCellByValue(table, "@rfName");
                RfName = templateRowCell != null ? templateRowCell.ColumnIndex : (-1);

                templateRowCell = FindCellByValue(table, "@Total");
                Total = templateRowCell != null ? templateRowCell.ColumnIndex : (-1);

                templateRowCell = FindCellByValue(table, "@massa");
                Mass = templateRowCell != null ? templateRowCell.ColumnIndex : (-1);

                templateRowCell = FindCellByValue(table, "@rfNote");
                RfNote = templateRowCell != null ? templateRowCell.ColumnIndex : (-1);

                if (table.Rows[TemplateRowIndex].Height > 1)
                {
                    table[TemplateRowIndex, 0].ValueComment = table.Rows[TemplateRowIndex].Height.ToString();
                }
                else if (!string.IsNullOrEmpty(table[TemplateRowIndex, 0].ValueComment))
                {
                    table.Rows[TemplateRowIndex].Height = Convert.ToDouble(table[TemplateRowIndex, 0].ValueComment);
                }
                else
                {
                    table.Rows[TemplateRowIndex].Height = 10.0;
                }
            }

            /// <summary>
            /// The first used level keeps the marker's own column, and each further level gets a
            /// copy placed at the marker column plus the offset. For example, with the marker in
            /// column 4 and levels A (2), B (0) and C (1), A maps to 4 and C to 5, because B is
            /// skipped without advancing the offset. A missing marker leaves LevelIndexes empty,
            /// and ReportTable then writes no per-level counts.
            /// </summary>
            private void CreateLevelColumns(McTable table, PartList.LevelCounts levels)
            {
                Cell templateLevelCell = FindCellByValue(table, "#strLevel");

                if (templateLevelCell == null)
                    return;

                int colsOffset = 0;
                foreach (var level in levels)
                {
                    if (level.Count == 0)
                        continue;

                    LevelIndexes.Add(level.LevelValue, templateLevelCell.ColumnIndex + colsOffset);

                    if (colsOffset > 0)
                    {
                        table.Columns.CopyRange(templateLevelCell.ColumnIndex, templateLevelCell.ColumnIndex + colsOffset, 1, true);
                    }

                    // The header cell gets the level name followed by a space.
                    table[templateLevelCell.RowIndex, templateLevelCell.ColumnIndex + colsOffset].Value = level.LevelName + " ";

                    colsOffset++;
                }
            }
        }

        /// <summary>
        /// Maps each distinct Position, as judged by PositionComparer, to its level counts. The
        /// first element added for a key stays as that key's Element; later equal elements only
        /// raise the counts.
        /// </summary>
        public class Positions : IEnumerable<PartList.Position>
        {
            SortedDictionary<PartList.Position, PartList.LevelCounts> _positions;

            public Positions()
            {
                Initialize();
            }

            public Positions(FrameElementInsert element)
            {
                Initialize();
                Add(element);
            }

            private void Initialize()
            {
                _positions = new SortedDictionary<PartList.Position, PartList.LevelCounts>(new PartList.PositionComparer());
            }

            public void Add(FrameElementInsert element)
            {
                Position position = new Position(element);
                // The lookup goes through PositionComparer, not GetHashCode, so equality here
                // means a comparer result of 0.
                if(!_positions.ContainsKey(position))
                {
                    _positions.Add(position, new PartList.LevelCounts(element));
                }
                else
                {
                    _positions[position].Add(element);
                }
            }

            public PartList.LevelCounts this[PartList.Position position]
            { 
                get 
                {
                    // An unknown key throws IndexOutOfRangeException; the setter adds or replaces
                    // without that check.
                    if(!_positions.ContainsKey(position))
                    {
                        throw new IndexOutOfRangeException();
                    }
                    else return _positions[position];
                } 
                set 
                { 
                    _positions[position] = value;
                } 
            }

            public override string ToString()
            {
                string strRes = string.Empty;
                foreach (var positionKey in _positions.Keys)
                {
                    strRes += positionKey.ToString() + Environment.NewLine;
                    strRes += "\t\t" + (_positions[positionKey]).ToString();
                }

                return strRes;
            }

            #region IEnumerable<Position> Members

            public IEnumerator<Position> GetEnumerator()
            {
                // Keys come out in PositionComparer order.
                return _positions.Keys.GetEnumerator();
            }

            #endregion

            #region IEnumerable Members

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            #endregion
        }

        /// <summary>
        /// Сравнитель позиций записей.
        /// </summary>
        public class PositionComparer : IComparer<PartList.Position>
        {
            #region IComparer<Position> Members

            /// <summary>
            /// Null sorts first. Otherwise the order is RfPosition, then Designation, then RfName,
            /// each compared with CompareStringWithNumbers.
            /// </summary>
            public int Compare(PartList.Position positionThis, PartList.Position positionOther)
            {
                if (positionThis == null && positionOther == null)
                {
                    return 0;
                }
                else if (positionOther == null)
                {
                    return 1;
                }
                else if (positionThis == null)
                {
                    return -1;
                }

                int nComparePosition = FrameElementComparer.CompareStringWithNumbers(positionThis.RfPosition, positionOther.RfPosition);
                if (nComparePosition != 0)
                {
                    return nComparePosition;
                }

                int nCompareDesignation = FrameElementComparer.CompareStringWithNumbers(positionThis.Designation, positionOther.Designation);
                if (nCompareDesignation != 0)
                {
                    return nCompareDesignation;
                }

                // Попробуем сравнить @rfName1 и @rfName2.
                if (positionThis.RfName.StartsWith("{") && positionOther.RfName.StartsWith("{"))
                {
                    string strRfName1 = Utils.GetProperty(positionThis.Element.MultiObject.ID, @"rfName1") + "|" + Utils.GetProperty(positionThis.Element.MultiObject.ID, @"rfName2");
                    string strRfName2 = Utils.GetProperty(positionOther.Element.MultiObject.ID, @"rfName1") + "|" + Utils.GetProperty(positionOther.Element.MultiObject.ID, @"rfName2");
                    int nCompareTwoInOne = FrameElementComparer.CompareStringWithNumbers(strRfName1, strRfName2);

                    return nCompareTwoInOne;
                }

                int nCompareName = FrameElementComparer.CompareStringWithNumbers(positionThis.RfName, positionOther.RfName);
                if (nCompareName != 0)
                {
                    return nCompareName;
                }

                return 0;
            }

            #endregion
        }

        /// <summary>
        /// Строка спецификации.
        /// </summary>
        public class Position
        {
            /// <summary>
            /// Название строки.
            /// </summary>
            public string RfPosition { get; set; }
            /// <summary>
            /// Обозначение.
            /// </summary>
            public string Designation { get; set; }
            /// <summary>
            /// Название.
            /// </summary>
            public string RfName { get; set; }
            /// <summary>
            /// Элемент, по которому данная строка спецификации появилась.
            /// </summary>
            public FrameElementInsert Element { get; set; }

            /// <summary>
            /// The three strings are copied when the key is built, so the key keeps the values the
            /// element had at that moment.
            /// </summary>
            public Position(FrameElementInsert element)
            {
                RfPosition = element.RfPosition;
                Designation = element.Designation;
                RfName = element.RfName;
                Element = element;
            }

            public override string ToString()
            {
                return string.Format("'{0}' '{1}' '{2}'", RfPosition, Designation, RfName);
            }

            public override int GetHashCode()
            {
                return this.ToString().GetHashCode();
            }
        }

        public PartList()
        {
            Initialize();
        }

        /// <summary>
        /// Unless silent, the user first picks which types to keep. Parts, frame elements and then
        /// columns are added, and each column contributes only its first insert, so one column
        /// counts once however many inserts it has.
        /// </summary>
        public PartList(Frame frame, bool silent)
        {
            Initialize();

            IEnumerable<string> typesNeedToBeSkipped = new List<string>();

            if (!silent)
            {
                typesNeedToBeSkipped = AskForTypesToSkip(frame);
            }

            foreach (var part in frame.Parts)
            {
                if (typesNeedToBeSkipped.Contains(part.RfType)) continue;
                Add(part);
            }

            foreach (var beam in frame.FrameElements)
            {
                if (typesNeedToBeSkipped.Contains(beam.RfType)) continue;
                Add(beam);
            }

            foreach (var column in frame.Columns)
            {
                if (typesNeedToBeSkipped.Contains(column.First().RfType)) continue;
                Add(column.First());
            }
        }

        public const long ListOfPartsTableTemplateId = 5653266097378327029;
        public const long ListOfPartsByLevelTableTemplateId = 4830407329910390816;

        /// <summary>
        /// Keyed by RfType and ordered with TypesOrderComparer, which also sets the order of the
        /// groups in the output table.
        /// </summary>
        private SortedDictionary<string, PartList.Positions> _partList;
        /// <summary>
        /// Accumulates the levels of every added element; TableColumnsIndexes builds one column for
        /// each of them.
        /// </summary>
        private PartList.LevelCounts _levels;

        private void Initialize()
        {
            _partList = new SortedDictionary<string, PartList.Positions>( new TypesOrderComparer());
            _levels = new LevelCounts();
        }

        public void Add(FrameElementInsert element)
        {
            string currentType = element.RfType;

            if (!_partList.ContainsKey(currentType))
            {
                _partList.Add(currentType, new Positions(element));
            }
            else
            {
                _partList[currentType].Add(element);
            }

            // Every element also feeds the global level set, so each level used by any position
            // has a column to write into.
            _levels.Add(element);
        }

        /// <summary>
        /// Scans row by row, left to right, and returns the first cell whose value equals the text
        /// exactly, or null when none does.
        /// </summary>
        private static Cell FindCellByValue(McTable table, string cellValue)
        {
            foreach (McTable.Row row in table.Rows)
            {
                foreach (Cell cell in row.Cells)
                {
                    if (cell.Value == cellValue)
                        return cell;
                }
            }
            return null;
        }

        private static void SetValueToCell(McTable.Row row, string value, int columnIndex)
        {
            // A negative index is a missing column, so the write is skipped.
            if (columnIndex >= 0)
                row.Cells[columnIndex].Value = value;
        }

        /// <summary>
        /// Спросить у пользователя, какие типы элементов нужно пропустить. Если пользователь нажал ОК, то вернётся список типов.
        /// </summary>
        /// <param name="frame"></param>
        /// <returns></returns>
        private IEnumerable<string> AskForTypesToSkip(Frame frame)
        {
            // Сформируем набор.
            HashSet<string> types = new HashSet<string>();

            foreach (var part in frame.Parts)
            {
                types.Add(part.RfType);
            }

            foreach (var beam in frame.FrameElements)
            {
                types.Add(beam.RfType);
            }

            foreach (var column in frame.Columns)
            {
                types.Add(column.First().RfType);
            }

            // Переведём набор в список и отсортируем список.
            List<string> typesList = new List<string>(types.ToArray());

            if (typesList.Count == 0)
                return typesList;

            typesList.Sort(new TypesOrderComparer());

            using (ElementsForm form = new ElementsForm())
            {
                form.Items.AddRange(typesList.ToArray());

                form.CheckAll();

                if (form.ShowDialog() != DialogResult.OK)
                    return new List<string>();

                for (int index = 0; index < form.CheckedItems.Count; index++)
                {
                    typesList.Remove(form.CheckedItems[index].ToString());
                }
            }

            return typesList;
        }

        /// <summary>
        /// Создать спецификацию и вывести таблицу по шаблону.
        /// </summary>
        /// <param name="tableUid"></param>
        public void ReportTable(long tableUid, bool silent)
        {
            McTable table = Utils.TableFromBase(tableUid);
            if(table == null)
            {
                return;
            }

            // No table is built when nothing was added.
            if(_partList.Keys.Count == 0)
            {
                return;
            }

            PartList.TableColumnsIndexes cols = new TableColumnsIndexes(table, _levels);

            // Output rows go directly below the template row, and currentRow advances once per
            // copied row.
            int currentRow = cols.TemplateRowIndex + 1;

            foreach (string type in _partList.Keys)
            {
                // Header row for the type group: the name column gets the type string, and the
                // other marker cells are cleared.
                table.Rows.CopyRange(cols.TemplateRowIndex, currentRow, 1, false);
                var currentRowObject = table.Rows[currentRow];

                SetValueToCell(currentRowObject, string.Empty, cols.RfPosition);
                SetValueToCell(currentRowObject, string.Empty, cols.Designation);
                SetValueToCell(currentRowObject, type, cols.RfName);
                SetValueToCell(currentRowObject, string.Empty, cols.Total);
                SetValueToCell(currentRowObject, string.Empty, cols.Mass);
                SetValueToCell(currentRowObject, string.Empty, cols.RfNote);

                currentRow++;

                foreach (var position in _partList[type])
                {
                    // Скопировать строку.
                    table.Rows.CopyRange(cols.TemplateRowIndex, currentRow, 1, false);
                    var rowObject = table.Rows[currentRow];
                    currentRow++;

                    SetValueToCell(rowObject, position.RfPosition, cols.RfPosition);
                    SetValueToCell(rowObject, position.Designation, cols.Designation);
                    SetValueToCell(rowObject, position.RfName, cols.RfName);

                    // The total is the sum of the level counts, e.g. 2 on one level and 3 on
                    // another gives 5. A level count is looked up by its level value in
                    // LevelIndexes.
                    int total = 0;
                    // Распределим количество по уровням.
                    foreach (var level in _partList[type][position])
                    {
                        total += level.Count;
                        if (cols.LevelIndexes.Count != 0)
                        {
                            SetValueToCell(rowObject, level.Count.ToString(), cols.LevelIndexes[level.LevelValue]);
                        }
                    }

                    SetValueToCell(rowObject, total.ToString(), cols.Total);

                    // Mass is taken from the key's first element as is and is not multiplied by
                    // the total.
                    SetValueToCell(rowObject, position.Element.Mass.ToString(), cols.Mass);

                    SetValueToCell(rowObject, position.Element.RfNote, cols.RfNote);
                }
            }

            // Hides the template row in the output; FillTableIndexes restores its height from the
            // saved comment on a later run.
            table.Rows[cols.TemplateRowIndex].Height = 0.0;

            if(!silent)
            {
                table.PlaceObject();
            }
            else
            {
                // In silent mode there is no interactive placement; the table is moved right by
                // the document's maximum X and added directly.
                double xMax = PlatformOperations.GetDocumentExtentsXmax();
                table.DbEntity.Transform(Matrix3d.Displacement(new Vector3d(xMax, 0.0, 0.0)));
                McObjectManager.Add2Document(table.DbEntity);
            }
        }

        public override string ToString()
        {
            string strRes = string.Empty;

            foreach (string key in _partList.Keys)
            {
                strRes += key + Environment.NewLine;
                strRes += "\t" + (_partList[key]).ToString();
            }

            return strRes;
        }

        /// <summary>
        /// Класс для хранения количестава позиций по уровням.
        /// </summary>
        public class LevelCounts : IEnumerable<PartList.LevelCount>
        {
            /// <summary>
            /// Keyed by level value and sorted ascending, so level columns run from the lowest
            /// value up. Names that share a value merge into one entry, and the first name seen is
            /// kept.
            /// </summary>
            private SortedDictionary<double, LevelCount> countsByLevel;

            private void Initialize()
            {
                countsByLevel = new SortedDictionary<double, LevelCount>();
            }

            public LevelCounts()
            {
                this.Initialize();
            }

            public LevelCounts(FrameElementInsert element)
            {
                this.Initialize();
                this.Add(element);
            }

            /// <summary>
            /// Each level of the element adds 1. For example, an element with levels L1 = 0.0 and
            /// L2 = 3.0 added twice gives 2 at each level.
            /// </summary>
            public void Add(FrameElementInsert element)
            {
                Dictionary<string, double> elementLevels = element.Levels;
                foreach (var level in elementLevels.Keys)
                {
                    double levelValue = elementLevels[level];
                    LevelCount levelCount;

                    if (!countsByLevel.ContainsKey(levelValue))
                    {
                        levelCount = new LevelCount();
                        levelCount.LevelName = level;
                        levelCount.LevelValue = elementLevels[level];
                        levelCount.Count = 1;
                        countsByLevel.Add(levelValue, levelCount);
                    }
                    else
                    {
                        countsByLevel[levelValue].Count += 1;
                    }
                }
            }

            public override string ToString()
            {
                string strRes = string.Empty;
                foreach (double key in countsByLevel.Keys)
                {
                    strRes += string.Format("\t\t\t{0}: {1}", key.ToString(), countsByLevel[key].ToString());
                    strRes += Environment.NewLine;
                }

                return strRes;
            }

            #region IEnumerable<LevelCount> Members

            public IEnumerator<LevelCount> GetEnumerator()
            {
                // Returns an enumerator over a copied list, so the counts can change while it is
                // being enumerated.
                List<LevelCount> ret = new List<LevelCount>();
                foreach (double key in countsByLevel.Keys)
                {
                    ret.Add(countsByLevel[key]);
                }

                return ret.GetEnumerator();
            }

            #endregion

            #region IEnumerable Members

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }

            #endregion
        }

        public class LevelCount
        {
            public string LevelName { get; set; }
            public int Count { get; set; }
            public double LevelValue { get; set; }

            public override string ToString()
            {
                return string.Format("{0} - {1}", LevelName, Count);
            }
        }
    }
}
