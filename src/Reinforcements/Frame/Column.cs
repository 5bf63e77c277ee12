/*
 * Groups the ColumnInsert objects of one column and serves them as a list, an indexer and an
 * enumerable. Add appends an insert and overwrites the cached levels, number, self load and
 * minimum level with that insert's values, so the last added insert decides them. The ColumnNumber
 * and IsTop setters push the value down to every insert already held. First, IsTop's getter and
 * ToString need at least one insert.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Reinforcements.Frame
{
    public class Column : IEnumerable<ColumnInsert>
    {
        private int _columnNumber;
        private Dictionary<string, double> _levels;

        /// <summary>
        /// Cached by Add from the most recently added insert; nothing else updates it.
        /// </summary>
        private double _minLevel;

        private double _selfColumnLoad;

        private List<ColumnInsert> _columnInserts;

        public Column()
        {
            _columnInserts = new List<ColumnInsert>();
            _levels = new Dictionary<string, double>();
            // int.MinValue marks a number not yet set; Add replaces it with the added insert's
            // number.
            _columnNumber = int.MinValue;
        }

        /// <summary>
        /// Номер колонны.
        /// </summary>
        public int ColumnNumber
        {
            get { return _columnNumber; }
            // Propagates to inserts already in the list only; a later Add resets the cached number
            // to that insert's own number, so set this after adding.
            set 
            {
                _columnNumber = value;

                foreach (ColumnInsert column in _columnInserts)
                {
                    column.ColumnNumber = value;
                }
            }
        }

        /// <summary>
        /// Характерный для этой колонны этаж.
        /// </summary>
        public int Floor { get; set; }

        /// <summary>
        /// Расчётная нагрузка.
        /// </summary>
        public double SelfColumnLoad
        {
            get { return _selfColumnLoad; }
        }

        public double BeamLoad { get; set; }

        /// <summary>
        /// Sum of the cached self load and the externally set beam load, e.g. 12.5 + 3.0 gives
        /// 15.5.
        /// </summary>
        public double TotalLoad
        {
            get { return _selfColumnLoad + BeamLoad; }
        }

        /// <summary>
        /// Сложная позиция.
        /// </summary>
        public CompoundPosition Position { get; set; }

        /// <summary>
        /// Список уровней колонны.
        /// </summary>
        public Dictionary<string, double> Levels
        {
            get { return _levels; }
        }

        /// <summary>
        /// Самый нижний этаж колонны. 
        /// </summary>
        public double MinLevel 
        {
            get { return _minLevel; }
        }

        public bool IsTop
        {
            // Reads only the first insert, so it throws ArgumentOutOfRangeException from the list
            // when the column is empty.
            get { return First().IsTop; }
            set
            {
                foreach (ColumnInsert column in _columnInserts)
                {
                    column.IsTop = value;
                }
            }
        }

        /// <summary>
        /// Добавить колонну к списку.
        /// </summary>
        /// <param name="column"></param>
        public void Add(ColumnInsert column)
        {
            _columnInserts.Add(column);
            // Levels now refers to the dictionary the insert returns.
            _levels = column.Levels;
            // An empty level list gets a single "0.000" entry at value 0 after the message, so
            // Levels is not left empty after Add.
            if (_levels.Count == 0)
            {
                PlatformOperations.WriteLine("ОШИБКА: Список уровней колонны {0} в {2} пуст. Вероятно, неверно задана отметка {1}",
                    column.RfName, column.StrLevel, column.PntOrigin);
                _levels.Add("0.000", 0);
            }
            _columnNumber = column.ColumnNumber;
            _selfColumnLoad = column.SelfLoad;
            _minLevel = column.MinLevel;
        }

        /// <summary>
        /// Первая колонна из списка.
        /// </summary>
        /// <returns></returns>
        public ColumnInsert First()
        {
            // Throws ArgumentOutOfRangeException when no insert has been added.
            return _columnInserts[0];
        }

        public override string ToString()
        {
            // Number, floor and name come first and the insert count last, e.g. number 3, floor 2,
            // name A, four inserts gives the prefix then 3-2 'A' [4].
            return string.Format("К{1}-{2} '{3}' [{0}]", _columnInserts.Count, _columnNumber, Floor, First().RfName);
        }

        #region IEnumerable<ColumnInsert> Members

        public IEnumerator<ColumnInsert> GetEnumerator()
        {
            return _columnInserts.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _columnInserts.GetEnumerator();
        }

        #endregion

        public ColumnInsert this[int index]
        {
            get
            {
                // The getter checks bounds itself and throws IndexOutOfRangeException; the setter
                // relies on the list's own check and does not refresh the cached fields.
                if (index < 0 || index >= _columnInserts.Count)
                    throw new IndexOutOfRangeException();

                return _columnInserts[index];
            }
            set
            {
                _columnInserts[index] = value;
            }
        }
    }
}
