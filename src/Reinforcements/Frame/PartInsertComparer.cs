/*
 * Treats two parts as equal when FrameElementComparer.CompareParts returns 0. The hash combines
 * RfPosition, Designation and RfName, so it agrees with equality only if equal parts share those
 * three strings.
 */
using System.Collections.Generic;

namespace Reinforcements.Frame {
    /// <summary>
    /// Сравнение деталей
    /// </summary>
    public sealed class PartInsertComparer : IEqualityComparer<PartInsert> {
        public bool Equals(PartInsert leftPart, PartInsert rightPart) {
            return FrameElementComparer.CompareParts(leftPart, rightPart) == 0;
        }

        public int GetHashCode(PartInsert part) {
            string hashString = part.RfPosition + part.Designation + part.RfName;
            return hashString.GetHashCode();
        }
    }
}
