using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Multicad;
using Multicad.DatabaseServices;
using Multicad.Geometry;
using Multicad.Runtime;
using Multicad.Symbols;
using Multicad.AplicationServices;
using Multicad.Symbols.Tables;
using Multicad.Dimensions;

using System.Globalization;

namespace Reinforcements.Frame
{
	/// <summary>
	/// Класс логики визуализации каркасов. 
	/// </summary>
	public static class Utils
	{
		#region Utils

		public const double DefaultDimensionLineShift = 20;
		public const double DefaultPositionNoteRightOffset = 10;
		public const double DefaultPositionNoteTopOffset = 10;

		/// <summary>
		/// Метод получения пути к файлу ЭК таблиц.
		/// </summary>
		/// <param name="fileName">Имя файла ЭК таблиц, например:"4000.eqt"</param>
		/// <returns></returns>
		public static string GetFilePath(string fileName)
		{
			return McContext.GetDataPath(McContext.DataPathType.APP) + "\\Frame\\" + fileName;
		}
        /// <summary>
		/// Выводит в окно отладочных сообщений перечень свойств McPropertySource-объекта
		/// в формате xml
		/// </summary>
		/// <param name="objectId"></param>
		public static void DumpPropertiesToLog(McObjectId objectId)
		{
			var propertySource = objectId.GetObject().Cast<McPropertySource>();
			McObject obj = objectId.GetObject();

			// Writes the element as one XML-like element. Spaces in property names become
			// underscores, but values are not escaped.
			PlatformOperations.WriteLine(PlatformOperations.DebugMessageWriteMedia.InDebMon, "<element id=\"" + obj.ID.ToString() + "\"");
			foreach (var propertyName in propertySource.ObjectProperties.GetNames())
			{
				PlatformOperations.WriteLine(PlatformOperations.DebugMessageWriteMedia.InDebMon, "\t" + propertyName.Trim().Replace(' ', '_') + "=\"" + Convert.ToString(propertySource.ObjectProperties[propertyName]) + "\"");
			}
			PlatformOperations.WriteLine(PlatformOperations.DebugMessageWriteMedia.InDebMon, "/>");
		}

		/// <summary>
		/// Возвращает значение свойства mcDbObject по его ObjectId и propertyName
		/// </summary>
		/// <param name="objectId">UID объекта, значение свойства которого нужно получить </param>
		/// <param name="propertyName">Имя свойства:  Count, Diameter, Position, Type, Handle и тд.</param>
		/// <returns></returns>
		public static string GetProperty(McObjectId objectId, string propertyName)
		{
			// Returns an empty string if there is no entity or the property is absent. Callers
			// cannot tell "missing" from an empty value.
			McDbObject mcDbObject = objectId.GetObject().Cast<McDbObject>();
			McDbEntity dbEntity = mcDbObject.Entity.DbEntity;
			if (dbEntity == null)
			{
				return string.Empty;
			}
			var pr = ((McPropertySource)dbEntity)
			  .ObjectProperties[propertyName];

			if (pr == null)
			{
				return string.Empty;
			}

			return pr.ToString();
		}



		public static double GetPropertyDouble(McObjectId objectId, string propertyName)
		{
			// Returns 0 when the entity or property is missing, when the value is neither a double
			// nor a string, and when a string fails to parse. A real 0 looks the same.
			McDbObject mcDbObject = objectId.GetObject().Cast<McDbObject>();
			McDbEntity dbEntity = mcDbObject.Entity.DbEntity;
			if (dbEntity == null)
			{
				return 0;
			}
			var pr = ((McPropertySource)dbEntity)
			  .ObjectProperties[propertyName];

			if (pr == null)
			{
				return 0;
			}

			// Only boxed doubles are unboxed. An int or float value falls through and yields 0.
			if (pr is double)
			{
				return (double)pr;
			}

			if (pr is string)
			{
				var prStr = (string)pr;
				double d;
				if (TryParse(prStr, out d)) return d;
			}

			return 0;
		}

		/// <summary>
		/// Задает значение свойства mcDbObject по его ID и propertyName
		/// </summary>
		/// <param name="objectId">UID объекта, значение свойства которого нужно получить </param>
		/// <param name="propertyName">Имя свойства:  Count, Diameter, Position, Type, Handle и тд.</param>
		/// <param name="propertyValue">Значение свойства</param>
		/// <returns></returns>
		public static void SetProperty(McObjectId objectId, string propertyName, object propertyValue)
		{
			McDbObject mcDbObject = objectId.GetObject().Cast<McDbObject>();

			var dbEntity = mcDbObject.Entity.DbEntity;
			if (dbEntity == null)
			{
				return;
			}
			// Only properties that already exist are written. Reading the property first turns an
			// unknown name, or a null current value, into a no-op.
			var pr = ((McPropertySource)dbEntity)
			  .ObjectProperties[propertyName];

			if (pr == null)
			{
				return;
			}
			((McPropertySource)dbEntity)
			  .ObjectProperties[propertyName] = propertyValue;
		}


		/// <summary>
		/// Преобразует строку в число: сначала в инвариантной культуре, затем в текущей,
		/// затем с заменой запятой на точку.
		/// </summary>
		/// <param name="stringValue">Исходная строка</param>
		/// <param name="doubleValue">Полученное число</param>
		/// <returns>true, если строку удалось преобразовать</returns>
		public static bool TryParse(string stringValue, out double doubleValue)
		{
			string trimmed = stringValue.Trim();
			double result = 0;
			// Tries the invariant culture first, so "1.5" reads as 1.5 whatever the machine
			// locale. The current culture comes next and catches "1,5" on locales with a decimal
			// comma. The comma-to-point swap is the last resort. Note that "1,500" parses as 1500
			// in the invariant culture, because Float does not allow thousands separators but the
			// first attempt still wins on many inputs. A null string throws at Trim.
			bool parsed = double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
			if (!parsed)
			{
				parsed = double.TryParse(trimmed, NumberStyles.Float, CultureInfo.CurrentCulture, out result);
				if (!parsed)
				{
					// Reached only when both culture parses fail. The result is 0 whenever parsed
					// is false.
					parsed = double.TryParse(trimmed.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
				}
			}
			doubleValue = result;
			return parsed;
		}


		/// <summary>
		/// Устанавливает вид по-умолчанию для McTable.
		/// </summary>
		/// <param name="mcdbObject"></param>
		/// <param name="view"></param>
		public static void SetView(McDbObject mcdbObject, string view)
		{
			// Writes the default view through the "strDesignName" property. If the object has no
			// such property, nothing changes.
			SetProperty(mcdbObject.ID, "strDesignName", view);
		}


		/// <summary>
		/// Метод для создания записки позиции с полкой.
		/// </summary>
		/// <param name="firstString">Строка, которая выводится в записке</param>
		/// <param name="pntNote">Точка, указывающая на часть, к которой дается примечание</param>
		/// <param name="spaceRight">Величина смещения заметки по оси X</param>
		/// <param name="spaceTop">Величина смещения заметки по оси Y</param>
		public static void CreatePositionNote(string firstString, Point3d pntNote, double spaceRight, double spaceTop)
		{
			// Создание объекта полкой позицией
			//------------------------------------------------------------
			McObject noteStorage = McObjectManager.Create(McNotePosition.TypeID);
			double cur_scale = McObjectManager.CurrentStyle.Scale;
			McNotePosition note = (McNotePosition)noteStorage;
			//------------------------------------------------------------

			note.FirstLine = firstString;
			note.Arrow = Arrows.AD_NONE;

			// Создаем точку, которая укажет конечное положение записки
			//------------------------------------------------------------
			Point3d pntPos = pntNote + new Vector3d(spaceRight * cur_scale, spaceTop * cur_scale, 0);

			//------------------------------------------------------------
			note.Origin = pntPos;                           // Вывод записки в уточненную точку
			note.Leader.AddSegment(pntNote, pntPos);        // Привязка указывающего отрезка
															//------------------------------------------------------------

			// Отрисовка созданного объекта
			//------------------------------------------------------------
			McObjectManager.Add2Document(noteStorage.Cast<McDbObject>());
			// Update is called after adding to the document, so the note is drawn with its final
			// geometry.
			note.DbEntity.Update();
			//------------------------------------------------------------
		}
		public static void CreateCombNote(string firstString, List<Point3d> notepoints)
		{
			// Создание гребенки позиции
			//------------------------------------------------------------
			McObject noteStorage = McObjectManager.Create(McNoteComb.TypeID);
			McNoteComb note = (McNoteComb)noteStorage;
			//------------------------------------------------------------

			note.Arrow = Arrows.AD_NONE;
			note.FirstLine = firstString;
			double cur_scale = McObjectManager.CurrentStyle.Scale;

			// Сортируем точки по координате X.
			// Начало выносной линии - самая левая точка
			// Конец выносной линии - самая правая точка.
			notepoints.Sort(Geometry.ComparePoint3d);

			// Start, End and every tick are offset by the same scaled shift of
			// DefaultDimensionLineShift along both X and Y. At scale 1 this is +20 on each axis,
			// so the comb line runs parallel to the points.
			note.Start = notepoints.First().Add(new Vector3d(DefaultDimensionLineShift * cur_scale, 
				DefaultDimensionLineShift * cur_scale, 0));
			note.End = notepoints.Last().Add(new Vector3d(DefaultDimensionLineShift * cur_scale, 
				DefaultDimensionLineShift * cur_scale, 0));

			//Отсечки для расстановки позиции.
			//------------------------------------------------------------
			for (int i = 0; i < notepoints.Count; i++)
			{
				Point3d point = notepoints[i];
				note.Leader.AddSegment(point, point.Add(new Vector3d(DefaultDimensionLineShift * cur_scale,
					DefaultDimensionLineShift * cur_scale, 0)));
			}

			// Отрисовка созданного объекта
			//------------------------------------------------------------
			McObjectManager.Add2Document(noteStorage.Cast<McDbObject>());
			note.DbEntity.Update();
			//------------------------------------------------------------
		}

		/// <summary>
		/// Метод для создания линейного размера. Размерная линия формируется с уступом для удобства отрисовки.
		/// </summary>
		/// <param name="pntDimLine1">Первая точка для простановки размера</param>
		/// <param name="pntDimLine2">Вторая точка для простановки размера</param>
		/// <param name="dimLineShift"> Смещение размерной линии относительно выбранных точек</param>
		public static void CreateLinearDimension(Point3d pntDimLine1, Point3d pntDimLine2, double dimLineShift)
		{
			double cur_scale = McObjectManager.CurrentStyle.Scale;
			// Points that coincide after rounding produce no dimension. This avoids a zero-length
			// direction and a perpendicular with no meaning.
			if (Geometry.RoundPoint(pntDimLine1) != Geometry.RoundPoint(pntDimLine2))
			{
				Vector3d dimensionVector = pntDimLine2 - pntDimLine1;
				// Places the dimension line at the midpoint, offset perpendicular by dimLineShift
				// scaled by the current style. For example, with a shift of 20 at scale 2, the
				// line sits 40 drawing units away, assuming GetPerpendicularVector returns a unit
				// vector.
				Point3d pntDimLinePosition = pntDimLine1 + (dimensionVector / 2) + dimLineShift * cur_scale * dimensionVector.GetPerpendicularVector();
				McLinearDimension dim = McObjectManager.Create(McLinearDimension.TypeID) as McLinearDimension;
				if (dim != null)
				{
					// The dimension is added to the document before its positions and direction
					// are set, and before PlaceObject runs.
					McObjectManager.Add2Document(((McObject)dim).Cast<McDbObject>());

					dim.Direction = pntDimLine2 - pntDimLine1;

					dim.SetPosition(0, pntDimLine1);
					dim.SetPosition(1, pntDimLine2);
					dim.LinePosition = pntDimLinePosition;
					dim.PlaceObject(McEntity.PlaceFlags.PF_POINTS | McEntity.PlaceFlags.PF_INTERNAL_RUN);
				}
			}
		}




		/// <summary>
		/// Метод для создания цепочки линейных размеров
		/// </summary>
		/// <param name="dimensionPoints">Коллекция точек для простановки размеров</param>
		/// <param name="dimLineShift">Смещение размерной линии относительно выбранных точек</param>
		public static void CreateDimensionChain(List<Point3d> dimensionPoints, double dimLineShift)
		{
			// Сортируем точки по координате X.
			dimensionPoints.Sort(Geometry.ComparePoint3d);

			for (int i = 1; i < dimensionPoints.Count; i++)
			{
				CreateLinearDimension(dimensionPoints[i - 1], dimensionPoints[i], dimLineShift);
			}
		}




		/// <summary>
		/// Получение таблицы спека из БД
		/// </summary>
		/// <param name="uid"></param>
		/// <returns></returns>
		public static McTable TableFromBase(long uid)
		{
			McTable table = new McTable();
			// Returns null when the template is missing, after printing a message to the command
			// line. Callers must check for null.
			if (table.LoadFromBase(uid))
			{
				return table;
			}
			else
			{
				PlatformOperations.WriteLine(PlatformOperations.DebugMessageWriteMedia.CommandLine, "Шаблон таблицы не найден.");
				return null;
			}

		}

		/// <summary>
		/// Метод для создания знака отметки уровня.
		/// </summary>
		/// <param name="level">Значение уровня в миллиметрах. Метод переводит его в метры, округляет и добавляет знак "+" для неотрицательных значений</param>
		/// <param name="secondString">Вторая строка к знаку, по умолчанию равна Н.у.м.</param>
		/// <param name="pntOrigin">точка, на которой установится знак отметки</param>
		/// <param name="quarter">Говорит о том, в каком квадранте должен быть расположена полка и стрелочка знака уровня.</param>
		public static void CreateLevelMark(double level, string secondString, Point3d pntOrigin, int quarter)
		{

			// Rounds to whole millimetres before dividing, then formats with three decimals. For
			// example, 12345.6 becomes 12346, then 12.346, giving "+12.346". Zero gets a "+" as
			// well: 0 gives "+0.000". A value like -0.4 rounds to -0, which compares >= 0 and also
			// gets "+". The "0.000" format uses the current culture, so the separator may be a
			// comma.
			double level_rounded = Math.Round(level, 0) / 1000;
			string levelString = level_rounded.ToString("0.000");
			if (level_rounded >= 0)
			{
				levelString = "+" + levelString;
			}
			CreateLevelMark(levelString, secondString, pntOrigin, quarter);
		}



		/// <summary>
		/// Метод для создания знака отметки уровня.
		/// </summary>
		/// <param name="firstString">Первая строка к знаку</param>
		/// <param name="secondString">Вторая строка к знаку, по умолчанию равна Н.у.м.</param>
		/// <param name="pntOrigin">точка, на которой установится знак отметки</param>
		/// <param name="quarter">Говорит о том, в каком квадранте должен быть расположена полка и стрелочка знака уровня.</param>
		public static void CreateLevelMark(string firstString, string secondString, Point3d pntOrigin, int quarter)
		{
			// Guards the mirroring logic below, which only understands quadrants 1 to 4.
			if (quarter < 1 || quarter > 4) { throw new ArgumentOutOfRangeException("Квадрант может быть только 1, 2, 3, 4"); }

			Guid levelMarkGuid = new Guid("a9b900a6-1b65-4f9c-bee9-d5751a9c4484");

			McObject levelMarkStorage = McObjectManager.Create(levelMarkGuid);
			McPropertySource levelMarkPropSource = levelMarkStorage.Cast<McPropertySource>();
			// The mark is added to the document before its properties are set and before it is
			// transformed.
			McObjectManager.Add2Document(levelMarkStorage.Cast<McDbObject>());
			levelMarkPropSource.ObjectProperties["Associative"] = false;
			levelMarkPropSource.ObjectProperties["Text"] = firstString;
			levelMarkPropSource.ObjectProperties["Comment"] = secondString;



			McDbObject dbObject = levelMarkStorage.ID.GetObject().Cast<McDbObject>();
			McDbEntity dbEntity = dbObject.Entity.DbEntity;
			// Quadrant 1 needs no mirroring. Quadrant 2 is mirrored across the Y axis, quadrant 4
			// across the X axis, and quadrant 3 across both. Mirroring is done about the origin,
			// before the move, so the following MoveTo decides the final placement.
			if (quarter == 2 || quarter == 3)
			{
				dbEntity.Transform(Matrix3d.Mirroring(new Line3d(new Point3d(0, 0, 0), new Point3d(0, 100, 0))));
			}
			if (quarter == 3 || quarter == 4)
			{
				dbEntity.Transform(Matrix3d.Mirroring(new Line3d(new Point3d(0, 0, 0), new Point3d(100, 0, 0))));
			}

			// Must run after the mirroring. The move aligns the bounding-box base point with
			// pntOrigin, and mirroring changes where that base point lies.
			MoveTo(levelMarkStorage.ID, pntOrigin);
			dbEntity.Update();
		}


		/// <summary>
		/// Перемещает объект mcObject по его UID на новую точку <paramref name="newPntOrigin"/>.
		/// </summary>
		/// <param name="mcID"></param>
		/// <param name="newPntOrigin"></param>
		private static void MoveTo(McObjectId mcID, Point3d newPntOrigin)
		{
			McDbEntity dbEntity;
			// Axis objects are reached through McAxisEntity. Every other object goes through
			// McDbObject.Entity.
			if (mcID.GetObject().GetType().ToString()== "Multicad.Symbols.McAxis")
            {
				var axis = (McAxisEntity)mcID.GetObject();
				dbEntity = axis.DbEntity;
            }
			else
            {
				McDbObject dbObject = mcID.GetObject().Cast<McDbObject>();
				dbEntity = dbObject.Entity.DbEntity;
			}
			
			McEntity mcEntity = dbEntity.Entity;
			// The move is relative. The shift is measured from the bounding-box base point, not
			// from any insertion point of the object.
			var deltaVector = newPntOrigin - mcEntity.DbEntity.BoundingBox.BasePoint;
			mcEntity.DbEntity.Transform(Matrix3d.Displacement(deltaVector));
		}


		/// <summary>
		/// Метод для создания выносного узла.
		/// </summary>
		/// <param name="node">Обозначение узла</param>
		/// <param name="note">Примечание</param>
		/// <param name="center">центр узла</param>
		public static void CreateNodeNote(string node, string note, Point3d center)
		{
			McObject noteStorage = McObjectManager.Create(McNoteKnot.TypeID);
			double cur_scale = McObjectManager.CurrentStyle.Scale;
			McNoteKnot knotNote = (McNoteKnot)noteStorage;
			knotNote.Knot = node;
			knotNote.Note = note;
			knotNote.Circle = false;
			// The ellipse is 6 by 4 paper units, multiplied by the current style scale.
			knotNote.XRadius = 6 * cur_scale;
			knotNote.YRadius = 4 * cur_scale;
			knotNote.Center = center;
			//Полка высовываеться из узла на +5 мм по X и +5 мм по Y.
			knotNote.Rack = new Point3d(center.X + 5 * cur_scale, center.Y + 5 * cur_scale, 0);
			McObjectManager.Add2Document(noteStorage.Cast<McDbObject>());

			knotNote.DbEntity.Update();
		}
		/// <summary>
		/// Метод для создания маркировки сечения \ разреза
		/// </summary>
		/// <param name="sectionName">Имя сечения</param>
		/// <param name="origin">Точка центра знака</param>
		/// <param name="isSection">True - будет создано сечение, false - будет создан разрез </param>
		public static void CreateSectionMark(string sectionName, Point3d origin, bool isSection)
		{
			// Объявляем переменную, которая будет нашим «Обозначением сечения»:
			McSymbolVS section;
			// Создаем объект
			section = McObjectManager.Create(McSymbolVS.TypeID) as McSymbolVS;
			// Задаем имя сечения:        
			((McEntityVS)section).Word = sectionName;
			// И Точку его расположения:
			section.Origin = origin;
			// Если пользователь выбрал создание сечения, задаем тип сечения:
			if (isSection)
				section.Type = McEntityVS.VSTypesType.REBPLOW_VS;
			// В противном случае задаем тип разреза:
			else
				section.Type = McEntityVS.VSTypesType.VS_CCW;

			// Добавляем созданное сечение в базу, чтобы данные объекты отображались в чертеже:
			McObjectManager.Add2Document(((McObject)section).Cast<McDbObject>());

			// Обновляем отображение знака сечения:
			section.DbEntity.Update();
		}

		/// <summary>
		/// Реализация выбора группы объектов.
		/// Отображает подсказку <paramref name="prompt"/> 
		/// и дает выбрать объекты на чертеже.
		/// </summary>
		/// <param name="prompt"></param>
		/// <returns></returns>
		public static McObjectId[] SelectObjects(string prompt)
		{
			return McObjectManager.SelectObjects(prompt);
		}



		/// <summary>
		/// Метод запроса точки у пользователя
		/// </summary>
		/// <param name="prompt"></param>
		/// <returns></returns>
		public static Point3d GetPoint(string prompt)
		{
			InputJig jig = new InputJig();
			InputResult res = jig.GetPoint(prompt);

			// Any result other than OK, including a user cancel, throws instead of returning a
			// point.
			if (res.Result != InputResult.ResultCode.RC_OK)
			{
				throw new System.Exception("Точка не выбрана");
			}

			return res.Point;
		}


		#endregion
	}
}
