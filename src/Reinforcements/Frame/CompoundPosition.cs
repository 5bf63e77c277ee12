/*
 * Holds a position label made of a prefix, a prefix number, a number and a suffix. ToString
 * renders it as prefix, prefix number, a dash, number and suffix, leaving out zero numbers.
 * CompareTo orders labels field by field in that same order, with empty strings before non-empty
 * ones. PrefixForType is a static lookup from an element type string to a prefix.
 */
using System;

namespace Reinforcements.Frame
{
    /// <summary>
    /// Сложная позиция.
    /// </summary>
    public class CompoundPosition : IComparable<CompoundPosition>
    {
        /// <summary>
        /// Префикс.
        /// </summary>
        public string Prefix { get; set; }

        /// <summary>
        /// ПРефиксное число.
        /// </summary>
        public int PrefixNumber { get; set; }

        /// <summary>
        /// Число.
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// Суффикс.
        /// </summary>
        public string Suffix { get; set; }

        public override string ToString()
        {
            string strPrefixNumber = string.Empty;
            // Zero counts as absent, so Prefix X, PrefixNumber 0, Number 12 and Suffix a render as
            // X-12a, and all-empty fields render as just the dash.
            if (PrefixNumber != 0)
            {
                strPrefixNumber = PrefixNumber.ToString();
            }

            string strNumber = string.Empty;
            if (Number != 0)
            {
                strNumber = Number.ToString();
            }

            return
                string.Format("{0}{1}-{2}{3}", Prefix, strPrefixNumber, strNumber, Suffix);
        }

        #region IComparable<CompoundPosition> Members

        public int CompareTo(CompoundPosition other)
        {
            // A null other is treated as greater, so this instance sorts before it.
            if (other == null)
            {
                return -1;
            }

            // Сравниваю по префиксу
            // Если префикс нулл, тут сложно
            if (string.IsNullOrEmpty(this.Prefix) && string.IsNullOrEmpty(other.Prefix))
            {
                // Больше проверять смысла не имеет.
                return 0;
            }
            // Я нулл, другой ненулл.
            else if (string.IsNullOrEmpty(this.Prefix))
            {
                return -1;
            }
            // Я ненулл, другой нулл.
            else if (string.IsNullOrEmpty(other.Prefix))
            {
                return 1;
            }

            // Если не null, но префиксы для сложнее.
            int comparePrefix = this.Prefix.CompareTo(other.Prefix);
            if (comparePrefix != 0)
            {
                return comparePrefix;
            }

            // Префиксы не null и равны. Сравнить префиксные числа.
            int comparePrefixNumber = this.PrefixNumber.CompareTo(other.PrefixNumber);
            if (comparePrefixNumber != 0)
            {
                return comparePrefixNumber;
            }

            // Сравнить числа в область номера.
            int compareNumber = this.Number.CompareTo(other.Number);
            if (compareNumber != 0)
            {
                return compareNumber;
            }

            // Разобраться с суффиксами.
            if (string.IsNullOrEmpty(this.Suffix) && string.IsNullOrEmpty(other.Suffix))
            {
                return 0;
            }
            else if (string.IsNullOrEmpty(this.Suffix))
            {
                return -1;
            }
            else if (string.IsNullOrEmpty(other.Suffix))
            {
                return 1;
            }

            int compareSuffix = this.Suffix.CompareTo(other.Suffix);
            if (compareSuffix != 0)
            {
                return compareSuffix;
            }

            // В результате сравнения ничего не нашли, значит они 1 в 1.
            return 0;
        }

        #endregion

        public static string PrefixForType(string strTheType)
        {
            // Matching is exact and case-sensitive; an unknown type, or null, falls to the default
            // and yields an empty string.
            switch (strTheType)
            {
                case "Balka":
                    {
                        return "БО";
                    }
                case "Beam":
                    {
                        return "Р";
                    }
                case "Girder":
                    {
                        return "РБ";
                    }
                case "BalconySlab":
                    {
                        return "БП";
                    }
                case "Slab":
                    {
                        return "П";
                    }
                case "Diafragm":
                    {
                        return "Д";
                    }
                case "Column":
                    {
                        return "K";
                    }
                default:
                    {
                        return string.Empty;
                    }
            }
        }
    }
}
