using System.Collections.Generic;
using Multicad;
using Multicad.DatabaseServices;
using Multicad.Geometry;

namespace Reinforcements.Frame
{
  /// <summary>
  /// Wraps a beam frame element: it caches the element's custom properties in fields, and each
  /// setter writes the new value back to the same-named property so the field and the drawing stay
  /// in sync.
  /// </summary>
  public class BeamInsert : FrameElementInsert
  {
    /// <summary>
    /// The four "Parts" fields describe a row of parts placed along the beam: a count, an offset
    /// from the start, a spacing and a bottom value, all read once in the constructor.
    /// </summary>
    private int _numParts = 0;
    private double _leftParts = 0;
    private double _stepParts = 0;
    private double _bottomParts = 0;

    private int _numAddParts = 0;
    private double _leftAddParts = 0;
    private double _stepAddParts = 0;

    /// <summary>
    /// Computed once in the constructor; nothing in this class recalculates it when rL or the mass
    /// later changes.
    /// </summary>
    private double _selfLoad;
    private double _rL;
    private double _h;
    private double _l;
    private double _l2;
    private double _l1;
    private string _dbDesignation;
    private string _dbMark;

    /// <summary>
    /// The geometry values (L, L1, L2, H, rL) are read from the passed objectId, while the part and
    /// database values are read from MultiObject.ID.
    /// </summary>
    public BeamInsert(McObjectId objectId) : base(objectId)
    {
      _l = Utils.GetPropertyDouble(objectId, "L");
      _l1 = Utils.GetPropertyDouble(objectId, "L1");
      _l2 = Utils.GetPropertyDouble(objectId, "L2");
      _h = Utils.GetPropertyDouble(objectId, "H");
      _rL = Utils.GetPropertyDouble(objectId, "rL");
      // для бруса задаются две точки
      PntEnd = PntOrigin;
      // The end point moves only when rL is a number and the direction is non-zero; otherwise it
      // stays at the origin. For example, a direction of (2,0,0) and rL of 6000 give an end point
      // at origin + (6000,0,0).
      if (!double.IsNaN(_rL))
        if (VecDirection.Length != 0D)
          PntEnd = PntOrigin.Add(VecDirection.MultiplyBy(_rL / VecDirection.Length));

      // The stored double is truncated toward zero by the int cast, so 3.9 becomes 3.
      _numParts = (int)Utils.GetPropertyDouble(MultiObject.ID, "numParts");
      _leftParts = Utils.GetPropertyDouble(MultiObject.ID, "leftParts");
      _stepParts = Utils.GetPropertyDouble(MultiObject.ID, "stepParts");
      _bottomParts = Utils.GetPropertyDouble(MultiObject.ID, "bottomParts");

      _stepAddParts = Utils.GetPropertyDouble(MultiObject.ID, "stepAddParts");
      _numAddParts = (int)Utils.GetPropertyDouble(MultiObject.ID, "numAddParts");
      _leftAddParts = Utils.GetPropertyDouble(MultiObject.ID, "leftAddParts");

      _dbMark = Utils.GetProperty(MultiObject.ID, "dbMark");
      _dbDesignation = Utils.GetProperty(MultiObject.ID, "dbDesignation");
      double addLoad = Utils.GetPropertyDouble(MultiObject.ID, "AddLoad");

      // With Mass 2000, AddLoad 5 and rL 6000, the result is (2 + 5·6) / 2 = 16. With rL zero or
      // NaN, only half of Mass/1000 is used, so the result is 1.
      if (_rL != 0 && !double.IsNaN(_rL)) // если rL задано
        _selfLoad = (Mass / 1000.0 + addLoad * (_rL / 1000.0)) / 2.0; // задано значение rL, расстояние между опорами
      else
        _selfLoad = Mass / 2000.0;
    }

    // если брус площадной, то 2я точка задает расстояние
    public Point3d PntEnd { get; set; }

    public string DbMark
    {
      get { return _dbMark; }
      // The field is assigned before the property write, so the getter returns the new value even
      // if the write has no effect.
      set
      {
        _dbMark = value;
        Utils.SetProperty(MultiObject.ID, "dbMark", value);
      }
    }

    public string DbDesignation
    {
      get { return _dbDesignation; }
      set
      {
        _dbDesignation = value;
        Utils.SetProperty(MultiObject.ID, "dbDesignation", value);
      }
    }

    public double SelfLoad
    {
      get { return _selfLoad; }
    }

    public double DistanceBetweenColumns
    {
      get { return _rL; }
      set
      {
        _rL = value;
        Utils.SetProperty(MultiObject.ID, "rL", (object)value);
      }
    }

    public double Length
    {
      get { return _l; }
      set
      {
        _l = value;
        Utils.SetProperty(MultiObject.ID, "L", (object)value);
      }
    }

    public double H
    {
      get { return _h; }
    }
    
    public double LeftShelf
    {
      get { return _l1; }
      set
      {
        _l1 = value;
        Utils.SetProperty(MultiObject.ID, "L1", (object)value);
      }
    }

    public double RightShelf
    {
      get { return _l2; }
      set
      {
        _l2 = value;
        Utils.SetProperty(MultiObject.ID, "L2", (object)value);
      }
    }

    public int NumParts
    {
      get { return _numParts; }
    }
    public double StepParts
    {
      get { return _stepParts; }
    }

    public double LeftParts
    {
      get { return _leftParts; }
    }

    public double BottomParts
    {
      get { return _bottomParts; }
    }

    public double StepAddParts
    {
      get { return _stepAddParts; }
    }

    public int NumAddParts
    {
      get { return _numAddParts; }
    }
    public double LeftAddParts
    {
      get { return _leftAddParts; }
    }

    /// <summary>
    /// Copies the mark, span, length, shelves and both part layouts onto another element, after the
    /// base class copies its own attributes.
    /// </summary>
    public override void MatchCopyAttributes(McObjectId objectId)
    {
      base.MatchCopyAttributes(objectId);
      Utils.SetProperty(objectId, "dbMark", _dbMark);
      Utils.SetProperty(objectId, "rL", (object)DistanceBetweenColumns);
      Utils.SetProperty(objectId, "L", (object)Length);
      Utils.SetProperty(objectId, "L1", (object)LeftShelf);
      Utils.SetProperty(objectId, "L2", (object)RightShelf);

      Utils.SetProperty(objectId, "stepParts", (object)StepParts);
      Utils.SetProperty(objectId, "leftParts", (object)LeftParts);
      Utils.SetProperty(objectId, "numParts", (object)NumParts);

      Utils.SetProperty(objectId, "stepAddParts", (object)StepAddParts);
      Utils.SetProperty(objectId, "leftAddParts", (object)LeftAddParts);
      Utils.SetProperty(objectId, "numAddParts", (object)NumAddParts);
    }

    // проставляет размерные линии вдоль бруса
    public void AddDimensions()
    {
      // Elements that are not beams get no dimensions at all.
      if (!IsABeam())
        return;

      // расставляем размерные линии
      List<Point3d> points = new List<Point3d>();
      List<Point3d> shelfPoints = new List<Point3d>();

      // Unit vector along the beam; all offsets below are measured along it and along its
      // perpendicular.
      Vector3d dir = VecDirection/VecDirection.Length;
      double h = 400;
      double w = 400;

      // сначала простейшие линейные
      Point3d origin = PntOrigin + dir*LeftParts -
                       dir.GetPerpendicularVector()*(w/2.0);
      // Part points sit at LeftParts + i·StepParts from the start. For example, 300 and 600 with
      // three parts give offsets of 300, 900 and 1500.
      for (int i = 0; i < NumParts; ++i)
        points.Add(origin + ( dir) * i * StepParts);

      // A beam without parts gets no comb note: the note needs at least one point.
      if (points.Count > 0)
        Utils.CreateCombNote("ЗД1", points);
      
      // и размерная цепь
      points.Add(origin);
      // The chain ends at the beam start, so its first segment measures LeftParts.
      points.Add(origin - dir*LeftParts);
      Utils.CreateDimensionChain(points, -30);

      // размерная цепь по полкам
      Point3d o = PntOrigin + dir*(h/2.0+30) - dir.GetPerpendicularVector()*(w/2.0);
      shelfPoints.Add(o);
      // The points go start, left shelf end, right shelf end, then beam end; the chain follows
      // this order.
      shelfPoints.Add(o + dir*-LeftShelf);
      shelfPoints.Add(o + dir*(Length + RightShelf));
      shelfPoints.Add(o + dir*(Length));
      Utils.CreateDimensionChain(shelfPoints, -40);
      
      // Overall size from the left shelf end to the right shelf end, placed at -50, further out
      // than the chains at -30 and -40.
      Utils.CreateLinearDimension(o + dir * -LeftShelf, o + dir*(Length+RightShelf), -50);
    }
  }
}
