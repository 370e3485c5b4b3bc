namespace ClipperLib {
  /// <summary>
  /// Members are listed in declaration order, so their implicit values start at zero; reordering
  /// them changes any stored or passed integer value.
  /// </summary>
  public enum ClipType { ctIntersection, ctUnion, ctDifference, ctXor };
  public enum PolyType { ptSubject, ptClip };
  //By far the most widely used filling rules for polygons are EvenOdd
  //and NonZero, sometimes called Alternate and Winding respectively.
  //http://glprogramming.com/red/chapter11.html
  public enum PolyFillType { pftEvenOdd, pftNonZero, pftPositive, pftNegative };
  public enum JoinType { jtSquare, jtRound, jtMiter };
  public enum EndType { etClosedPolygon, etClosedLine, etOpenButt, etOpenSquare, etOpenRound };
  enum EdgeSide { esLeft, esRight };
  enum Direction { dRightToLeft, dLeftToRight };
} //ClipperLib namespace
