using System;
using System.Linq;
using Multicad.Geometry;

namespace Reinforcements.Frame
{
    /// <summary>
    /// Класс геометрических функций.
    /// </summary>
    public static class Geometry
    {
        /// <summary>
        /// Coordinates are rounded to one decimal place; 0.1 is the absolute tolerance used for
        /// every approximate test.
        /// </summary>
        private const int precision = 1;
        private const double tolerance = 0.1;

        /// <summary>
        /// Округлить координаты точки.
        /// </summary>
        /// <param name="pnt"></param>
        /// <returns></returns>
        public static Point3d RoundPoint(Point3d pnt)
        {
            double x = Math.Round(pnt.X, precision);
            double y = Math.Round(pnt.Y, precision);
            double z = Math.Round(pnt.Z, precision);

            return new Point3d(x, y, z);
        }

        /// <summary>
        ///	Компарер позиции. Если результат меньше 0, то левая точка левее или выше правой. 
        /// </summary>
        /// <param name="leftPoint"></param>
        /// <param name="rightPoint"></param>
        /// <returns></returns>
        public static int ComparePoint3d(Point3d leftPoint, Point3d rightPoint)
        {
            // Orders by Y first, then X, then Z, using exact comparisons with no tolerance.
            int compareResultY = leftPoint.Y.CompareTo(rightPoint.Y);
            if (compareResultY != 0)
                return compareResultY;

            int compareResultX = leftPoint.X.CompareTo(rightPoint.X);
            if (compareResultX != 0)
                return compareResultX;

            int compareResultZ = leftPoint.Z.CompareTo(rightPoint.Z);
            if (compareResultZ != 0)
                return compareResultZ;

            return 0;
        }

        /// <summary>
        /// Определить относительное расположение векторов.
        /// </summary>
        /// <param name="vec1"></param>
        /// <param name="vec2"></param>
        /// <returns></returns>
        public static FrameElementConnection.RelativeDirection VectorsRelativeDirection(Vector3d vec1, Vector3d vec2)
        {
            // Zero-length vectors give NaN components after the division, and every tolerance test
            // below is then false.
            Vector3d normalizeVectorFirst = (vec1 / vec1.Length);
            Vector3d normalizeVectorSecond = (vec2 / vec2.Length);

            Vector3d vecMultiply = normalizeVectorFirst.CrossProduct(normalizeVectorSecond);
            double dotProduct = normalizeVectorFirst.DotProduct(normalizeVectorSecond);

            // Parallel unit vectors have a near-zero cross product. Direction is then told apart
            // by the difference of their components.
            if (vecMultiply.Length < Geometry.tolerance)
            {
                if (Math.Abs(normalizeVectorFirst.X - normalizeVectorSecond.X) < Geometry.tolerance &&
                    Math.Abs(normalizeVectorFirst.Y - normalizeVectorSecond.Y) < Geometry.tolerance &&
                    Math.Abs(normalizeVectorFirst.Z - normalizeVectorSecond.Z) < Geometry.tolerance)
                {
                    return FrameElementConnection.RelativeDirection.CoDirectional;
                }
                else
                {
                    return FrameElementConnection.RelativeDirection.ContrDirectional;
                }
            }
            else if (Math.Abs(dotProduct) < Geometry.tolerance)
            {
                // The sign of Z decides the turn, so this only distinguishes perpendicular cases
                // for vectors lying in the XY plane.
                if (vecMultiply.Z > 0)
                {
                    return FrameElementConnection.RelativeDirection.Perpendicular;
                }
                else
                {
                    return FrameElementConnection.RelativeDirection.ContrPerpendicular;
                }
            }
            else
            {
                return FrameElementConnection.RelativeDirection.Free;
            }
        }

        /// <summary>
        /// Определяет примерно ли параллельны векторы. 
        /// </summary>
        /// <param name="vec1"></param>
        /// <param name="vec2"></param>
        /// <returns></returns>
        public static bool IsRoughlyParallel(Vector3d vec1, Vector3d vec2)
        {
            Vector3d vecMultiply = vec1.CrossProduct(vec2);

            // |a×b|/(|a||b|) is the sine of the angle. Below 0.1 means within about 5.7° of
            // parallel or antiparallel.
            double sin = vecMultiply.Length / (vec1.Length * vec2.Length);

            return sin < Geometry.tolerance;
        }

        /// <summary>
        /// Определяет примерно ли перпедникулярны векторы.
        /// </summary>
        /// <param name="vec1"></param>
        /// <param name="vec2"></param>
        /// <returns></returns>
        public static bool IsRoughlyPerpendicular(Vector3d vec1, Vector3d vec2)
        {
            double dotProduct = vec1.DotProduct(vec2);

            // The absolute cosine below 0.1 means the angle is within about 5.7° of 90°.
            double cos = Math.Abs(dotProduct / (vec1.Length * vec2.Length));

            return cos < Geometry.tolerance;
        }

        /// <summary>
        /// Определяет примерно ли точка на осевой линии.
        /// </summary>
        /// <param name="pnt"></param>
        /// <param name="axis"></param>
        /// <returns></returns>
        public static bool IsRoughlyPointOnSegment(Point3d pnt, LinearAxis axis)
        {
            Vector3d AB = new Vector3d(
                axis.EndPoint.X - axis.StartPoint.X,
                axis.EndPoint.Y - axis.StartPoint.Y,
                axis.EndPoint.Z - axis.StartPoint.Z);

            Vector3d AC = new Vector3d(
                pnt.X - axis.StartPoint.X,
                pnt.Y - axis.StartPoint.Y,
                pnt.Z - axis.StartPoint.Z);

            // |AB×AC|/|AB| is the distance from the point to the line.
            double dist = AB.CrossProduct(AC).Length;
            dist = dist / AB.Length;

            bool isNearLine = dist < Geometry.tolerance;

            // Projection parameter along AB: 0 at the start, 1 at the end, with 0.1 of slack on
            // each side.
            double projection = AC.DotProduct(AB) / AB.LengthSqrd;

            bool isWithinEnds = projection >= (0 - Geometry.tolerance) && projection <= (1 + Geometry.tolerance);

            if (isNearLine)
                return isWithinEnds;

            return false;
        }

        /// <summary>
        /// Есть ли пересечение у отрезков.
        /// </summary>
        /// <param name="axis1"></param>
        /// <param name="axis2"></param>
        /// <param name="pntIntersection">Точка пересечения, если не найдено, то (0, 0, 0).</param>
        public static bool IsRoughlyAxisIntersection(LinearAxis axis1, LinearAxis axis2, out Point3d pntIntersection)
        {
            pntIntersection = new Point3d();

            //		 r1----------r2
            //      /
            //    r1'                 
            //   /  
            //  /
            //r2'--------------r2''

            Point3d r1 = axis1.StartPoint;
            Point3d r2 = axis1.EndPoint;

            Point3d r1Prime = axis2.StartPoint;
            Point3d r2Prime = axis2.EndPoint;

            // The closest point on the line of axis1 to the line of axis2 is r1 + mua·d3.
            Vector3d d1 = r1 - r1Prime;
            Vector3d d2 = r2Prime - r1Prime;
            // Squared lengths are compared with 0.1, so segments shorter than about 0.316 are
            // rejected.
            if (d2.LengthSqrd < Geometry.tolerance)	// sub-epsilon segment
            {
                return false;
            }

            Vector3d d3 = r2 - r1;
            if (d3.LengthSqrd < Geometry.tolerance)	// sub-epsilon segment
            {
                return false;
            }

            double d21 = (d1.X * d2.X + d1.Y * d2.Y + d1.Z * d2.Z);
            double d32 = (d2.X * d3.X + d2.Y * d3.Y + d2.Z * d3.Z);
            double d31 = (d1.X * d3.X + d1.Y * d3.Y + d1.Z * d3.Z);
            double d22 = (d2.X * d2.X + d2.Y * d2.Y + d2.Z * d2.Z);
            double d33 = (d3.X * d3.X + d3.Y * d3.Y + d3.Z * d3.Z);
            double denom = (d33 * d22 - d32 * d32);

            // The denominator is near zero when the lines are parallel. It is an absolute
            // threshold, so it depends on the segment lengths.
            if (Math.Abs(denom) < Geometry.tolerance)   // parallel segments
            {
                return false;
            }

            double numer = (d21 * d32 - d31 * d22);

            double mua = numer / denom;

            // Дополнительная проверка
            // координаты точек исправляем, в соответствии с решениями ур-дений
            float resultPoint1X, resultPoint1Y, resultPoint1Z;

            // Rounded to float precision before the point is checked against both segments.
            resultPoint1X = (float)(r1.X + mua * d3.X);
            resultPoint1Y = (float)(r1.Y + mua * d3.Y);
            resultPoint1Z = (float)(r1.Z + mua * d3.Z);

            // Точка пересечения прямых AB и CD.
            pntIntersection = new Point3d(resultPoint1X, resultPoint1Y, resultPoint1Z);

            // Skew lines also give a closest point, so the point must lie near both segments to
            // count as an intersection.
            bool isOnAxis1 = IsRoughlyPointOnSegment(pntIntersection, axis1);
            bool isOnAxis2 = IsRoughlyPointOnSegment(pntIntersection, axis2);

            if (isOnAxis1)
                return isOnAxis2;

            return false;
        }

        /// <summary>
        /// Примерно ли точки находиться равны.
        /// </summary>
        /// <param name="leftPoint"></param>
        /// <param name="rightPoint"></param>
        public static bool IsPointsRoughlyCoincident(Point3d leftPoint, Point3d rightPoint)
        {
            bool xRes = Math.Abs(leftPoint.X - rightPoint.X) < Geometry.tolerance;
            bool yRes = Math.Abs(leftPoint.Y - rightPoint.Y) < Geometry.tolerance;
            bool zRes = Math.Abs(leftPoint.Z - rightPoint.Z) < Geometry.tolerance;

            if (xRes && yRes)
                return zRes;

            return false;
        }

        /// <summary>
        /// Возможно ли, что пересекаются боксы осевых. Боксы характеризуются минимальными и максимальными координатами точек каждой осевой. Если точки коррелируют, то осевые могут пересечься. 
        /// </summary>
        /// <param name="leftAxis"></param>
        /// <param name="rightAxis"></param>
        /// <returns></returns>
        public static bool CanAxesIntersect(LinearAxis leftAxis, LinearAxis rightAxis)
        {
            double minXLeftAxis = Math.Min(leftAxis.StartPoint.X, leftAxis.EndPoint.X);
            double maxXLeftAxis = Math.Max(leftAxis.StartPoint.X, leftAxis.EndPoint.X);

            double minYLeftAxis = Math.Min(leftAxis.StartPoint.Y, leftAxis.EndPoint.Y);
            double maxYLeftAxis = Math.Max(leftAxis.StartPoint.Y, leftAxis.EndPoint.Y);

            // Если обе точки правой осевой линии слева от левой осевой, то пересечения быть не может.
            if (rightAxis.StartPoint.X < minXLeftAxis && rightAxis.EndPoint.X < minXLeftAxis)
            {
                return false;
            }

            // Если обе точки правой осевой линии справа от левой осевой, то пересечения быть не может.
            if (rightAxis.StartPoint.X > maxXLeftAxis && rightAxis.EndPoint.X > maxXLeftAxis)
            {
                return false;
            }

            // Если обе точки правой осевой линии ниже левой осевой, то пересечения быть не может.
            if (rightAxis.StartPoint.Y < minYLeftAxis && rightAxis.EndPoint.Y < minYLeftAxis)
            {
                return false;
            }

            // Если обе точки правой осевой линии выше левой осевой, то пересечения быть не может.
            if (rightAxis.StartPoint.Y > maxYLeftAxis && rightAxis.EndPoint.Y > maxYLeftAxis)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Возможно ли попадание точки на осевую.
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="point3d"></param>
        /// <returns></returns>
        public static bool CanPointBeOnAxis(LinearAxis axis, Point3d point3d)
        {
            // The box and the point are rounded to one decimal; there is no tolerance.
            point3d = RoundPoint(point3d);
            double minX = Math.Round(Math.Min(axis.StartPoint.X, axis.EndPoint.X), Geometry.precision);
            double maxX = Math.Round(Math.Max(axis.StartPoint.X, axis.EndPoint.X), Geometry.precision);

            double minY = Math.Round(Math.Min(axis.StartPoint.Y, axis.EndPoint.Y), Geometry.precision);
            double maxY = Math.Round(Math.Max(axis.StartPoint.Y, axis.EndPoint.Y), Geometry.precision);

            if(point3d.X > maxX)
            {
                return false;
            }
            if(point3d.X < minX)
            {
                return false;
            }

            if(point3d.Y > maxY)
            {
                return false;
            }
            if(point3d.Y < minY)
            {
                return false;
            }
            return true;
        }
    }
}
