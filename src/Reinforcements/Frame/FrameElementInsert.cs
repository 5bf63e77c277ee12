/*
 * Wraps a drawing object that stands for a frame element and caches its custom properties, which
 * the constructor reads once through Utils. Most editable setters update the cached field and then
 * write the value back to the object, so the cache and the drawing stay in step. PntOrigin and
 * VecDirection are different: they move or rotate the entity's geometry. The level string is split
 * into a dictionary of levels multiplied by 1000, and the minimum and maximum are rebuilt every
 * time that string changes. Helpers find or ask for a template drawing keyed by UID, copy it into
 * a folder and open it.
 */
using System.Collections.Generic;
using System.Linq;
using Multicad;
using Multicad.DatabaseServices;
using Multicad.Geometry;
using System.IO;
using System;

namespace Reinforcements.Frame
{
    public class FrameElementInsert
    {

        #region fields

        /// <summary>
        /// Not read from the object in the constructor and never written back; it keeps its default
        /// until Position is assigned.
        /// </summary>
        private CompoundPosition _position;

        private string _strTheType;
        private string _strLevel;
        private double _minLevel;
        private double _maxLevel;
        /// <summary>
        /// Keys are the trimmed pieces of the level string; values are the parsed numbers times
        /// 1000.
        /// </summary>
        private Dictionary<string, double> _levels;
        /// <summary>
        /// Offset added to every level in ConnectionLevels.
        /// </summary>
        private double _yDistanceFromLevel;

        private string _rfName;
        private string _rfType;
        private string _designation;
        private double _massa;
        private string _rfPosition;
        private string _rfNote;
        private string _uid;

        /// <summary>
        /// Cache that the VecDirection getter refreshes from the bounding box, and that the setter
        /// uses as the angle it rotates from.
        /// </summary>
        private Vector3d _vecDirection;
        private Point3d _pntOrigin;

        #endregion

        /// <summary>
        /// значения свойства СТРОИТЕЛЬНЫЙ УРОВЕНЬ для элемента карказа. По индексам элементов совпадают со значениями уровней коннекции
        /// </summary>
        public List<double> ConnectionLevels
        {
            // Builds a new list on each call, so a caller changing it has no effect on the
            // element. Example: levels 0 and 3300 with YDistanceFromLevel 150 give 150 and 3450.
            get
            {
                List<double> result = new List<double>();
                foreach (double level in this.Levels.Values)
                {
                    result.Add(level + this.YDistanceFromLevel);
                }
                return result;
            }
        }

        #region constructor
        /// <summary>
        /// Throws a bare Exception when the id resolves to no object. MultiObject must be set
        /// first, because every read that follows uses its ID; IsAFrameElement checks some of the
        /// properties read here.
        /// </summary>
        public FrameElementInsert(McObjectId objectId)
        {
            if (objectId.GetObject() != null)
            {
                MultiObject = objectId.GetObject().Cast<McDbObject>();
            }
            else
            {
                throw new Exception();
            }

            _strTheType = Utils.GetProperty(this.MultiObject.ID, "strTheType");
            _rfName = Utils.GetProperty(this.MultiObject.ID, "rfName");
            _strLevel = Utils.GetProperty(this.MultiObject.ID, "strLevel");
            // Min and max are worked out here and again whenever StrLevel is set.
            _levels = ParseLevels(_strLevel);
            // If no piece of the level string parses, Levels is empty and both MinLevel and
            // MaxLevel stay NaN.
            _minLevel = MinLevelFromLevels(_levels);
            _maxLevel = MaxLevelFromLevels(_levels);
            _yDistanceFromLevel = Utils.GetPropertyDouble(this.MultiObject.ID, "yDistanceFromLevel");
            _rfType = Utils.GetProperty(this.MultiObject.ID, "rfType");
            _rfPosition = Utils.GetProperty(this.MultiObject.ID, "rfPosition");
            _designation = Utils.GetProperty(this.MultiObject.ID, "Designation");
            _massa = Utils.GetPropertyDouble(this.MultiObject.ID, "massa");
            _rfNote = Utils.GetProperty(this.MultiObject.ID, "rfNote");
            _uid = Utils.GetProperty(this.MultiObject.ID, "MCSUID");
            // The origin comes from three separate numeric properties whose names include a
            // trailing colon.
            double x = Utils.GetPropertyDouble(this.MultiObject.ID, "Origin point X:");
            double y = Utils.GetPropertyDouble(this.MultiObject.ID, "Origin point Y:");
            double z = Utils.GetPropertyDouble(this.MultiObject.ID, "Origin point Z:");
            _pntOrigin = new Point3d(x, y, z);
            McEntity mcEntity = this.MultiObject.Entity;
            _vecDirection = mcEntity.DbEntity.BoundingBox.Direction1;

        }
        #endregion



        #region properties

        /// <summary>
        /// Every Utils read and write in this class goes through this object's ID. Replacing it
        /// sends later setters to another object without reloading the cached fields.
        /// </summary>
        public McDbObject MultiObject
        {
            get;
            set;
        }

        /// <summary>
        /// The levels and the extremes are rebuilt before the new string is written to the object,
        /// so MinLevel, MaxLevel and ConnectionLevels reflect the value as soon as it is assigned.
        /// </summary>
        public string StrLevel
        {
            get { return _strLevel; }
            set
            {
                _strLevel = value;
                _levels = ParseLevels(_strLevel);
                _minLevel = MinLevelFromLevels(_levels);
                _maxLevel = MaxLevelFromLevels(_levels);
                Utils.SetProperty(this.MultiObject.ID, "strLevel", value);
            }
        }

        /// <summary>
        /// NaN when Levels is empty.
        /// </summary>
        public double MinLevel
        {
            get { return _minLevel; }
        }

        public double MaxLevel
        {
            get { return _maxLevel; }
        }

        public Dictionary<string, double> Levels
        {
            get { return _levels; }
        }

        /// <summary>
        /// Changing this shifts every ConnectionLevels value by the same amount.
        /// </summary>
        public double YDistanceFromLevel
        {
            get { return _yDistanceFromLevel; }
            set { _yDistanceFromLevel = value; Utils.SetProperty(this.MultiObject.ID, "yDistanceFromLevel", value); }
        }

        /// <summary>
        /// The value that IsABeam and IsADiafragm test; PartParamReader joins it with another
        /// element's value to form its lookup key.
        /// </summary>
        public string StrTheType
        {
            get { return _strTheType; }
        }
        public string RfType
        {
            get { return _rfType; }
        }
        public string RfName
        {
            get { return _rfName; }
        }
        public CompoundPosition Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public string RfPosition
        {
            get { return _rfPosition; }
            set { _rfPosition = value; Utils.SetProperty(this.MultiObject.ID, "rfPosition", value); }
        }

        public string Designation
        {
            get { return _designation; }
            set { _designation = value; Utils.SetProperty(this.MultiObject.ID, "Designation", value); }
        }

        /// <summary>
        /// Stored on the object under the property name "massa".
        /// </summary>
        public double Mass
        {
            get { return _massa; }
            set { _massa = value; Utils.SetProperty(this.MultiObject.ID, "massa", value); }
        }

        public string RfNote
        {
            get { return _rfNote; }
            set { _rfNote = value; Utils.SetProperty(this.MultiObject.ID, "rfNote", value); }
        }

        public string UID
        {
            get { return _uid; }
        }

        /// <summary>
        /// This and DistanceFromAxisOrigin live only in memory; they are neither read from nor
        /// written to the object.
        /// </summary>
        public int AxisNumber
        {
            get;
            set;
        }


        public double DistanceFromAxisOrigin
        {
            get;
            set;
        }

        /// <summary>
        /// The setter moves the entity by the difference between the new point and the cached one.
        /// Example: going from (0,0,0) to (100,50,0) moves it by (100,50,0). The Origin point
        /// properties are not written through Utils.
        /// </summary>
        public Point3d PntOrigin
        {
            get { return this._pntOrigin; }
            set
            {
                Vector3d vecTransform = value - _pntOrigin;
                _pntOrigin = value;
                this.MultiObject.Entity.DbEntity.Transform(Matrix3d.Displacement(vecTransform));
            }
        }

        public Vector3d VecDirection
        {
            // Each read refreshes the cache from the bounding box, so it follows any rotation made
            // elsewhere.
            get
            {
                McEntity mcEntity = this.MultiObject.Entity;

                _vecDirection = mcEntity.DbEntity.BoundingBox.Direction1;
                return this._vecDirection;
            }
            set
            {
                // Rotates about the Z axis through the cached origin, by the angle from the cached
                // direction to the new one as GetAngleTo returns it. Example: cached (1,0,0) and
                // new (0,1,0) give a quarter turn. The cache is not refreshed first, so it holds
                // whatever the last get or set left.
                McEntity mcEntity = this.MultiObject.Entity;
                Vector3d basis = new Vector3d(0, 0, 1);
                Point3d pntBase = this._pntOrigin;
                double angle = this._vecDirection.GetAngleTo(value, basis);
                mcEntity.DbEntity.Transform(Matrix3d.Rotation(angle, basis, pntBase));

                // The value is cached as given; the next read replaces it with the bounding-box
                // direction.
                this._vecDirection = value;
            }
        }

        #endregion


        /// <summary>
        /// Подготавливает свойства для матчкопи в копии этого закладного элемента .
        /// Реализованы БЕЗ учета типа закладного элемента.
        /// Для элементов одного типа и с одинаковым именем типа свойства будут одинаковыми.
        /// Если необходимо отличать свойства внутри одного типа, то требуется переопределение данного метода в отдельных классах
        /// </summary>
        public virtual void MatchCopyAttributes(McObjectId objectID)
        {
            // Copies six editable values onto another object. Type, UID, level offset and origin
            // are not copied.
            Utils.SetProperty(objectID, "strLevel", StrLevel);
            Utils.SetProperty(objectID, "rfPosition", RfPosition);
            Utils.SetProperty(objectID, "Designation", Designation);
            Utils.SetProperty(objectID, "rfName", RfName);
            Utils.SetProperty(objectID, "massa", Mass);
            Utils.SetProperty(objectID, "rfNote", RfNote);
        }

        /// <summary>
        /// If dir does not exist, the user picks a folder, and cancelling throws
        /// DirectoryNotFoundException. The template is copied to a name built from type, name and
        /// position, overwriting any file of that name, and the method returns whatever document is
        /// active after the open call.
        /// </summary>
        public McDocument GetCopiedDrawing(string dir, string template)
        {
            if (!Directory.Exists(dir))
            {
                System.Windows.Forms.FolderBrowserDialog outputFolderDialog = new System.Windows.Forms.FolderBrowserDialog();
                outputFolderDialog.Description = "Выберите папку для сохранения чертежей";
                outputFolderDialog.RootFolder = Environment.SpecialFolder.Desktop;
                if (outputFolderDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    throw new DirectoryNotFoundException();
                }
                dir = outputFolderDialog.SelectedPath;
            }
            string name = String.Format("{0} {1} ({2}). Установка дополнительных закладных деталей.dwg", _rfType, _rfName, _rfPosition);

            // Without this step a character such as '/' in the type or name would make the path
            // invalid; here it becomes a space.
            name = ReplaceInvalidFileNameChars(name);

            string file = Path.Combine(dir, name);
            File.Copy(template, file, true);

            PlatformOperations.OpenDocument(file);
            return McDocumentsManager.GetActiveDoc();
        }

        /// <summary>
        /// Replaces each invalid character one for one, so the length is unchanged.
        /// </summary>
        private static string ReplaceInvalidFileNameChars(string fileName)
        {
            string strRes = fileName;
            char[] invalidCharacters = Path.GetInvalidFileNameChars();
            foreach(char invalidChar in invalidCharacters)
            {
                strRes = strRes.Replace(invalidChar.ToString(), " ");
            }            
            return strRes;
        }

        /// <summary>
        /// Writes the view name to strDesignName. Free, like any other value not listed, falls to
        /// default and writes nothing.
        /// </summary>
        public void SetView(View view)
        {
            switch (view)
            {
                case View.Facade:
                    Utils.SetProperty(this.MultiObject.ID, "strDesignName", "Facade");
                    break;
                case View.Plan:
                    Utils.SetProperty(this.MultiObject.ID, "strDesignName", "Plan");
                    break;
                case View.Section:
                    Utils.SetProperty(this.MultiObject.ID, "strDesignName", "Section");
                    break;
                case View.Bottom:
                    Utils.SetProperty(this.MultiObject.ID, "strDesignName", "Bottom");
                    break;
                case View.RightSection:
                    Utils.SetProperty(this.MultiObject.ID, "strDesignName", "RightSection");
                    break;
                case View.Back:
                    Utils.SetProperty(this.MultiObject.ID, "strDesignName", "Back");                    
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Looks for "&lt;UID&gt;.dwg" through Utils.GetFilePath. If it is missing, a file dialog
        /// opens and its result is ignored; cancelling leaves an empty FileName, so the second
        /// check throws.
        /// </summary>
        public string GetTemplate()
        {
            string templatePath = Utils.GetFilePath(this.UID + ".dwg");
            if (!File.Exists(templatePath))
            {
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.Filter = "Чертежи DWG|*.dwg";
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                dlg.Multiselect = false;
                dlg.Title = String.Format("Шаблон чертежа для типа {0} имя {1}", this.RfType, this.RfName);
                dlg.ShowDialog();
                templatePath = dlg.FileName;
            }
            if (!File.Exists(templatePath))
            {
                throw new Exception("Не найден шаблон для " + RfType);
            }
            return templatePath;
        }

        /// <summary>
        /// A case-sensitive match against the three names in _strTheTypesForBeams.
        /// </summary>
        public bool IsABeam()
        {
            return _strTheTypesForBeams.Contains(_strTheType);
        }

        public bool IsADiafragm()
        {
            return this.StrTheType == "Diafragm";
        }

        #region static methods

        private static List<string> _strTheTypesForBeams = new List<string>(new string[] { "Balka", "Beam", "Girder" });

        /// <summary>
        /// Returns false unless the entity exists and has non-null strTheType, strLevel and all
        /// three origin properties. It does not check that the values parse.
        /// </summary>
        public static bool IsAFrameElement(McObjectId obj)
        {
            McDbObject dbObject = obj.GetObject().Cast<McDbObject>();
            McDbEntity dbEntity = dbObject.Entity.DbEntity;

            if (dbEntity == null)
            {
                return false;
            }
            if (dbEntity.ObjectProperties["strTheType"] == null)
            {
                return false;
            }
            if (dbEntity.ObjectProperties["strLevel"] == null)
            {
                return false;
            }
            if (dbEntity.ObjectProperties["Origin point X:"] == null)
            {
                return false;
            }
            if (dbEntity.ObjectProperties["Origin point Y:"] == null)
            {
                return false;
            }
            if (dbEntity.ObjectProperties["Origin point Z:"] == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Splits on ';' and trims each piece. A duplicate after trimming keeps its first entry,
        /// and pieces that Utils.TryParse rejects are skipped. Example: "0.0; 3.3;3.3" gives
        /// {"0.0": 0, "3.3": 3300}, provided both values parse.
        /// </summary>
        private static Dictionary<string, double> ParseLevels(string strLevels)
        {
            Dictionary<string, double> result = new Dictionary<string, double>();
            string[] levels = strLevels.Split(new char[] { ';' });
            foreach (string strLevel in levels)
            {
                var lvl = strLevel.Trim();
                if (!result.ContainsKey(lvl))
                {
                    double levelInMetres = 0;
                    if (Utils.TryParse(lvl, out levelInMetres))
                    {
                        result.Add(lvl, 1000 * levelInMetres);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// NaN marks "no value yet", so the first entry seeds the result; an empty dictionary
        /// returns NaN. Example: {0, 3300, -500} gives -500.
        /// </summary>
        private static double MinLevelFromLevels(Dictionary<string, double> levels)
        {
            double result = double.NaN;
            foreach (string strLevel in levels.Keys)
            {
                if (double.IsNaN(result))
                {
                    result = levels[strLevel];
                }
                if (levels[strLevel] < result)
                {
                    result = levels[strLevel];
                }
            }
            return result;
        }

        /// <summary>
        /// Mirrors MinLevelFromLevels with '&gt;'. Example: {0, 3300, -500} gives 3300; empty gives
        /// NaN.
        /// </summary>
        private static double MaxLevelFromLevels(Dictionary<string, double> levels)
        {
            double result = double.NaN;
            foreach (string strLevel in levels.Keys)
            {
                if (double.IsNaN(result))
                {
                    result = levels[strLevel];
                }
                if (levels[strLevel] > result)
                {
                    result = levels[strLevel];
                }

            }
            return result;
        }

        #endregion

        /// <summary>
        /// Order: type, position, designation, name, separated by single spaces.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} {1} {2} {3}", _rfType, _rfPosition, _designation, _rfName);
        }

        /// <summary>
        /// Free has no case in SetView, so choosing it leaves strDesignName unchanged.
        /// </summary>
        public enum View
        {
            Facade,
            Section,
            Plan,
            Back,
            RightSection,
            Bottom,
            Free            
        }
    }
}
