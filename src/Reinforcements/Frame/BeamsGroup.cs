/*
 * Groups beams into runs of neighbouring beams and orders those runs, and separately ranks element
 * type names. The BeamsGroup constructor walks the given list once. It starts a new subgroup
 * whenever FrameElementComparer says a beam is not next to the previous one. It then sorts the
 * subgroups by the type of their first beam and by level. Callers enumerate the sorted subgroups.
 * TypesOrderComparer works on its own and ranks type names by a fixed list.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Reinforcements.Frame
{
  /// <summary>
  /// Группа отметок для балок
  /// Содержит список балок, лежащих на одном уровне
  /// </summary>
  public class BeamsGroup : IEnumerable<BeamsGroup.Subgroup>
  {
    /// <summary>
    /// One run of neighbouring beams. Level starts at double.MaxValue, so the first beam's MinLevel
    /// always replaces it.
    /// </summary>
    public class Subgroup
    {
      public double Level { get; set; }
      public List<BeamInsert> Beams { get; set; }

      public Subgroup()
      {
        Level = double.MaxValue;
        Beams = new List<BeamInsert>();
      }
    }
    /// <summary>
    /// Разбить список балок на уровни
    /// </summary>
    public BeamsGroup(List<BeamInsert> beams)
    {
      _subGroups = new List<Subgroup>();

      // Сначала набираем подгруппы балок одного типа, расположенных рядом
      BeamInsert prevBeam = null;
      Subgroup newGroup = new BeamsGroup.Subgroup();
      foreach (BeamInsert beam in beams)
      {
        // Only consecutive beams are compared, so the input order decides the grouping: two
        // neighbours with another beam between them in the list land in different subgroups.
        if (FrameElementComparer.CompareBeamsByPosition(beam, prevBeam) != 0)
        {
          // Балка не является соседней для предыдущей
          newGroup = new BeamsGroup.Subgroup();
          _subGroups.Add(newGroup);
          // A fresh subgroup's Level is MaxValue, so this always takes the first beam's MinLevel;
          // later beams in the run leave it unchanged.
          if (beam.MinLevel < newGroup.Level)
            newGroup.Level = beam.MinLevel;
        }
        newGroup.Beams.Add(beam);
        prevBeam = beam;
      }

      // Each listed subgroup gets a beam right after being added, so CompareGroup can read
      // Beams[0].
      _subGroups.Sort(CompareGroup);
    }

    /// <summary>
    /// Сравнение групп балок.
    /// </summary>
    static int CompareGroup(BeamsGroup.Subgroup group1, BeamsGroup.Subgroup group2)
    {
      // Groups are ranked by their first beam's type string, then by Level. For example, two
      // groups of the same type at levels 3.0 and 0.0 put the 0.0 group first.
      string type1 = group1.Beams[0].StrTheType;
      string type2 = group2.Beams[0].StrTheType;

      int result = type1.CompareTo(type2);
      if (result != 0)
        return result;

      return group1.Level.CompareTo(group2.Level);
    }

    #region IEnumerable<BeamsGroup.Subgroup> Members


    /// <summary>
    /// Writes each subgroup's level on its own line, then its beams one per tab-indented line.
    /// </summary>
    public override string ToString()
    {
      string str = string.Empty;
      foreach (Subgroup sg in _subGroups)
      {
        str += sg.Level.ToString() + Environment.NewLine;
        foreach (BeamInsert beam in sg.Beams)
          str += "\t" + beam.RfType + " " + beam.RfName + Environment.NewLine;
      }
      return str;
    }


    public IEnumerator<BeamsGroup.Subgroup> GetEnumerator()
    {
      return _subGroups.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    #endregion

    private List<Subgroup> _subGroups;
  }

  /// <summary>
  /// Сравнение типов элементов при использовании динамического порядка вывода типов.
  /// </summary>
  public sealed class TypesOrderComparer : IComparer<string>
  {
    /// <summary>
    /// A type name's position in this list is its rank; names outside the list come after all
    /// listed ones.
    /// </summary>
    private List<string> typesOrder = new List<string>()
    {
      "Колонны нижние",
      "Колонны средние",
      "Колонны верхние",
      "Балки обвязочные",
      "Ригели",
      "Ригель-балки",
      "Диафрагмы",
      "Плиты",
      "Плиты балконные",
      "Соединительные детали"
    };
    
    #region IComparer<string> Members

    public int Compare(string oneType, string otherType)
    {
      // Null or empty names sort after every non-empty name and are equal to each other.
      if (string.IsNullOrEmpty(oneType) && string.IsNullOrEmpty(otherType))
        return 0;

      if (string.IsNullOrEmpty(oneType))
        return 1;

      if (string.IsNullOrEmpty(otherType))
        return -1;

      int idxOneType = typesOrder.LastIndexOf(oneType);
      int idxOtherType = typesOrder.LastIndexOf(otherType);

      // the following elements aren't defined in sorting order
      if (idxOneType < 0 && idxOtherType >= 0)
        return 1;

      if (idxOneType >= 0 && idxOtherType < 0)
        return -1;

      // When both names are listed, the index difference decides: indices 4 and 7 give -3, so the
      // first name comes first. When neither is listed, both indices are -1 and the difference is
      // 0, so the names are compared as strings.
      int result = idxOneType - idxOtherType;
      if (result != 0)
        return result;

      // compare element types as strings
      return oneType.CompareTo(otherType);
    }
    #endregion
  }
}
