/*
 * Registers the reinforcement frame commands. Each public command asks the user to select frame
 * plans, sometimes also asks for a point or a yes/no answer, and then calls an internal worker
 * with that selection. Each worker builds a Frame from the selected object ids. Most workers call
 * SetPositionsForAll before handing the frame to a part list, drawing, load calculator or part
 * creator; CreateSections and MarkColumns do not. An empty selection makes most workers and
 * commands return early, but ListOfParts, ListOfPartsByLevel and ColumnDetailDrawing still build a
 * frame from it.
 */
using System;
using Multicad.Runtime;
using Multicad;
using Multicad.Geometry;

namespace Reinforcements.Frame {

    public class Commands {

        /// <summary>
        /// Positions are set on the frame before the part list is built, and the silent flag is
        /// passed to both the list and its report.
        /// </summary>
        internal static void ListOfParts(McObjectId[] selectedObjects, bool silent) {
            Frame plan = new Frame(selectedObjects);
            plan.SetPositionsForAll();
            PartList partList = new PartList(plan, silent);
            // The constant selects the report table template; ListOfPartsByLevel differs only in
            // this value.
            partList.ReportTable(PartList.ListOfPartsTableTemplateId, silent);
        }

        internal static void ListOfPartsByLevel(McObjectId[] selectedObjects, bool silent) {
            Frame plan = new Frame(selectedObjects);
            plan.SetPositionsForAll();
            PartList partList = new PartList(plan, silent);
            partList.ReportTable(PartList.ListOfPartsByLevelTableTemplateId, silent);
        }

        internal static void DetailDrawing(McObjectId[] selectedObjects, bool askForWorkingFolder) {
            // With an empty selection this returns before any frame is built; ColumnDetailDrawing
            // has no such check.
            if (selectedObjects.Length == 0) return;
            Frame plan = new Frame(selectedObjects);
            plan.SetPositionsForAll();
            DetailDrawing detailDrawing = new DetailDrawing(plan);
            detailDrawing.BeamDetailDrawings(askForWorkingFolder);
        }

        internal static void ColumnDetailDrawing(McObjectId[] selectedObjects, bool askForWorkingFolder) {
            Frame plan = new Frame(selectedObjects);
            plan.SetPositionsForAll();
            DetailDrawing detailDrawing = new DetailDrawing(plan);
            detailDrawing.ColumnDetailDrawings(askForWorkingFolder);
        }

        /// <summary>
        /// redefineColumnLoads and silent go straight to the calculator; the interactive command
        /// passes silent as false.
        /// </summary>
        internal static void PrintColumnLoads(McObjectId[] selectedObjects, bool redefineColumnLoads, bool silent) {
            if (selectedObjects.Length == 0) return;
            Frame plan = new Frame(selectedObjects);
            plan.SetPositionsForAll();
            FrameColumnLoadsCalculator columnLoadCalculator = new FrameColumnLoadsCalculator(plan);
            columnLoadCalculator.PrintColumnLoads(redefineColumnLoads, silent);
        }

        internal static void PrintColumnConnectionsCheck(McObjectId[] selectedObjects, bool redefineColumnJoints) {
            if (selectedObjects.Length == 0) return;
            Frame plan = new Frame(selectedObjects);
            plan.SetPositionsForAll();
            FrameColumnLoadsCalculator columnLoadCalculator = new FrameColumnLoadsCalculator(plan);
            columnLoadCalculator.PrintColumnJointsCheck(redefineColumnJoints);
        }

        /// <summary>
        /// Positions are set first, and then AutoAssignPositions runs with the user's choice about
        /// redefining positions that are already assigned.
        /// </summary>
        internal static void AssignPositions(McObjectId[] selectedObjects, bool redefinePositions) {
            if (selectedObjects.Length == 0) return;
            Frame plan = new Frame(selectedObjects);
            plan.SetPositionsForAll();
            plan.AutoAssignPositions(redefinePositions);
        }

        internal static void AddParts(McObjectId[] selectedObjects){
            Frame plan = new Frame(selectedObjects);
            plan.SetPositionsForAll();
            FrameAddPartsCreator addPartsCreator = new FrameAddPartsCreator(plan);
            addPartsCreator.AddParts();
        }

        internal static void CreateSections(McObjectId[] selectedObjects, Point3d pntForSection) {
            // Any exception, including one from building the Frame, is caught and its message
            // written to the command line, so the command ends without rethrowing. Positions are
            // not set before the sections are drawn.
            try {
                Frame plan = new Frame(selectedObjects);
                plan.Sections.DrawSections(pntForSection);
            } catch (Exception e) {
                PlatformOperations.WriteLine("Ошибка создания разрезов: {0}", e.Message);
            }
        }

        /// <summary>
        /// One position note is placed at each column insert's origin with the default offsets.
        /// Positions are not set here, so each note shows whatever RfPosition already holds.
        /// </summary>
        internal static void MarkColumns(McObjectId[] selectedObjects) {
            Frame plan = new Frame(selectedObjects);
            foreach (ColumnInsert columnInsert in plan.ColumnInserts) {
                string mark = columnInsert.RfPosition;
                Utils.CreatePositionNote(mark, columnInsert.PntOrigin, Utils.DefaultPositionNoteRightOffset, Utils.DefaultPositionNoteTopOffset);
            }
        }

        /// <summary>
        /// The string in the attribute is the command name the user types; each command pairs with
        /// the internal worker of the same name.
        /// </summary>
        [CommandMethod("RfListOfPartsByLevel")]
        public static void CommandListOfPartsByLevel() {
            McObjectId[] selectedObjects = Utils.SelectObjects("Выберите планы каркаса");
            ListOfPartsByLevel(selectedObjects, false);
        }

        [CommandMethod("RfListOfParts")]
        public static void CommandListOfParts(){
            McObjectId[] selectedObjects = Utils.SelectObjects("Выберите планы каркаса");
            ListOfParts(selectedObjects, false);
        }

        /// <summary>
        /// Создание рабочих чертежей.
        /// </summary>
        [CommandMethod("RfDetailDrawing", CommandFlags.Session)]
        public static void CommandDetailDrawing(){
            McObjectId[] selectedObjects = Utils.SelectObjects("Выберите планы каркаса");
            DetailDrawing(selectedObjects, true);
        }

        [CommandMethod("RfColumnSection", CommandFlags.Session)]
        public static void CommandColumnSection() {
            McObjectId[] selectedObjects = Utils.SelectObjects("Выберите планы каркаса");
            // The section insertion point is asked for only when something was selected.
            if (selectedObjects.Length == 0) return;
            Point3d pntForSection = Utils.GetPoint("Укажите точку вставки сечения");
            CreateSections(selectedObjects, pntForSection);
        }

        /// <summary>
        /// Получить нагрузки на колонну.
        /// </summary>
        [CommandMethod("RfPrintColumnLoads")]
        public static void CommandPrintColumnLoads() {
            McObjectId[] selectedObjects = Utils.SelectObjects("Выберите планы каркаса");
            if (selectedObjects.Length == 0) return;
            // The yes/no answer becomes the redefine flag; the loads are printed interactively,
            // since silent is false.
            bool redefineColumnLoads = PlatformOperations.CommandPromptYesOrNo("Изменить несущую способность колонн?");
            PrintColumnLoads(selectedObjects, redefineColumnLoads, false);
        }

        [CommandMethod("RfPrintColumnConnectionCheck")]
        public static void CommandPrintColumnConnectionCheck() {
            McObjectId[] selectedObjects = Utils.SelectObjects("Выберите планы каркаса");
            if (selectedObjects.Length == 0) return;
            // The yes/no answer decides whether column joints are redefined before the check is
            // printed.
            bool redefineColumnJoints = PlatformOperations.CommandPromptYesOrNo("Изменить стыки колонн?");
            PrintColumnConnectionsCheck(selectedObjects, redefineColumnJoints);
        }

        [CommandMethod("RfAssignPositions")]
        public static void CommandAssignPositions() {
            McObjectId[] selectedObjects = Utils.SelectObjects("Выберите планы каркаса");
            if (selectedObjects.Length == 0) return;
            // The yes/no answer decides whether positions already assigned are replaced.
            bool redefinePositions = PlatformOperations.CommandPromptYesOrNo("Изменить назначенные позиции?");
            AssignPositions(selectedObjects, redefinePositions);
        }

        [CommandMethod("RfAddParts", CommandFlags.Session)]
        public static void CommandAddParts(){
            McObjectId[] selectedObjects = Utils.SelectObjects("Выберите планы каркаса");
            if (selectedObjects.Length == 0) return;
            AddParts(selectedObjects);
        }

        [CommandMethod("RfColumnDetailDrawing", CommandFlags.Session)]
        public static void CommandColumnDetailDrawing() {
            McObjectId[] selectedObjects = Utils.SelectObjects("Выберите планы каркаса");
            // Prompts for a working folder, since askForWorkingFolder is true.
            ColumnDetailDrawing(selectedObjects, true);
        }

        [CommandMethod("RfMarkColumns", CommandFlags.Session)]
        public void CommandMarkColumns() {
            McObjectId[] selectedObjects = Utils.SelectObjects("Выберите планы каркаса");
            if (selectedObjects.Length == 0) return;
            MarkColumns(selectedObjects);
        }
    }
}
