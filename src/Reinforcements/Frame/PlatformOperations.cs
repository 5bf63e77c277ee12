/*
 * Wraps Multicad calls for entity rotation and copying, opening, closing and merging documents, a
 * yes/no prompt and message output. AppendAllContentsToDocument uses GetDocumentExtentsXmax to
 * place the pasted content to the right of what the target already holds.
 */
using System;
using Multicad;
using Multicad.AplicationServices;
using Multicad.DatabaseServices;
using Multicad.Geometry;

namespace Reinforcements.Frame {
    public static class PlatformOperations {
        public static void PlanarRotate(McObjectId mcID, double angleRadians, Point3d rotationCenter, Vector3d vecNormal) {
            // Вращаем примитив вокруг точки
            var dbEntity = mcID.GetObject() as McDbEntity;
            // The rotation is about the axis along vecNormal that passes through rotationCenter.
            dbEntity.Transform(Matrix3d.Rotation(angleRadians, vecNormal, rotationCenter));
        }

        /// <summary>
        /// Clones the underlying entity, adds the clone to the document and returns the new
        /// object's ID; the source object is not changed.
        /// </summary>
        public static McObjectId Copy(McObjectId mcID) {
            var dbObject= mcID.GetObject().Cast<McDbObject>();
            var dbEntity = dbObject.Entity.Cast<McDbEntity>();
            var copiedEntity = dbEntity.Clone() as McDbEntity;
            McObjectManager.Add2Document(copiedEntity);
            return copiedEntity.ID;
        }

        public static void AppendAllContentsToDocument(string sourcePath, string targetPath) {
            // при спроектировании метода имелось ограничение - много файлов для вклейки не поддерживается
            // копирование идет в одно место (неочевидно как по нескольким местам копировать - 
            // мешают конфликты для идентичных координатами элементов разных файлов, и как лучше позиционировать документы - непонятно 

            var sourceDoc = McDocumentsManager.GetDocument(sourcePath);

            // target file
            var targetDoc = McDocumentsManager.GetDocument(targetPath);
            // When the target is not open yet, it is opened and looked up again so the shift and
            // copy below have a document to work on.
            if (targetDoc == null) {
                McDocumentsManager.OpenDocument(targetPath, true);
                targetDoc = McDocumentsManager.GetDocument(targetPath);
            }

            // whole drawing shifting
            var baseShiftX = GetDocumentExtentsXmax(targetDoc);
            // The shift equals the target's largest X, so the copies land to the right of its
            // content. With a target xmax of 5000, a source object at x = 100 is copied to 5100.
            var shiftMatrix = Matrix3d.Displacement(new Vector3d(baseShiftX, 0, 0));

            var sourceObjectsFilter = new ObjectFilter();
            sourceObjectsFilter.AddDoc(sourceDoc);
            sourceObjectsFilter.AllObjects = true;
            var sourceObjects = McObjectManager.SelectObjects(sourceObjectsFilter);
            foreach (var objId in sourceObjects) {
                var item = objId.GetObject().Cast<McDbObject>();
                // This moves the objects inside the source document itself; they are moved back
                // after the copy.
                item.Entity.DbEntity.Transform(shiftMatrix);
                item.Entity.DbEntity.Update();
            }
            // The objects are copied while they are still in their shifted positions.
            sourceDoc.CopyObjects(sourceObjects, targetDoc);
            var backMatrix = Matrix3d.Displacement(new Vector3d(-baseShiftX, 0, 0));
            foreach (var objId in sourceObjects) {
                var item = objId.GetObject().Cast<McDbObject>();
                item.Entity.DbEntity.Transform(backMatrix);
                item.Entity.DbEntity.Update();
            }
        }

        /// <summary>
        /// Returns true only when the chosen command has ID 1; the other answer, or any other
        /// result, gives false.
        /// </summary>
        public static bool CommandPromptYesOrNo(string prompt) {
            var jig = new InputJig();
            jig.SetInputOptions(InputJig.InputReturnMode.NoPromptReturn);
            jig.SetCommands("2;2;2;1/Y-Да/Yes;2/N-Нет/No");   // 1 - Д 2 - Н
            jig.GetTextInput(prompt);
            var result=jig.GetCommand();
            if (result.CommandID == 1) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The named document is made active before it is closed.
        /// </summary>
        internal static void CloseCurrentDoc(string fileName) {
            var doc=McDocumentsManager.GetDocument(fileName);
            doc.Activate();
            doc.Close();
        }

        public static double GetDocumentExtentsXmax() {
            var document = McDocumentsManager.GetActiveDoc();
            return GetDocumentExtentsXmax(document);
        }

        /// <summary>
        /// Takes the largest X over all object bounding boxes and skips infinite and NaN values.
        /// Because it starts at 0, an empty drawing, or one lying entirely at negative X, returns
        /// 0.
        /// </summary>
        public static double GetDocumentExtentsXmax(McDocument document) {
            double xmax = 0;
            var filter = new ObjectFilter();
            filter.AllObjects = true;
            filter.AddDoc(document);
            var allModelObjects = McObjectManager.SelectObjects(filter);
            foreach (var item in allModelObjects) {
                var dbObject = item.GetObject().Cast<McDbObject>();
                var objectXmax = dbObject.Entity.DbEntity.BoundingBox.GetMaximumPoint().X;
                if (!Double.IsInfinity(objectXmax) && !Double.IsNaN(objectXmax) && objectXmax>xmax) {
                    xmax = objectXmax;
                }
            }
            return xmax;
        }

        public static void OpenDocument(string fileName) {
            McDocumentsManager.OpenDocument(fileName, true, false);
        }

        /// <summary>
        /// Chooses where WriteLine sends a message; Debug produces no output.
        /// </summary>
        public enum DebugMessageWriteMedia {
            CommandLine,
            Debug,
            Notificator,
            InDebMon
        }

        public static void WriteLine(string message) {
            WriteLine(DebugMessageWriteMedia.CommandLine, message);
        }

        public static void WriteLine(string message, params Object[] parameter) {
            WriteLine(DebugMessageWriteMedia.CommandLine, message, parameter);
        }

        /// <summary>
        /// The message always passes through string.Format, even from the overloads without
        /// parameters, so braces in it are read as format items and literal ones must be doubled.
        /// CommandLine shows a notification, InDebMon goes to debug output, Notificator creates a
        /// notifier message, and Debug or any other value drops the message.
        /// </summary>
        public static void WriteLine(DebugMessageWriteMedia media, string message, params Object[] parameter) {
            var formattedMessage=string.Format(message, parameter);
            switch (media) {
                case DebugMessageWriteMedia.CommandLine:
                    McContext.ShowNotification(formattedMessage);
                    break;
                case DebugMessageWriteMedia.InDebMon:
                    McContext.DebugOutputMessage(formattedMessage);
                    break;
                case DebugMessageWriteMedia.Notificator:
                    McNotificator.CreateMessage(formattedMessage);
                    break;
                case DebugMessageWriteMedia.Debug:
                    break;
                default:
                    break;
            }
        }

    }
}
