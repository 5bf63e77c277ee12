/*
 * Builds a structural frame model from the selected drawing objects and then computes position
 * marks for its columns and beams. Create sorts the selection into axes (kept in Sections) and
 * into column, part and beam lists, records the connections between those elements, and places
 * each element on the axes whose segment holds its origin; sections whose axes hold nothing are
 * dropped. SetPositionsForAll reads the lists filled by Create, groups columns by number, by
 * insert, by vertical stack and by position, and then numbers the beams. AutoAssignPositions
 * copies the computed positions into the elements, so it has to run after SetPositionsForAll.
 */
using Multicad;
using Multicad.DatabaseServices;
using Multicad.Geometry;
using Multicad.Symbols;
using Multicad.AplicationServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace Reinforcements.Frame
{
	// Sections - содержит набор осей.

	public class Frame : FrameData
	{
		/// <summary>
		/// Axes grouped into sections; GetObjectsFromDrawing fills it and
		/// AnalyzeElementsIntersections removes sections whose axes hold no elements.
		/// </summary>
		public SectionCollection Sections { get; set; }
		

		#region Initialization
		public Frame()
		{
			// Only Sections is created here, so a frame built this way stays empty until Create is
			// called.
			Initialize();
		}


		public Frame(McObjectId[] selectedObjects)
		{
			Initialize();
			// Initialize must come first because GetObjectsFromDrawing adds axes straight into
			// Sections.
			Create(selectedObjects);
		}


		private void Initialize()
		{
			Sections = new SectionCollection();
		}
		#endregion


		#region Obtaining frame elements from drawing
		/// <summary>Из всех объектов чертежа выделяет колонны и прочие элементы (КД Build)</summary>
		private void GetObjectsFromDrawing(McObjectId[] selectedObjects)
		{
			// An empty selection returns before timing starts, so nothing is logged.
			if (selectedObjects.Length == 0) { return; }
			Stopwatch stop = Stopwatch.StartNew();
			foreach (McObjectId objectId in selectedObjects)
			{
				// Ids that do not resolve to an object are skipped.
				McObject mcObject = objectId.GetObject();
				if (mcObject == null)
					continue;
				// Если объект является осевой линией
				if (mcObject is McAxisEntity)
				{
					// Axis objects go only into Sections and are never tested as frame elements.
					Sections.AddAxis(objectId);
					continue;
				}
				// Находит в чертеже все составные элементы конструкции
				if (mcObject != null && FrameElementInsert.IsAFrameElement(objectId))
					AddElement(objectId);
			}
			stop.Stop();
			PlatformOperations.WriteLine(PlatformOperations.DebugMessageWriteMedia.Debug, "Время получения объектов {0}", stop.ElapsedMilliseconds);
		}

		private void AddElement(McObjectId objectId)
		{
			// The "strTheType" property picks the list: "Column" goes to ColumnInserts, "Part"
			// goes to Parts, and any other value, null included, becomes a BeamInsert in
			// FrameElements. Each branch logs its creation time only when it exceeds 2 ms.
			string strTheType = Utils.GetProperty(objectId, "strTheType");
			if (strTheType == "Column")
			{
				Stopwatch stop = Stopwatch.StartNew();
				ColumnInsert columnInsert = new ColumnInsert(objectId);
				ColumnInserts.Add(columnInsert);
                stop.Stop();
                if (stop.ElapsedMilliseconds > 2)
                    PlatformOperations.WriteLine(PlatformOperations.DebugMessageWriteMedia.Debug, "Время создания колонны {1} в {2}: {0}", stop.ElapsedMilliseconds, columnInsert.ToString(), columnInsert.PntOrigin.ToString());
				return;
			}
			if (strTheType == "Part")
			{
				Stopwatch stop = Stopwatch.StartNew();
				PartInsert partInsert = new PartInsert(objectId);
				Parts.Add(partInsert);
                stop.Stop();
                if (stop.ElapsedMilliseconds > 2)
					PlatformOperations.WriteLine(PlatformOperations.DebugMessageWriteMedia.Debug, "Время создания соединительной детали {1} в {2}: {0}", stop.ElapsedMilliseconds, partInsert.ToString(), partInsert.PntOrigin.ToString());
				return;
			}
			Stopwatch stopwatch = Stopwatch.StartNew();
			BeamInsert beamInsert = new BeamInsert(objectId);
			FrameElements.Add(beamInsert);
            stopwatch.Stop();
            if (stopwatch.ElapsedMilliseconds > 2)
				PlatformOperations.WriteLine(PlatformOperations.DebugMessageWriteMedia.Debug, "Время создания элемента каркаса {1} в {2}: {0}", stopwatch.ElapsedMilliseconds, beamInsert.ToString(), beamInsert.PntOrigin.ToString());
        }


		#endregion


		#region Analysis and statistcs
		/// <summary>Создаем список соединений</summary>
		private void CreateListOfConnections()
		{
			// All three element kinds are merged into one list so that Connections can match
			// connection points across columns, beams and parts in a single pass.
			List<FrameElementInsert> frameElementInserts = new List<FrameElementInsert>();
			foreach (ColumnInsert columnInsert in ColumnInserts)
				frameElementInserts.Add(columnInsert);
			foreach (BeamInsert beamInsert in FrameElements)
				frameElementInserts.Add(beamInsert);
			foreach (PartInsert partInsert in Parts)
				frameElementInserts.Add(partInsert);
			Connections.AddToConnections(frameElementInserts);
		}


		/// <summary>Проверяем пересечения осей элементами конструкции</summary>
		private void AnalyzeElementsIntersections()
		{
			// For each axis, every rounded connection point that can lie on that axis is examined.
			// An element attached to such a point is placed on the axis only when its own origin
			// also lies roughly on the axis segment.
			Stopwatch stopwatch = Stopwatch.StartNew();
			// Для каждой оси
			foreach (Section section in Sections)
			{
				foreach (LinearAxis axis in section.Axes)
				{
					// This set is rebuilt for each axis. An element reached through several
					// connection points is handled only once per axis, even if its origin check
					// failed the first time, because it is added to the set whatever the result.
					HashSet<FrameElementInsert> alreadyMet = new HashSet<FrameElementInsert>();
					// Перебираем все точки подключения
					foreach (Point3d point3d in Connections.RoundedConnectionPoints.Keys)
					{
						// Точка подключения лежит на оси
						if (Geometry.CanPointBeOnAxis(axis, point3d))
						{
							foreach (FrameElementInsert connectedElement in Connections.RoundedConnectionPoints[point3d])
							{
								if (!alreadyMet.Contains(connectedElement))
								{
									if (connectedElement is ColumnInsert)
									{
										ColumnInsert columnInsert = (ColumnInsert)connectedElement;
										if (Geometry.IsRoughlyPointOnSegment(columnInsert.PntOrigin, axis))
										{
											section.AddLevels(columnInsert);
											Section.PositionOnAxis positionOnAxis = new Section.PositionOnAxis();
											positionOnAxis.FrameElement = columnInsert;
											// The position along the axis is the straight distance
											// from the axis start point to the column origin.
											positionOnAxis.DistanceFromOrigin = axis.StartPoint.DistanceTo(columnInsert.PntOrigin);
											axis.ObjectsOnAxis.Add(positionOnAxis);
											int axisNumber;
											// The axis number is stored only for axes whose name
											// parses as an integer, such as "3" becoming 3. If an
											// element lies on several numeric axes, the last one
											// processed wins.
											if (int.TryParse(axis.Name, out axisNumber))
											{
												columnInsert.AxisNumber = axisNumber;
												columnInsert.DistanceFromAxisOrigin = positionOnAxis.DistanceFromOrigin;
											}
										}
									}
									else if (connectedElement is BeamInsert)
									{
										BeamInsert frameInsert = (BeamInsert)connectedElement;
										if (Geometry.IsRoughlyPointOnSegment(frameInsert.PntOrigin, axis))
										{
											section.AddLevels(frameInsert);
											Section.PositionOnAxis positionOnAxis = new Section.PositionOnAxis();
											positionOnAxis.FrameElement = frameInsert;
											positionOnAxis.DistanceFromOrigin =
												axis.StartPoint.DistanceTo(frameInsert.PntOrigin);
											FrameElementConnection.RelativeDirection vectorRelativeDirection =
												Geometry.VectorsRelativeDirection(frameInsert.VecDirection, axis.Direction);
											// When the beam does not point the same way as the
											// axis, its stored distance is moved back by
											// DistanceBetweenColumns. For example, an origin 9000
											// from the axis start with DistanceBetweenColumns 6000
											// is stored as 3000.
											if (vectorRelativeDirection != FrameElementConnection.RelativeDirection.CoDirectional)
											{
												positionOnAxis.DistanceFromOrigin -=
													frameInsert.DistanceBetweenColumns;
											}
											axis.ObjectsOnAxis.Add(positionOnAxis);
											int axisNumber;
											if (int.TryParse(axis.Name, out axisNumber))
											{
												frameInsert.AxisNumber = axisNumber;
												frameInsert.DistanceFromAxisOrigin = positionOnAxis.DistanceFromOrigin;
											}
										}
									}
									else if (connectedElement is PartInsert)
									{
										PartInsert partInsert = (PartInsert)connectedElement;
										if (Geometry.IsRoughlyPointOnSegment(partInsert.PntOrigin, axis))
										{
											section.AddLevels(partInsert);
											Section.PositionOnAxis positionOnAxis = new Section.PositionOnAxis();
											positionOnAxis.FrameElement = partInsert;
											positionOnAxis.DistanceFromOrigin = axis.StartPoint.DistanceTo(partInsert.PntOrigin);
											axis.ObjectsOnAxis.Add(positionOnAxis);
											int axisNumber;
											if (int.TryParse(axis.Name, out axisNumber))
											{
												partInsert.AxisNumber = axisNumber;
												partInsert.DistanceFromAxisOrigin = positionOnAxis.DistanceFromOrigin;
											}
										}
									}
								}
								alreadyMet.Add(connectedElement);
							}
						}
					}
				}
			}
			{
				// Удаляем ненужные оси
				List<Section> emptyAxes = new List<Section>();
				foreach (Section section in Sections)
				{
					// The counts of all axes in the section are summed, so a section is removed
					// only when every one of its axes is empty.
					int axesCount = 0;
					foreach (LinearAxis axis in section.Axes)
						axesCount += axis.ObjectsOnAxis.Count;
					if (axesCount == 0)
						emptyAxes.Add(section);
				}
				foreach (Section section in emptyAxes)
					Sections.Remove(section.Name);
				foreach (ColumnInsert columnInsert in ColumnInserts)
				{
					// An AxisNumber of 0 is taken to mean the column never landed on a numeric
					// axis.
					if (columnInsert.AxisNumber == 0)
						PlatformOperations.WriteLine("Колонна {0} в {1} не попадает на цифровую ось. Номер позиции колонны не может быть корректно назначен",
							columnInsert.RfPosition, Geometry.RoundPoint(columnInsert.PntOrigin));
                    var entity = columnInsert.MultiObject.Entity;
                    var bb = entity.DbEntity.BoundingBox;
                    // A negative Z for the cross product of the bounding box directions means the
                    // entity's local frame is mirrored in plan. The drawing entity is then
                    // mirrored back about the line through its origin along VecDirection, and an
                    // error is written.
                    var crossZ = bb.Direction1.CrossProduct(bb.Direction2).Z;
                    if (crossZ < 0)
                    {
                        entity.DbEntity.Transform(Matrix3d.Mirroring(new Line3d(columnInsert.PntOrigin, columnInsert.VecDirection)));
                        PlatformOperations.WriteLine("ОШИБКА: Элемент отзеркален {0} {1}", columnInsert.RfPosition, columnInsert.PntOrigin);
                    }
                }
				foreach (BeamInsert beamInsert in FrameElements)
				{
                    var entity = beamInsert.MultiObject.Entity;
                    var bb = entity.DbEntity.BoundingBox;
                    if (bb.Direction1.CrossProduct(bb.Direction2).Z < 0)
                    {
                        entity.DbEntity.Transform(Matrix3d.Mirroring(new Line3d(beamInsert.PntOrigin, beamInsert.VecDirection)));
                        PlatformOperations.WriteLine("ОШИБКА: Элемент отзеркален {0} {1}", beamInsert.RfPosition, beamInsert.PntOrigin);
                    }
                    // Beams that no section reports as holding are only warned about; they stay in
                    // FrameElements.
                    if (!Sections.HasElement(beamInsert))
						PlatformOperations.WriteLine("Элемент {0} в {1} не попал на ось.", beamInsert.RfPosition, beamInsert.PntOrigin);
				}
				stopwatch.Stop();
				PlatformOperations.WriteLine(PlatformOperations.DebugMessageWriteMedia.Debug, "Время анализа объектов на осях {0}", stopwatch.ElapsedMilliseconds);
			}
		}
		#endregion


		#region Creating frame
		public void Create(McObjectId[] selectedObjects)
		{
			// The order matters. Elements must be loaded before connections are built, and
			// AnalyzeElementsIntersections walks Connections.RoundedConnectionPoints and the
			// section axes that the two calls before it prepare.
			GetObjectsFromDrawing(selectedObjects);

			CreateListOfConnections();

			Sections.AnalyzeAxesIntersections();

			AnalyzeElementsIntersections();
		}
		#endregion


		public void DumpFrameData()
		{

		}


		#region Позиции для колонн
		/// <summary>
		/// Сравнение по атрибуту «Обозначение» (только колонна/деталь/балка или их отстутствие)
		/// → Атрибут «Группа РП»
		/// → Глубинный атрибут «Смещение» по соединениям элементов.
		/// </summary>
		private int CompareColumnsByPosition(Column leftColumnInsert, Column rightColumnInsert)
		{
			// Null sorts before any column, and two nulls compare equal.
			if (leftColumnInsert == null && rightColumnInsert == null)
				return 0;
			if (rightColumnInsert == null)
				return 1;
			if (leftColumnInsert == null)
				return -1;
			// Атрибут «Обозначение» ГП
			string leftDesignation = leftColumnInsert.First().Designation;
			string rightDesignation = rightColumnInsert.First().Designation;
			int compareResult = leftDesignation.CompareTo(rightDesignation);
			if (compareResult != 0)
				return compareResult;
			// Атрибут «Группа РП» ГП 
			string leftRfName = leftColumnInsert.First().RfName;
			string rightRfName = rightColumnInsert.First().RfName;
			compareResult = leftRfName.CompareTo(rightRfName);
			if (compareResult != 0)
				return compareResult;
			// Глубинный атрибут «Смещение»
			List<FrameElementConnection> leftConnections = Connections.ConnectionsOf(leftColumnInsert);
			List<FrameElementConnection> rightConnections = Connections.ConnectionsOf(rightColumnInsert);
			// A column with more connections sorts later. When the counts are equal, connections
			// are compared pair by pair in list order, and the first difference decides.
			if (leftConnections.Count > rightConnections.Count)
				return 1;
			if (leftConnections.Count < rightConnections.Count)
				return -1;
			for (int i = 0; i < leftConnections.Count; i++)
			{
				int connectionsCompareResult = FrameElementComparer.FrameElementConnectionCompare(leftConnections[i], rightConnections[i]);
				if (connectionsCompareResult != 0)
					return connectionsCompareResult;
			}
			// Различий не найдено
			return 0;
		}
		/// <summary>Создаем список колонн</summary>
		private void SetColumnNumbers()
		{
			// Inserts are grouped by column number, and the groups are tagged 1, 2, 3 in
			// enumeration order. Each tag is then written into every insert of its group as
			// ColumnNumber.
			ColumnNumbers = new ElementsGroup<int, ColumnInsert>(ColumnInserts, FrameElementComparer.CompareColumnsByNumber);
			int groupNumber = 1;
			foreach (var group in ColumnNumbers)
			{
				group.Tag = groupNumber;
				groupNumber++;
			}
			Stopwatch stop = Stopwatch.StartNew();
			foreach (var group in ColumnNumbers)
				foreach (var columnInsert in group)
					columnInsert.ColumnNumber = group.Tag;
			stop.Stop();
			PlatformOperations.WriteLine(PlatformOperations.DebugMessageWriteMedia.Debug, "Время назначения номеров колонн в объекты {0}", stop.ElapsedMilliseconds);
		}
		///  <summary>Создаем формируем вспомогательные структуры колонн</summary>
		private void SetColumnInstances()
		{
			// Each group of inserts that match by insert becomes one Column holding those inserts.
			var insertGroups = new ElementsGroup<int, ColumnInsert>(ColumnInserts, FrameElementComparer.CompareColumnsByInsert);
			foreach (var group in insertGroups)
			{
				Column column = new Column();
				Columns.Add(column);
				foreach (var columnInsert in group)
					column.Add(columnInsert);
			}
		}
		///  <summary>Создаем колонки колонн</summary>
		private void SetColumnVerticalPositions()
		{
			Stopwatch stop = Stopwatch.StartNew();
			// Groups are enumerated from bottom to top. columnNumber increases, and floor
			// restarts, whenever the first column's ColumnNumber changes, so groups of one column
			// number are expected to be adjacent.
			ColumnVerticalPositions = new ElementsGroup<CompoundPosition, Column>(Columns, FrameElementComparer.CompareColumnsFromBottomToTop);
			int columnNumber = 0;
			int floor = 0;
			int lastColumnNumber = -1;
			foreach (var group in ColumnVerticalPositions)
			{
				Column first = group.Elements[0];
				if (first.ColumnNumber != lastColumnNumber)
				{
					columnNumber++;
					floor = 0;
					lastColumnNumber = first.ColumnNumber;
				}
				// The floor grows by the number of level keys of the group's first column, so it
				// counts levels cumulatively. For example, groups with 2 and then 1 levels under
				// one column number get floors 2 and 3.
				foreach (string unused in first.Levels.Keys)
					floor++;
				var newCompoundPosition = new CompoundPosition
				{
					Prefix = CompoundPosition.PrefixForType(first.First().StrTheType),
					PrefixNumber = columnNumber,
					Number = floor
				};
				group.Tag = newCompoundPosition;
				foreach (Column column in group)
				{
					column.Floor = floor;
					column.Position = newCompoundPosition;
				}
			}
			stop.Stop();
			PlatformOperations.WriteLine(PlatformOperations.DebugMessageWriteMedia.Debug, "Время анализа списка колонн по вертикали {0}", stop.ElapsedMilliseconds);
		}
		// компоновка и группировка элементов по схеме
		///  <summary>Создаем ряды колонн (ось) с колонками</summary>
		private void SetColumnPositions()
		{
			// Columns that compare equal by designation, RfName and connections share a group.
			// Each group is tagged with the smallest Position found by comparing each column's
			// Position against a running minimum that starts at null.
			ColumnPositions = new ElementsGroup<CompoundPosition, Column>(Columns, CompareColumnsByPosition);
			foreach (var tagAndColumns in ColumnPositions)
			{
				CompoundPosition minimalCompoundPosition = null;
				foreach (Column column in tagAndColumns)
					if (column.Position.CompareTo(minimalCompoundPosition) < 0)
						minimalCompoundPosition = column.Position;
				tagAndColumns.Tag = minimalCompoundPosition;
			}
			// After sorting, prefix numbers are renumbered without gaps. Tags with PrefixNumber 2,
			// 2 and 5 become 1, 1 and 2, and Number takes the first column's Floor.
			ColumnPositions.Sort();
			int columnNumber = 0;
			int lastColumnNumber = -1;
			foreach (var group in ColumnPositions)
			{
				if (lastColumnNumber != group.Tag.PrefixNumber)
				{
					lastColumnNumber = group.Tag.PrefixNumber;
					columnNumber++;
				}
				CompoundPosition newCompoundPosition = new CompoundPosition
				{
					Prefix = CompoundPosition.PrefixForType(group.Elements[0].First().StrTheType),
					PrefixNumber = columnNumber,
					Number = group.Elements[0].Floor
				};
				foreach (Column column in group)
				{
					column.Position = newCompoundPosition;
				}
				group.Tag = newCompoundPosition;
			}
		}
		#endregion
		#region Позиции для Каркаса
		private void SetBeamPositions()
		{
			// Suffix letters are taken in order from this string, and the index restarts for each
			// new type and RfName combination.
			string russianAlphabet = "абвгдежзиклмнопрстуфхцчшщыэюя";
			char[] additionalPartLetters = russianAlphabet.ToCharArray();
			int nextLetterIndex = 0;
			// FrameElements is sorted before grouping so that BeamsGroup and the comparisons with
			// the previous subgroup see beams in position and level order.
			FrameElements.Sort(FrameElementComparer.CompareBeamsByPositionAndLevel);
			BeamsGroup beamsGroup = new BeamsGroup(FrameElements);
			int beamNumber = 0;
			BeamInsert lastBeamInsert = null;
			string currentFirstPrefix = string.Empty;
			foreach (BeamsGroup.Subgroup beamsGroupSubgroup in beamsGroup)
			{
				BeamInsert beamInsert = beamsGroupSubgroup.Beams[0];
				string firstPrefix = beamInsert.StrTheType;
				string suffix = string.Empty;
				// Beam numbering restarts at 0 for each new StrTheType.
				if (currentFirstPrefix != firstPrefix)
				{
					beamNumber = 0;
					currentFirstPrefix = firstPrefix;
				}
				// A new type or RfName gets the next number. It gets the suffix "а" only for a
				// beam with parts or a diaphragm with additional parts, and the letter index then
				// moves to 1.
				if (FrameElementComparer.CompareBeamsByTypeRfName(lastBeamInsert, beamInsert) != 0)
				{
					beamNumber++;
					nextLetterIndex = 0;
					if (beamInsert.NumParts != 0 && beamInsert.IsABeam())
					{
						suffix = additionalPartLetters[nextLetterIndex].ToString();
						nextLetterIndex++;
					}
					if (beamInsert.IsADiafragm() && beamInsert.NumAddParts != 0)
					{
						suffix = additionalPartLetters[nextLetterIndex].ToString();
						nextLetterIndex++;
					}
				}
				else if (FrameElementComparer.CompareBeamsByAddParts(beamInsert, lastBeamInsert) != 0)
				{
					if (beamInsert.NumParts != 0 && beamInsert.IsABeam())
						suffix = additionalPartLetters[nextLetterIndex].ToString();
					if (beamInsert.IsADiafragm() && beamInsert.NumAddParts != 0)
						suffix = additionalPartLetters[nextLetterIndex].ToString();
					nextLetterIndex++;
				}
				CompoundPosition compoundPosition = new CompoundPosition
				{
					Prefix = CompoundPosition.PrefixForType(firstPrefix),
					Number = beamNumber,
					Suffix = suffix
				};
				// Each subgroup's beams are stored under their computed position, and
				// AutoAssignPositions later reads them from here.
				Beams.Add(compoundPosition, beamsGroupSubgroup.Beams);
				currentFirstPrefix = firstPrefix;
				lastBeamInsert = beamInsert;
			}
		}
		#endregion

		// назначение позиций

		public void SetPositionsForAll()
		{
			Stopwatch stop = Stopwatch.StartNew();
			// Each step depends on the one before it: Columns is filled by SetColumnInstances,
			// SetColumnPositions reads the Position and Floor set by SetColumnVerticalPositions,
			// and beams are numbered independently at the end.
			SetColumnNumbers();
			SetColumnInstances();
			SetColumnVerticalPositions();
			SetColumnPositions();
			SetBeamPositions();
			stop.Stop();
			PlatformOperations.WriteLine(PlatformOperations.DebugMessageWriteMedia.Debug, "Время расчета номеров и позиций всего {0}", stop.ElapsedMilliseconds);
		}

		public void AutoAssignPositions(bool overrideExisting)
		{
			Stopwatch stop = Stopwatch.StartNew();
			// With overrideExisting false, only elements whose RfPosition is null or empty receive
			// the group's tag. With it true, every element is overwritten. RfPosition holds the
			// tag's string form.
			foreach (var group in ColumnPositions)
				foreach (var column in group)
					foreach (ColumnInsert element in column)
						// Исключаем явно назначенные позиции, если не позволяет флаг
						if (overrideExisting)
						{
							element.Position = group.Tag;
							element.RfPosition = group.Tag.ToString();
						}
						else if (element.RfPosition == null || element.RfPosition == "")
					{
							element.Position = group.Tag;
							element.RfPosition = group.Tag.ToString();
						}

			stop.Stop();
			PlatformOperations.WriteLine(PlatformOperations.DebugMessageWriteMedia.Debug, "Время назначения позиций колоннам {0}", stop.ElapsedMilliseconds);
			stop = Stopwatch.StartNew();
			// Beams follow the same rule as columns, using the dictionary key as their position.
			foreach (var beamsPair in Beams)
				foreach (BeamInsert beamInsert in beamsPair.Value)
				{
					if (overrideExisting)
					{
						beamInsert.Position = beamsPair.Key;
						beamInsert.RfPosition = beamsPair.Key.ToString();
					}
					else if (beamInsert.RfPosition == null || beamInsert.RfPosition == "")
					{
						beamInsert.Position = beamsPair.Key;
						beamInsert.RfPosition = beamsPair.Key.ToString();
					}
				}
			stop.Stop();
			PlatformOperations.WriteLine(PlatformOperations.DebugMessageWriteMedia.Debug, "Время назначения позиций элементам каркаса {0}", stop.ElapsedMilliseconds);
		}
	}
}
