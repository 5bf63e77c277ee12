/*
 * Supplies static comparison functions that return a negative, zero or positive value in the shape
 * of Comparison<T>, for sorting columns, beams, parts, connections and strings with embedded
 * numbers. Every element comparer first orders nulls, placing a null before a non-null value and
 * treating two nulls as equal. It then compares its keys in a fixed priority and returns at the
 * first difference. The beam comparers chain together: position builds on type and name and then
 * on part layout, and position-and-level adds the lowest level last.
 */
using System;

namespace Reinforcements.Frame {
    public static class FrameElementComparer {
        /// <summary>
        /// Orders by axis number, then by distance from the axis origin. Distances within 0.01 of
        /// each other count as equal, so 100.004 and 100.0 give 0.
        /// </summary>
        public static int CompareColumnsByNumber(ColumnInsert leftColumn, ColumnInsert rightColumn) {
            if (leftColumn == null && rightColumn == null) {
                return 0;
            }
            if (rightColumn == null) {
                return 1;
            }
            if (leftColumn == null) {
                return -1;
            }

            if (leftColumn.AxisNumber > rightColumn.AxisNumber) {
                return 1;
            }
            if (leftColumn.AxisNumber < rightColumn.AxisNumber) {
                return -1;
            }
            if (Math.Abs(leftColumn.DistanceFromAxisOrigin - rightColumn.DistanceFromAxisOrigin)>0.01) {
                if (leftColumn.DistanceFromAxisOrigin > rightColumn.DistanceFromAxisOrigin) {
                    return 1;
                }
                if (leftColumn.DistanceFromAxisOrigin < rightColumn.DistanceFromAxisOrigin) {
                    return -1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Uses the same axis and distance keys as CompareColumnsByNumber, then breaks ties by
        /// lowest level, then designation, then name.
        /// </summary>
        public static int CompareColumnsByInsert(ColumnInsert leftColumn, ColumnInsert rightColumn) {
            if (leftColumn == null && rightColumn == null) {
                return 0;
            }
            if (rightColumn == null) {
                return 1;
            }
            if (leftColumn == null) {
                return -1;
            }

            if (leftColumn.AxisNumber > rightColumn.AxisNumber) {
                return 1;
            }
            if (leftColumn.AxisNumber < rightColumn.AxisNumber) {
                return -1;
            }
            if (Math.Abs(leftColumn.DistanceFromAxisOrigin - rightColumn.DistanceFromAxisOrigin) > 0.01) {
                if (leftColumn.DistanceFromAxisOrigin > rightColumn.DistanceFromAxisOrigin) {
                    return 1;
                }
                if (leftColumn.DistanceFromAxisOrigin < rightColumn.DistanceFromAxisOrigin) {
                    return -1;
                }
            }
            // The level result is negated, so the column with the higher MinLevel sorts first.
            var minLevelsCompare = leftColumn.MinLevel.CompareTo(rightColumn.MinLevel);
            if (minLevelsCompare != 0) {
                return -minLevelsCompare;
            }
            var designationsCompare = leftColumn.Designation.CompareTo(rightColumn.Designation);
            if (designationsCompare != 0) {
                return designationsCompare;
            }
            var nameCompare = leftColumn.RfName.CompareTo(rightColumn.RfName);
            if (nameCompare != 0) {
                return nameCompare;
            }
            return 0;
        }

        /// <summary>
        /// Sorts by column number, then by lowest level ascending; the top-to-bottom variant below
        /// reverses only the level step.
        /// </summary>
        public static int CompareColumnsFromBottomToTop(Column leftColumn, Column rightColumn) {
            return CompareColumnsByVertical(leftColumn, rightColumn, true);
        }

        public static int CompareColumnsFromTopToBottom(Column leftColumn, Column rightColumn) {
            return CompareColumnsByVertical(leftColumn, rightColumn, false);
        }

        private static int CompareColumnsByVertical(Column leftColumn, Column rightColumn, bool fromBottomToTop) {
            if (leftColumn == null && rightColumn == null) {
                return 0;
            }
            if (rightColumn == null) {
                return 1;
            }
            if (leftColumn == null) {
                return -1;
            }
            var columnNumberCompare = leftColumn.ColumnNumber.CompareTo(rightColumn.ColumnNumber);
            if (columnNumberCompare != 0) {
                return columnNumberCompare;
            }
            var minLevelCompare = leftColumn.MinLevel.CompareTo(rightColumn.MinLevel);
            // Multiplying by -1 flips the level order without touching the column-number order.
            var coefVertSorting = fromBottomToTop ? 1 : -1;
            if (minLevelCompare != 0) {
                return coefVertSorting * minLevelCompare;
            }
            return 0;
        }

        /// <summary>
        /// Beams of equal type and name are ordered by part layout only when both are beams or both
        /// are diaphragms; a mixed pair compares as equal.
        /// </summary>
        public static int CompareBeamsByPosition(BeamInsert beam1, BeamInsert beam2) {
            var typeNameCompare = CompareBeamsByTypeRfName(beam1, beam2);
            // Two nulls compare equal inside CompareBeamsByTypeRfName and return here too.
            if (typeNameCompare != 0 || beam1 == null) {
                return typeNameCompare;
            }
            if (beam1.IsABeam() && beam2.IsABeam()) {
                return CompareBeamsByAddParts(beam1, beam2);
            }
            if (beam1.IsADiafragm() && beam2.IsADiafragm()) {
                return CompareBeamsByAddParts(beam1, beam2);
            }
            return 0;
        }

        public static int CompareBeamsByTypeRfName(BeamInsert beam1, BeamInsert beam2) {
            var nullCompare = CompareElementsAreNull(beam1, beam2);
            // Two nulls compare equal and return here too.
            if (nullCompare != 0 || beam1 == null) {
                return nullCompare;
            }
            // StrTheType decides first, then RfName, each through the string's own CompareTo.
            var typeCompare = beam1.StrTheType.CompareTo(beam2.StrTheType);
            if (typeCompare != 0) {
                return typeCompare;
            }
            var nameCompare = beam1.RfName.CompareTo(beam2.RfName);
            if (nameCompare != 0) {
                return nameCompare;
            }
            return 0;
        }

        public static int CompareBeamsByAddParts(BeamInsert beam1, BeamInsert beam2) {
            var nullCompare = CompareElementsAreNull(beam1, beam2);
            // Two nulls compare equal and return here too.
            if (nullCompare != 0 || beam1 == null) {
                return nullCompare;
            }
            // The six layout fields are compared in turn: NumParts, StepParts and LeftParts, then
            // NumAddParts, StepAddParts and LeftAddParts. The first unequal pair decides.
            if (beam1.NumParts > beam2.NumParts) {
                return 1;
            }
            if (beam1.NumParts < beam2.NumParts) {
                return -1;
            }
            if (beam1.StepParts > beam2.StepParts) {
                return 1;
            }
            if (beam1.StepParts < beam2.StepParts) {
                return -1;
            }
            if (beam1.LeftParts > beam2.LeftParts) {
                return 1;
            }
            if (beam1.LeftParts < beam2.LeftParts) {
                return -1;
            }
            if (beam1.NumAddParts > beam2.NumAddParts) {
                return 1;
            }
            if (beam1.NumAddParts < beam2.NumAddParts) {
                return -1;
            }
            if (beam1.StepAddParts > beam2.StepAddParts) {
                return 1;
            }
            if (beam1.StepAddParts < beam2.StepAddParts) {
                return -1;
            }
            if (beam1.LeftAddParts > beam2.LeftAddParts) {
                return 1;
            }
            if (beam1.LeftAddParts < beam2.LeftAddParts) {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 both when both arguments are null and when neither is, so callers also test
        /// the first argument to tell the all-null case from the case where comparison must go on.
        /// </summary>
        private static int CompareElementsAreNull(FrameElementInsert element1, FrameElementInsert element2) {
            if ((element1 == null) && (element2 == null)) {
                return 0;
            }
            if (element2 == null) {
                return 1;
            }
            if (element1 == null) {
                return -1;
            }
            return 0;
        }

        public static int CompareBeamsByPositionAndLevel(BeamInsert beam1, BeamInsert beam2) {
            var beamsByPositionCompare = CompareBeamsByPosition(beam1, beam2);
            if (beamsByPositionCompare != 0) {
                return beamsByPositionCompare;
            }
            // After the position keys, the lower MinLevel sorts first.
            var minLevelCompare = beam1.MinLevel.CompareTo(beam2.MinLevel);
            if (minLevelCompare != 0) {
                return minLevelCompare;
            }
            return 0;
        }

        public static int CompareParts(PartInsert leftPart, PartInsert rightPart) {
            if (leftPart == null && rightPart == null) {
                return 0;
            }
            if (rightPart == null) {
                return 1;
            }
            if (leftPart == null) {
                return -1;
            }
            // Orders by RfPosition, then Designation, then RfName.
            var rfPositionCompare = leftPart.RfPosition.CompareTo(rightPart.RfPosition);
            if (rfPositionCompare != 0) {
                return rfPositionCompare;
            }
            var designationCompare = leftPart.Designation.CompareTo(rightPart.Designation);
            if (designationCompare != 0) {
                return designationCompare;
            }
            var nameCompare = leftPart.RfName.CompareTo(rightPart.RfName);
            if (nameCompare != 0) {
                return nameCompare;
            }
            return 0;
        }

        public static int FrameElementConnectionCompare(FrameElementConnection leftConnection, FrameElementConnection rightConnection) {
            if (leftConnection == null && rightConnection == null) {
                return 0;
            }
            if (rightConnection == null) {
                return 1;
            }
            if (leftConnection == null) {
                return -1;
            }
            // Orders connections by parent element type, then Direction, then child element type.
            var compareParentType = leftConnection.ParentElement.StrTheType.CompareTo(rightConnection.ParentElement.StrTheType);
            if (compareParentType != 0) {
                return compareParentType;
            }

            var compareDirection = leftConnection.Direction.CompareTo(rightConnection.Direction);
            if (compareDirection != 0) {
                return compareDirection;
            }

            var compareChildType = leftConnection.ChildElement.StrTheType.CompareTo(rightConnection.ChildElement.StrTheType);
            if (compareChildType != 0) {
                return compareChildType;
            }
            return 0;
        }

        /// <summary>
        /// Natural order: runs of digits are compared by numeric value and other characters by
        /// their code, so A9 sorts before A10. Null and empty strings come first and are equal to
        /// each other.
        /// </summary>
        public static int CompareStringWithNumbers(string leftString, string rightString) {
            if (string.IsNullOrEmpty(leftString) && string.IsNullOrEmpty(rightString)) {
                return 0;
            }

            if (string.IsNullOrEmpty(leftString)) {
                return -1;
            }

            if (string.IsNullOrEmpty(rightString)) {
                return 1;
            }

            var i = 0;
            var j = 0;
            // The two indexes advance separately, because a digit run is consumed whole on each
            // side and the runs may differ in length.
            while (i < leftString.Length && j < rightString.Length) {
                if (Char.IsDigit(leftString[i]) && Char.IsDigit(rightString[j])) {
                    // Each run is built digit by digit in base ten, so the characters 1 and 2 give
                    // 12.
                    int number1 = (int)Char.GetNumericValue(leftString[i]);
                    i++;
                    while (i < leftString.Length && Char.IsDigit(leftString[i])) {
                        number1 = number1 * 10 + (int)Char.GetNumericValue(leftString[i]);
                        i++;
                    }

                    int number2 = (int)Char.GetNumericValue(rightString[j]);
                    j++;
                    while (j < rightString.Length && Char.IsDigit(rightString[j])) {
                        number2 = number2 * 10 + (int)Char.GetNumericValue(rightString[j]);
                        j++;
                    }

                    if (number1 < number2) {
                        return -1;
                    }
                    if (number1 > number2) {
                        return 1;
                    }
                } else {
                    if (leftString[i] < rightString[j]) {
                        return -1;
                    }
                    if (leftString[i] > rightString[j]) {
                        return 1;
                    }
                    i++;
                    j++;
                }
            }
            // Reached when one string ends while all compared parts matched, or when the numbers
            // matched though written differently. string.Compare then decides, as for A against A1
            // or A01 against A1.
            return string.Compare(leftString, rightString);
        }
    }
}
