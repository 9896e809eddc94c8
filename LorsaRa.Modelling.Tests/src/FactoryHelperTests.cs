/*
 * Checks that Helper.GetSize turns two opposite corners, given in either order, into a positive
 * size on each axis plus an origin point picked by the origin-location value. Each call stands
 * alone, and the tests only compare the returned size and the out location.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests
{
  [ TestClass ]
  public class FactoryHelperTests
  {
    [ TestMethod ]
    public void GetRectangleSize()
    {
      Vector2 oLocation;
      Vector2 r;
      Vector2 sc1 = new Vector2( -1, -1 );
      Vector2 sc2 = new Vector2( 1, 1 );
      OriginLocation nol = OriginLocation.Center;

      // Center gives the midpoint: corners (-1,-1) and (1,1) yield size (2,2) and origin (0,0).
      r = Modelling.Scene.Helper.GetSize( sc1, sc2, nol, out oLocation );
      Assert.AreEqual( new Vector2( 2, 2 ), r );
      Assert.AreEqual( new Vector2( 0, 0 ), oLocation );

      // Swapping the corners must not change the result, so the size has to come from absolute
      // differences.
      r = Modelling.Scene.Helper.GetSize( sc2, sc1, nol, out oLocation );
      Assert.AreEqual( new Vector2( 2, 2 ), r );
      Assert.AreEqual( new Vector2( 0, 0 ), oLocation );

      // In normal case use the given location
      r = Modelling.Scene.Helper.GetSize( new Vector2( 2, 0 ), new Vector2( -1, -3 ), nol, out oLocation );
      // Extents are |2-(-1)|=3 and |0-(-3)|=3, and the midpoint is ((2-1)/2, (0-3)/2) =
      // (0.5,-1.5).
      Assert.AreEqual( new Vector2( 3, 3 ), r );
      Assert.AreEqual( new Vector2( 0.5, -1.5 ), oLocation );

      r = Modelling.Scene.Helper.GetSize( new Vector2( 2, 0 ), new Vector2( -1, -3 ), OriginLocation.LeftBottom, out oLocation );
      Assert.AreEqual( new Vector2( 3, 3 ), r );
      // LeftBottom takes the smaller x and the smaller y of the two corners.
      Assert.AreEqual( new Vector2( -1, -3 ), oLocation );

      r = Modelling.Scene.Helper.GetSize( new Vector2( 2, 0 ), new Vector2( -1, -3 ), OriginLocation.RightBottom, out oLocation );
      Assert.AreEqual( new Vector2( 3, 3 ), r );
      // RightBottom combines the larger x, 2, with the smaller y, -3.
      Assert.AreEqual( new Vector2( 2, -3 ), oLocation );

      r = Modelling.Scene.Helper.GetSize( new Vector2( 2, 0 ), new Vector2( -1, -3 ), OriginLocation.RightTop, out oLocation );
      Assert.AreEqual( new Vector2( 3, 3 ), r );
      // RightTop is expected at (2,0), the larger x and the larger y.
      Assert.AreEqual( new Vector2( 2, 0 ), oLocation );
    } // End of test method GetRectangleSize

    [ TestMethod ]
    public void GetCuboidSize()
    {
      Vector3 oLocation;
      Vector3 r;
      Vector3 c1 = new Vector3( -1, -1, -1 );
      Vector3 c2 = new Vector3( 1, 1, 1 );
      OriginLocation3D nol = OriginLocation3D.Center;

      r = Modelling.Scene.Helper.GetSize( c1, c2, nol, out oLocation );
      Assert.AreEqual( new Vector3( 2, 2, 2 ), r );
      Assert.AreEqual( new Vector3( 0, 0, 0 ), oLocation );

      r = Modelling.Scene.Helper.GetSize( c1, c2, OriginLocation3D.LeftFrontBottom, out oLocation );
      Assert.AreEqual( new Vector3( 2, 2, 2 ), r );
      // LeftFrontBottom expects the smaller x and y but the larger z, so front is on the positive
      // z side here.
      Assert.AreEqual( new Vector3( -1, -1, 1 ), oLocation );
    } // End of test method GetCuboidSize
  } // End of class FactoryHelperTests
} // End of namespace LorsaRa.Modelling.Tests
