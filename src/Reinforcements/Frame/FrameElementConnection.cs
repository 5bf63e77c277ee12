/*
 * Describes one joint between a parent frame element and a child element at a point, and
 * classifies the child's direction relative to the parent's when created. From that relation it
 * expands placement parameters into a list of parts. Each part sits at the joint point, faces the
 * parent direction rotated by the relation, and is offset from its level by a start distance plus
 * a fixed step per part. In AlignTop mode placement repeats for each child level, chosen by
 * whether a beam's top meets the column's top. Nested types carry one part placement, the rule for
 * matching a placed part against it, and the input parameters.
 */
using System;
using System.Collections.Generic;
using Multicad.Geometry;


namespace Reinforcements.Frame
{
    /// <summary>
    /// Класс соединения элементов каркаса
    /// </summary>
    public class FrameElementConnection
    {
        #region Перечисления соединений

        public enum RelativeDirection
        {
            CoDirectional           = 0, // Сонаправленные
            ContrDirectional        = 1, // Противонаправленные
            Perpendicular           = 2, // Перпендикулярные
            ContrPerpendicular      = 3, // Противоперпендикулярные
            Free                    = 4, // Произвольное соединение
        }
        
        #endregion


        /// <summary>
        /// Tolerance used by IsTopOfTheColumn; the difference in levels must be strictly below it.
        /// </summary>
        public const double MaxAllowedDifferenceInLevels = 50.0;

        #region Поля класса

        /// <summary>
        /// Ориентация соединения
        /// </summary>
        private RelativeDirection _direction;

        /// <summary>
        /// Родительский элемент
        /// </summary>
        private FrameElementInsert _parentElement;

        /// <summary>
        /// Дочерний элемент
        /// </summary>
        private FrameElementInsert _childElement;

        /// <summary>
        /// Точка соединения
        /// </summary>
        private Point3d _connectionPoint;

        #endregion

        #region Конструкторы

        public FrameElementConnection(FrameElementInsert parent, FrameElementInsert child)
        {
            // When no point is given, the parent's origin is used as the joint point.
            Create(parent, child, parent.PntOrigin);
        }

        /// <summary>
        /// Инициализация экземпляра класса
        /// </summary>
        /// <param name="parent">Родительский элемент</param>
        /// <param name="child">Дочерний элемент</param>
        public FrameElementConnection(FrameElementInsert parent, FrameElementInsert child, Point3d connectionPoint)
        {
            Create(parent, child, connectionPoint);
        }

  

        #endregion

        #region Свойства класса

        /// <summary>
        /// Направление соединения (углы)
        /// </summary>
        public RelativeDirection Direction
        {
            get { return _direction; }
        }

        /// <summary>
        /// Родительский элемент
        /// </summary>
        public FrameElementInsert ParentElement
        {
            get { return _parentElement; }
        }

        /// <summary>
        /// Дочерний элемент
        /// </summary>
        public FrameElementInsert ChildElement
        {
            get { return _childElement; }
        }

        /// <summary>
        /// Точка соединения
        /// </summary>
        public Point3d ConnectionPoint
        {
            get { return _connectionPoint; }
        }

        #endregion

        #region Закрытые методы

        private void Create(FrameElementInsert parent, FrameElementInsert child, Point3d connectionPoint)
        {
            _parentElement = parent;
            _childElement = child;
            _connectionPoint = connectionPoint;

            // Stays Free when the child is neither a beam nor a part.
            _direction = RelativeDirection.Free;


            if (child is BeamInsert)
            {
                // The vector runs from the joint to the beam's other end: if the origin from
                // Geometry.RoundPoint equals the joint point, PntEnd is used instead, so the
                // vector points along the beam away from the joint.
                Point3d beamDirectionPoint = Geometry.RoundPoint(child.PntOrigin);

                if (beamDirectionPoint == connectionPoint)
                {

                    beamDirectionPoint = ((BeamInsert)child).PntEnd;

                }

                Vector3d vector = beamDirectionPoint - connectionPoint;

                _direction = Geometry.VectorsRelativeDirection(parent.VecDirection, vector);
            }
            else
            if (child is PartInsert)
            {
                // A part is classified by its own direction vector against the parent's.
                _direction = Geometry.VectorsRelativeDirection(parent.VecDirection, child.VecDirection);
            }
        }

        public bool IsTopOfTheColumn(double level)
        {
            // Only a beam child on a column parent can meet the column top; every other pair gives
            // false.
            bool res = false;
            
            if (ChildElement is BeamInsert)
            {
                BeamInsert childBeam = (BeamInsert)ChildElement;

                if (ParentElement is ColumnInsert)
                {
                    ColumnInsert parentColumn = (ColumnInsert)ParentElement;


                    double topColumn = parentColumn.MaxLevel + parentColumn.H;
                    // Example: a column with MaxLevel 3000 and H 300 has its top at 3300; a beam
                    // at level 3000 with H 280 has its top at 3280; the difference of 20 is below
                    // 50, so the result is true.
                    double topBeam = level + childBeam.H;

                    if (Math.Abs(topColumn - topBeam) < FrameElementConnection.MaxAllowedDifferenceInLevels)
                    {
                        res = true;
                    }

                }
            }

            return res;


        }
        

        #endregion

        #region Открытые методы

        /// <summary>
        /// Текстовое описание со всеми параметрами соединения
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return String.Format("{0} {1} {2} {3}", 
                _connectionPoint.ToString(), 
                _parentElement.RfType,
                _childElement.RfType,
                Direction ); 
        }

        public class PartPlacementParameters
        {
            public Vector3d VecDirection { get; set; }
            public Point3d PntOrigin { get; set; } 
            public double YDistanceFromLevel { get; set; }
            public string StrLevel { get; set; }
            public string View { get; set; }

            public string UID { get; set; }
            public string DbMark { get; set; }

            /// <summary>
            /// By default a placement faces +X from the origin, with level distance 0 and empty
            /// strings.
            /// </summary>
            public PartPlacementParameters()
            {
                VecDirection = new Vector3d(1.0, 0.0, 0.0);
                PntOrigin = new Point3d(0.0, 0.0, 0.0);                
                YDistanceFromLevel = 0.0;
                StrLevel = String.Empty;
                View = String.Empty;
                UID = String.Empty;
                DbMark = String.Empty;

            }

            public bool PartSatisfies(PartInsert part)
            {
                bool res = false;

                // All four checks must hold: the same mark, the same level name, a CoDirectional
                // direction and an exact double match of the level distance. UID, PntOrigin and
                // View are not compared.
                if (part.RfPosition == DbMark
                 && part.StrLevel == StrLevel
                 && Geometry.VectorsRelativeDirection(part.VecDirection, VecDirection) == FrameElementConnection.RelativeDirection.CoDirectional
                 && part.YDistanceFromLevel == YDistanceFromLevel )
                {
                    res = true;
                }

                return res;

            }

            public override string ToString()
            {
                return String.Format("{0} {1} {2} {3}", PntOrigin, DbMark, StrLevel, YDistanceFromLevel);
            }

        }



        public class AdditionalPartsParams
        {
            public string UID { get; set; }

            public int NumParts { get; set; }
            public double DistanceFromOrigin { get; set; }
            public double StepParts { get; set; }

            public string DbMark { get; set; }
            public string ParentType { get; set; }
            public string ChildType { get; set; }

            public bool AlignTop { get; set; }
            public bool TopColumn { get; set; }

            public string ColumnJoint { get; set; }

            public AdditionalPartsParams() { }

            /// <summary>
            /// Copies every one of the ten properties.
            /// </summary>
            public AdditionalPartsParams(AdditionalPartsParams partParam)
            {
                ParentType = partParam.ParentType;
                ChildType = partParam.ChildType;
                DbMark = partParam.DbMark;
                UID = partParam.UID;
               
                
                AlignTop = partParam.AlignTop;
                TopColumn = partParam.TopColumn;

                DistanceFromOrigin = partParam.DistanceFromOrigin;
                NumParts = partParam.NumParts;
                StepParts = partParam.StepParts;

                ColumnJoint = partParam.ColumnJoint;
            }


            public override string ToString()
            {
                return String.Format("{0} {1} {2} {3}", ParentType, ChildType, DbMark, UID);
            }


        }




        public List<PartPlacementParameters> GetListOfPartPlacement(AdditionalPartsParams partParam)
        {

            List<PartPlacementParameters> partPlacementList = new List<PartPlacementParameters>();



            #region Parts on top
            
            // Without AlignTop, one set of parts is placed at the child's own level name and level
            // distance.
            if (!partParam.AlignTop)
            {
                partPlacementList.AddRange(CalculateIndividualPartPlacement(partParam, ChildElement.StrLevel, ChildElement.YDistanceFromLevel));
            }
            else
            {
                // With AlignTop, each child level is tried. IsTopOfTheColumn is false for a column
                // child, so a column child always takes the else branch.
                foreach (var kvp in ChildElement.Levels)
                {
                    double level = kvp.Value;
                    string strLevel = kvp.Key;


                    if (IsTopOfTheColumn(level))
                    {

                        // Top-of-column levels get parts only when the parameters ask for
                        // TopColumn and the parent column is marked IsTop.
                        if (partParam.TopColumn)
                        {
                            ColumnInsert column = ParentElement as ColumnInsert;

                            if (column != null && column.IsTop)
                            {
                                partPlacementList.AddRange(CalculateIndividualPartPlacement(partParam, strLevel, ChildElement.YDistanceFromLevel));
                            }
                        }
                    }
                    else
                    {
                        // Other levels get parts only for non-TopColumn parameters; a column child
                        // must also have an upper joint equal to ColumnJoint.
                        if (!partParam.TopColumn)
                        {
                            ColumnInsert column = ChildElement as ColumnInsert;

                            if (column != null)
                            {
                                if (column.DbUpperJoint != partParam.ColumnJoint)
                                    continue;
                            }

                            partPlacementList.AddRange(CalculateIndividualPartPlacement(partParam, strLevel, ChildElement.YDistanceFromLevel));
                        }
                    }


                    
                }
            }


            #endregion


            return partPlacementList;


        }

        private List<PartPlacementParameters> CalculateIndividualPartPlacement(AdditionalPartsParams partParam, string strLevel, double parentDistanceFromLevel)
        {
            List<PartPlacementParameters> list = new List<PartPlacementParameters>();

            // A NumParts of zero or less gives an empty list.
            for (int i = 0; i < partParam.NumParts; i++)
            {

                PartPlacementParameters part = new PartPlacementParameters();

                part.DbMark = partParam.DbMark;
                part.UID = partParam.UID;

                part.PntOrigin = this.ConnectionPoint;
                part.VecDirection = ParentElement.VecDirection;


                //Угол поворота
                double angle = 0;

                // The rotation about the Z axis follows the relation: Perpendicular turns 90°,
                // ContrDirectional 180° and ContrPerpendicular 270°, while CoDirectional and Free
                // keep the parent direction.
                if (Direction == FrameElementConnection.RelativeDirection.Perpendicular)
                {
                    angle = Math.PI / 2;
                }

                if (this.Direction == FrameElementConnection.RelativeDirection.ContrDirectional)
                {
                    angle = Math.PI;
                }

                if (this.Direction == FrameElementConnection.RelativeDirection.ContrPerpendicular)
                {
                    angle = 3 * Math.PI / 2;
                }



                part.VecDirection = part.VecDirection.RotateBy(angle, new Vector3d(0.0, 0.0, 1.0));


                part.View = "Plan";
                part.StrLevel = strLevel;


                // Example: DistanceFromOrigin 100, a base distance of 50, StepParts 200 and three
                // parts give 150, 350 and 550.
                part.YDistanceFromLevel = partParam.DistanceFromOrigin + parentDistanceFromLevel + i * partParam.StepParts;



                list.Add(part);
            }

            return list;
        }

        #endregion



    }
}
