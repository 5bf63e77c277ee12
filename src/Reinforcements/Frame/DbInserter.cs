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
                long id = long.Parse(uid, System.Globalization.NumberStyles.HexNumber);
                McParametricObject reinforcementInDocument = new McParametricObject();
                reinforcementInDocument.Initialize(id);
                reinforcementInDocument.PlaceObject(McEntity.PlaceFlags.AddToDocument |
                                                    McEntity.PlaceFlags.AddToCurrentView);
                McObjectId foundJointInDocument = reinforcementInDocument.ID;

                Utils.SetProperty(foundJointInDocument, "dbMark", dbMark);
                // The position is initialized to the same value as the database mark.
                Utils.SetProperty(foundJointInDocument, "rfPosition", dbMark);

                return foundJointInDocument;
            }  catch (FormatException e) {
                PlatformOperations.WriteLine("Ошибка формата UID создаваемой детали:" + e.Message);
                return new McObjectId();
            }
        }
    }
}
