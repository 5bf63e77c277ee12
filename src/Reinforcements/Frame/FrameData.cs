/*
 * Holds a frame's columns, beams, parts and their connections, and derives from that holder a
 * calculator that checks column joints and sums loads down each column. The calculator takes its
 * column groups and connections from a Frame. CalculateColumnLoads regroups the columns top to
 * bottom into columnVerticalLoads and fills each column's BeamLoad from its beam connections; the
 * table builder and the check printer both walk that grouping afterwards. Walking down one column
 * number, a running total of TotalLoad per level gives the design load, which goes into a table
 * placed in the drawing, can be stored on every insert as ColumnLoad, and is reported in the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Multicad.Geometry;
using Multicad.DatabaseServices;
using Multicad.Symbols.Tables;

namespace Reinforcements.Frame
{
    public class FrameData
    {
        /// <summary>
        /// Колонны
        /// </summary>
        internal List<ColumnInsert> ColumnInserts { get; set; }

        /// <summary>
        /// Each Column enumerates its ColumnInsert items, and the code here reads its first insert
        /// through First() or [0].
        /// </summary>
        internal List<Column> Columns { get; set; }

        /// <summary>
        /// Балки
        /// </summary>
        internal List<BeamInsert> FrameElements   { get; set; }






        /// <summary>
        /// Соединения элементов каркаса
        /// </summary>
        internal FrameElementConnectionCollection Connections { get; set; }


        /// <summary>
        /// Коллекция по номерам выбранных в текущий момент колонн каркаса 
        /// </summary>
        internal ElementsGroup<int, ColumnInsert> ColumnNumbers { get; set; }

        /// <summary>
        /// ElementsGroup по позициям выбранных в текущий момент колонн каркаса
        /// </summary>
        internal ElementsGroup<CompoundPosition, Column> ColumnPositions { get; set; }


        /// <summary>
        /// ElementsGroup по позициям выбранных в текущий момент колонн каркаса
        /// </summary>
        internal ElementsGroup<CompoundPosition, Column> ColumnVerticalPositions { get; set; }


        /// <summary>
        /// Балки по позициям
        /// </summary>
        internal Dictionary<CompoundPosition, List<BeamInsert>> Beams { get; set; }



        /// <summary>
        /// Детали
        /// </summary>
        internal List<PartInsert> Parts { get; set; }



        /// <summary>
        /// Leaves ColumnNumbers, ColumnPositions and ColumnVerticalPositions null; they must be set
        /// before anything iterates them.
        /// </summary>
        public FrameData()
        {
            ColumnInserts = new List<ColumnInsert>();
            FrameElements = new List<BeamInsert>();
            Connections = new FrameElementConnectionCollection();
            Columns = new List<Column>();

            Beams = new Dictionary<CompoundPosition, List<BeamInsert>>();


            Parts = new List<PartInsert>();
        }

    }




    public class FrameColumnLoadsCalculator : FrameData
    {
        #region Constants

        /// <summary>
        /// Template identifier handed to Utils.TableFromBase to fetch the loads table.
        /// </summary>
        public const long ListOfLoadsTableTemplateID = 5339053052161957840;

        #endregion

        /// <summary>
        /// Filled by CalculateColumnLoads and null before it runs. CreateColumnLoadsTable and
        /// PrintColumnLoadsCheck read it, so each public path runs CalculateColumnLoads first.
        /// </summary>
        private ElementsGroup<CompoundPosition, Column> columnVerticalLoads;



        public FrameColumnLoadsCalculator(Frame frame)
        {
            #region Скопированные поля

            //Положения колонн по вертикалям
            this.ColumnVerticalPositions = frame.ColumnVerticalPositions;
            // Columns and Connections replace the empty ones the base constructor created; Beams,
            // FrameElements and Parts stay empty.
            this.Columns = frame.Columns;
            this.Connections = frame.Connections;

            #endregion





        }


        

        public void PrintColumnJointsCheck(bool updateColumnJoints)
        {
            PlatformOperations.WriteLine("Проверка колонн по стыкам:");

            // Starts below any column number, so the first storey always starts a new column.
            int currentNumber = -1;
            Column prevColumn = new Column();
            bool allEqual = true;


            // Consecutive subgroups with the same ColumnNumber are read as storeys of one column,
            // in the grouping's order, and only the first Column of each subgroup is checked.
            foreach (ElementsGroup<CompoundPosition, Column>.Subgroup subgroup in this.ColumnVerticalPositions)
            {
                Column currentColumn = subgroup.Elements[0];

                if (currentColumn.ColumnNumber != currentNumber)
                {
                    prevColumn = currentColumn;
                    currentNumber = currentColumn.ColumnNumber;        
                }
                else
                {
                    // A storey's lower joint must equal the upper joint of the storey before it,
                    // each read from the first insert. Example: storey A with upper joint 'J1' and
                    // storey B with lower joint 'J2' give a mismatch line, and with
                    // updateColumnJoints every insert of B gets lower joint 'J1'.
                    if (prevColumn.First().DbUpperJoint != currentColumn.First().DbLowerJoint)
                    {
                        #region PrintLine

                        string prevLevelStr = String.Empty;
                        // Only the first level name in Levels enumeration order is printed; with
                        // no levels the string stays empty.
                        foreach (string key in prevColumn.Levels.Keys)
                        {
                            prevLevelStr = key;
                            break;
                        }
                        string currentLevelStr = String.Empty;
                        foreach (string key in currentColumn.Levels.Keys)
                        {
                            currentLevelStr = key;
                            break;
                        }

                        allEqual = false;

                        PlatformOperations.WriteLine("\t\tСтыки колоннны: {0} ({1}): '{2}' и {3} ({4}): '{5}' - не совпадают",
                            prevColumn.First().RfPosition, prevLevelStr, prevColumn.First().DbUpperJoint,
                            currentColumn.First().RfPosition, currentLevelStr, currentColumn.First().DbLowerJoint);

                        #endregion

                        if (updateColumnJoints)
                        {
                            PlatformOperations.WriteLine("Колонне {0} назначен нижний стык {1}", currentColumn.First().RfPosition, prevColumn.First().DbUpperJoint);

                            foreach (ColumnInsert columnInsert in currentColumn)
                            {
                                columnInsert.DbLowerJoint = prevColumn.First().DbUpperJoint;
                            }
                        }


                    }

                    // The next storey is compared with this one, after any joint change made
                    // above.
                    prevColumn = currentColumn;

                }               
       
            }

            // Also printed when there were no subgroups or every column number had a single
            // storey.
            if (allEqual)
                PlatformOperations.WriteLine("Все стыки колонн совпадают");
        }   

        /// <summary>
        /// Regroups columns from top to bottom and adds each connected beam's self load to the
        /// column's BeamLoad once per level the beam has. BeamLoad is reset first, so running it
        /// twice gives the same loads.
        /// </summary>
        private void CalculateColumnLoads()
        {
            columnVerticalLoads = new ElementsGroup<CompoundPosition, Column>(Columns, FrameElementComparer.CompareColumnsFromTopToBottom);

            foreach (ElementsGroup<CompoundPosition, Column>.Subgroup subgroup in columnVerticalLoads)
            {
                Column column = subgroup.Elements[0];

                column.BeamLoad = 0;
                // ConnectionsOf(Column) joins the connections at every insert's origin. Any beam
                // connection at those points counts, and each counts separately, so a beam met at
                // two of the column's points adds its load twice. Example: one beam with SelfLoad
                // 5 and two levels adds 10.
                foreach (FrameElementConnection connection in Connections.ConnectionsOf(column))
                {
                    if (connection.ChildElement is BeamInsert)
                    {
                        foreach (string strLevel in connection.ChildElement.Levels.Keys)
                        {
                            BeamInsert beam = (BeamInsert)connection.ChildElement;

                            column.BeamLoad += beam.SelfLoad;
                        }

                    }
                }


                subgroup.Tag = column.Position;
            }
        }

        private void CreateColumnLoadsTable(bool updateTotalColumnLoad, bool silent)
        {
            int currentColumnNumber = 0;
            double currentTotalLoad = 0;


            McTable table = Utils.TableFromBase(FrameColumnLoadsCalculator.ListOfLoadsTableTemplateID);

            // Without the template nothing is placed and no ColumnLoad is changed, even with
            // updateTotalColumnLoad.
            if (table == null)
            {
                return;
            }

            // Data rows start at row index 7; counter counts the rows written so far across all
            // columns.
            int row = 7;
            int counter = 0;

            foreach (ElementsGroup<CompoundPosition, Column>.Subgroup subgroup in columnVerticalLoads)
            {
                Column column = subgroup.Elements[0];

                // A new ColumnNumber restarts the running total. Groups come top to bottom, so the
                // total grows going down a column.
                if (column.ColumnNumber != currentColumnNumber)
                {
                    currentColumnNumber = column.ColumnNumber;
                    currentTotalLoad = 0;
                }


                
                //График нагрузок на каждый уровень снизу вверх
                List<double> tempLevels = new List<double>();
                tempLevels.AddRange(column.Levels.Values);
                // Sort followed by Reverse puts the highest level value first.
                tempLevels.Sort();
                tempLevels.Reverse();



                int index = 0;
                foreach (double value in tempLevels)
                {
                    string currentLevel = String.Empty;
                    // Maps the value back to the first name that holds it. Duplicate values all
                    // get that same name, and a missing match leaves the name empty.
                    foreach (string levelName in column.Levels.Keys)
                    {
                        if (column.Levels[levelName] == value)
                        {
                            currentLevel = levelName;
                            break;
                        }
                    }


                    // This column's TotalLoad is added once per level. Example: two single-level
                    // storeys of one column number with TotalLoad 100 each give totals of 100 and
                    // then 200.
                    currentTotalLoad += column.TotalLoad;


                    if (counter != 0)
                    {

                        // Every row after the first is produced by Rows.CopyRange from the first
                        // data row before its cells are filled.
                        table.Rows.CopyRange(row, row + counter, 1, false);


                    }



                    table.Rows[row + counter].Cells[0].Value = column.ColumnNumber.ToString();

                    // The floor counts down by one per level from column.Floor. Example: Floor 5
                    // with levels 9 and 6 gives rows for floors 5 and 4.
                    int curFloor = column.Floor - index;
                        
                    table.Rows[row + counter].Cells[1].Value = curFloor.ToString();
                    table.Rows[row + counter].Cells[2].Value = currentLevel;
                    table.Rows[row + counter].Cells[3].Value = column[0].RfPosition;
                    table.Rows[row + counter].Cells[4].Value = column.SelfColumnLoad.ToString();
                    table.Rows[row + counter].Cells[5].Value = column.BeamLoad.ToString();
                    table.Rows[row + counter].Cells[6].Value = column.TotalLoad.ToString();

                    table.Rows[row + counter].Cells[7].Value = currentTotalLoad.ToString();


                    if (updateTotalColumnLoad)
                    {
                        foreach (ColumnInsert c in column)
                        {
                            // Every insert of the column gets the running total, so cell 8 below
                            // then shows that same total.
                            c.ColumnLoad = currentTotalLoad;

                        }

                        PlatformOperations.WriteLine("Колонне {0} назначена расчетная нагрузка {1}; несущая способность колонны: {2}",
                            column.First().RfPosition, currentTotalLoad.ToString(), column[0].ColumnLoad);


                    }
                    else
                    {
                        // A line is logged only when the stored ColumnLoad is below the running
                        // total.
                        if (column[0].ColumnLoad < currentTotalLoad)
                        {
                            PlatformOperations.WriteLine("Колонна {0} расчетная нагрузка {1}; несущая способность колонны: {2}",
                                column.First().RfPosition, currentTotalLoad.ToString(), column[0].ColumnLoad);

                        }
                    }

                    table.Rows[row + counter].Cells[8].Value = column[0].ColumnLoad.ToString();   

                    counter++;
                    index++;
                }


            }

            #region PlacingTable

            if (!silent)
            {
                table.PlaceObject();
            }
            else
            {

                // Silent mode skips PlaceObject. The table is moved along X by the X maximum that
                // GetDocumentExtentsXmax returns and is added straight to the document.
                double xmax = PlatformOperations.GetDocumentExtentsXmax();

                table.DbEntity.Transform(Matrix3d.Displacement(new Vector3d(xmax, 0.0, 0.0)));
                McObjectManager.Add2Document(table.DbEntity);
            }

            #endregion
        }




        public void PrintColumnLoads(bool updateTotalColumnLoad, bool silent)
        {
            // With no columns, no table is made and no ColumnLoad changes.
            if (Columns.Count == 0)
                return;


            CalculateColumnLoads();


            
            CreateColumnLoadsTable(updateTotalColumnLoad, silent);

        }

        internal void PrintColumnLoadsCheck()
        {


            // Recomputes BeamLoad and the top-to-bottom grouping that the loop below walks.
            CalculateColumnLoads();


            PlatformOperations.WriteLine("Проверка расчета нагрузок:");



            int currentColumnNumber = 0;
            double currentTotalLoad = 0;

            foreach (ElementsGroup<CompoundPosition, Column>.Subgroup subgroup in columnVerticalLoads)
            {
                Column column = subgroup.Elements[0];

                if (column.ColumnNumber != currentColumnNumber)
                {
                    currentColumnNumber = column.ColumnNumber;
                    currentTotalLoad = 0;
                }



                //График нагрузок на каждый уровень снизу вверх
                List<double> tempLevels = new List<double>();
                tempLevels.AddRange(column.Levels.Values);
                tempLevels.Sort();
                tempLevels.Reverse();



                foreach (double value in tempLevels)
                {
                    string currentLevel = String.Empty;
                    foreach (string levelName in column.Levels.Keys)
                    {
                        if (column.Levels[levelName] == value)
                        {
                            currentLevel = levelName;
                            break;
                        }
                    }


                    currentTotalLoad += column.TotalLoad;



                    // Sums beam self loads by each beam's level value, in ascending order of that
                    // value. The sum depends only on the column's connections, so the same lines
                    // repeat for every level of the column.
                    SortedDictionary<double, double> beamLoads = new SortedDictionary<double, double>();


                    foreach (FrameElementConnection connection in Connections.ConnectionsOf(column))
                    {
                        if (connection.ChildElement is BeamInsert)
                        {
                            BeamInsert beam = (BeamInsert)connection.ChildElement;

                            foreach (double yDistance in connection.ChildElement.Levels.Values)
                            {
                                if (!beamLoads.ContainsKey(yDistance))
                                {
                                    beamLoads.Add(yDistance, 0.0);
                                }

                                beamLoads[yDistance] += beam.SelfLoad;
 
                            }
                            
                        }


                    }

                    foreach (double load in beamLoads.Keys)
                    {
                        // Level values are divided by 1000 and rounded to three places. Example:
                        // 3000 prints as 3.
                        PlatformOperations.WriteLine("0; {0}; 0; {1}", Math.Round(load / 1000, 3),

                            beamLoads[load]);
 
                    }

                    // Summary line: column number, level/1000, the first insert's Mass/1000 and
                    // the running total.
                    PlatformOperations.WriteLine("{0}; {1}; {2}; {3}", column.ColumnNumber.ToString(),
                       Math.Round(value / 1000, 3), column.First().Mass / 1000 , currentTotalLoad);
                }


            }
        }
    }


}
