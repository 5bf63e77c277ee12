/*
 * Writes one working drawing for each beam position and each column position, starting from a copy
 * of the template for its type. The position's first element picks the template and the copied
 * drawing. In the copy, every frame element whose MCSUID equals that element's UID takes the
 * position's attributes and its dimensions, and then the drawing is saved and closed. The folder
 * passes from one drawing to the next, so an empty folder, which means asking the user, lasts only
 * until the first drawing is written.
 */
using System.IO;
using Multicad;
using Multicad.DatabaseServices;

namespace Reinforcements.Frame {
    /// <summary>
    /// Рабочие чертежи: для каждой позиции балки и колонны копия шаблона чертежа её типа,
    /// где элементу даны атрибуты позиции, размеры и выноски деталей.
    /// </summary>
    public class DetailDrawing {
        private readonly Frame _plan;

        public DetailDrawing(Frame plan) {
            _plan = plan;
        }

        public void BeamDetailDrawings(bool askForWorkingFolder) {
            string folder = WorkingFolder(askForWorkingFolder);
            foreach (var beams in _plan.Beams) {
                // The first element stands for its whole group, and a group whose first element is
                // not a beam gets no drawing.
                BeamInsert beam = beams.Value[0];
                if (!beam.IsABeam())
                    continue;
                folder = MakeDrawing(beam, folder, id => new BeamInsert(id).AddDimensions());
            }
        }

        public void ColumnDetailDrawings(bool askForWorkingFolder) {
            string folder = WorkingFolder(askForWorkingFolder);
            foreach (var columns in _plan.ColumnPositions) {
                ColumnInsert column = columns.Elements[0].First();
                folder = MakeDrawing(column, folder, id => new ColumnInsert(id).AddDimensions());
            }
        }

        /// <summary>Пустая строка - папка будет запрошена у пользователя.</summary>
        private static string WorkingFolder(bool askForWorkingFolder) {
            if (askForWorkingFolder)
                return string.Empty;
            return Path.GetDirectoryName(McDocumentsManager.GetActiveDoc().FileName);
        }

        /// <summary>Возвращает папку, в которую записан чертёж.</summary>
        private static string MakeDrawing(FrameElementInsert element, string folder, System.Action<McObjectId> addDimensions) {
            string template = element.GetTemplate();
            McDocument drawing = element.GetCopiedDrawing(folder, template);
            var filter = new ObjectFilter();
            filter.AddDoc(drawing);
            filter.AllObjects = true;
            foreach (McObjectId id in McObjectManager.SelectObjects(filter)) {
                if (!FrameElementInsert.IsAFrameElement(id) || Utils.GetProperty(id, "MCSUID") != element.UID)
                    continue;
                element.MatchCopyAttributes(id);
                addDimensions(id);
            }
            // The drawing is saved and closed before the next one is made, and its folder is what
            // the next call receives.
            drawing.Save();
            PlatformOperations.CloseCurrentDoc(drawing.FileName);
            return Path.GetDirectoryName(drawing.FileName);
        }
    }
}
