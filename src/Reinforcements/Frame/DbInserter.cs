/*
 * Inserts a parametric part into the document and the current view. The part is built from its hex
 * UID string, and the given mark is written to both its dbMark and rfPosition properties.
 */
using System;
using Multicad;
using Multicad.DatabaseServices;
using Multicad.Geometry;
using Multicad.Objects;

namespace Reinforcements.Frame {
    public static class DbInserter {
        /// <summary>
        /// Вставляет деталь в документ.
        /// </summary>
        public static McObjectId CreatePart(String uid, String dbMark) {
            try{
                // The UID is read as hexadecimal; for example "1A" gives 26.
                long id = long.Parse(uid, System.Globalization.NumberStyles.HexNumber);
                McParametricObject partInDocument = new McParametricObject();
                partInDocument.Initialize(id);
                partInDocument.PlaceObject(McEntity.PlaceFlags.AddToDocument |
                                           McEntity.PlaceFlags.AddToCurrentView);
                McObjectId partId = partInDocument.ID;

                Utils.SetProperty(partId, "dbMark", dbMark);
                Utils.SetProperty(partId, "rfPosition", dbMark);

                return partId;
            }  catch (FormatException e) {
                PlatformOperations.WriteLine("Ошибка формата UID создаваемой детали:" + e.Message);
                // When the UID cannot be parsed, the message is printed and a default McObjectId
                // is returned. Other exceptions propagate.
                return new McObjectId();
            }
        }
    }
}
