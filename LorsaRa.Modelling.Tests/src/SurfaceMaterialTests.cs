/*
 * Checks SurfaceMaterial over Vector2 for value equality and for cloning. EqualsTest builds one
 * reference material and five variants that each change a single constructor argument, then
 * asserts which of them compare equal, including the null cases. Clone asserts that cloning hands
 * back the very same instance. The class initializer prepares dash styles and string resources
 * once, before any test constructs materials.
 */
using System;

using Microsoft.VisualStudio.TestTools.UnitTesting;

using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;

using LorsaRa.Common.Colors;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Common.Collections;

namespace LorsaRa.Modelling.Tests
{
	/// <summary>
	/// Test for SurfaceMaterial
	/// </summary>
	[TestClass]
    public class SurfaceMaterialTests
    {
		/// <summary>
		/// Test for equals method
		/// </summary>
		[TestMethod]
        public void EqualsTest()
        {
            //variables
            SurfaceMeshParameters<Vector2> meshParameters1 = new SurfaceMeshParameters<Vector2>(
                                                             new UniformParametricCurveMesher(1),
                                                             new UniformParametricSurfaceMesher(1.0, false),
                                                             100);
            // Differs from meshParameters1 only in the surface mesher's first argument, 1.1
            // against 1.0, so material4 can test whether mesh parameters take part in equality.
            SurfaceMeshParameters<Vector2> meshParameters2 = new SurfaceMeshParameters<Vector2>(
                                                             new UniformParametricCurveMesher(1),
                                                             new UniformParametricSurfaceMesher(1.1, false),
                                                             100);
            CurveMaterial<Vector2> curveMaterial1 = new CurveMaterial<Vector2>(1.1,
                                                                 new ColorBrush(Colors.White, 1, true),
                                                                 CurveDashStyles.Solid,
                                                                 meshParameters1);
            // Same arguments as curveMaterial1 but a separate instance, so material5 shows whether
            // equality looks at the curve material's values or at its reference.
            CurveMaterial<Vector2> curveMaterial2 = new CurveMaterial<Vector2>(1.1,
                                                                 new ColorBrush(Colors.White, 1, true),
                                                                 CurveDashStyles.Solid,
                                                                 meshParameters1);
            // Differs from curveMaterial1 only in its first argument, 1.2 against 1.1.
            CurveMaterial<Vector2> curveMaterial3 = new CurveMaterial<Vector2>(1.2,
                                                                 new ColorBrush(Colors.White, 1, true),
                                                                 CurveDashStyles.Solid,
                                                                 meshParameters1);


            // Reference material; each of material2 to material6 changes exactly one argument of
            // this call.
            SurfaceMaterial<Vector2> material1 = new SurfaceMaterial<Vector2>(SurfaceModes.Front,
                                                                 new ColorBrush(Colors.Green),
                                                                 meshParameters1,
                                                                 curveMaterial1);
            // Only the surface mode changes here.
            SurfaceMaterial<Vector2> material2 = new SurfaceMaterial<Vector2>(SurfaceModes.Undefined,
                                                                 new ColorBrush(Colors.Green),
                                                                 meshParameters1,
                                                                 curveMaterial1);
            // Only the brush color changes here.
            SurfaceMaterial<Vector2> material3 = new SurfaceMaterial<Vector2>(SurfaceModes.Front,
                                                                 new ColorBrush(Colors.Orange),
                                                                 meshParameters1,
                                                                 curveMaterial1);
            // Only the mesh parameters change here.
            SurfaceMaterial<Vector2> material4 = new SurfaceMaterial<Vector2>(SurfaceModes.Front,
                                                                 new ColorBrush(Colors.Green),
                                                                 meshParameters2,
                                                                 curveMaterial1);
            // Only the curve material instance changes here, not its values.
            SurfaceMaterial<Vector2> material5 = new SurfaceMaterial<Vector2>(SurfaceModes.Front,
                                                                 new ColorBrush(Colors.Green),
                                                                 meshParameters1,
                                                                 curveMaterial2);
            SurfaceMaterial<Vector2> material6 = new SurfaceMaterial<Vector2>(SurfaceModes.Front,
                                                                 new ColorBrush(Colors.Green),
                                                                 meshParameters1,
                                                                 curveMaterial3);

            // A different mode, brush color or set of mesh parameters each makes the materials
            // unequal.
            Assert.IsFalse(SurfaceMaterial<Vector2>.Equals(material1, material2));
            Assert.IsFalse(SurfaceMaterial<Vector2>.Equals(material1, material3));
            Assert.IsFalse(SurfaceMaterial<Vector2>.Equals(material1, material4));
            // Expected equal although curveMaterial2 is a different object from curveMaterial1,
            // because all of its arguments match.
            Assert.IsTrue(SurfaceMaterial<Vector2>.Equals(material1, material5));
            // A curve material whose first argument differs is enough to break equality.
            Assert.IsFalse(SurfaceMaterial<Vector2>.Equals(material1, material6));
            // A null on either side gives false, while two nulls count as equal.
            Assert.IsFalse(SurfaceMaterial<Vector2>.Equals(material1, null));
            Assert.IsFalse(SurfaceMaterial<Vector2>.Equals(null, material1));
            Assert.IsTrue(SurfaceMaterial<Vector2>.Equals(null, null));
        }

		/// <summary>
		/// Test for clone method
		/// </summary>
		[TestMethod]
        public void Clone()
        {
            SurfaceMeshParameters<Vector2> meshParameters1 = new SurfaceMeshParameters<Vector2>(
                                                 new UniformParametricCurveMesher(1),
                                                 new UniformParametricSurfaceMesher(1.0, false),
                                                 100);

            CurveMaterial<Vector2> curveMaterial1 = new CurveMaterial<Vector2>(1.1,
                                                                 new ColorBrush(Colors.White, 1, true),
                                                                 CurveDashStyles.Solid,
                                                                 meshParameters1);
            SurfaceMaterial<Vector2> material1 = new SurfaceMaterial<Vector2>(SurfaceModes.Front,
                                                                 new ColorBrush(Colors.Green),
                                                                 meshParameters1,
                                                                 curveMaterial1);
            // Both operands are typed as object, so == compares references, and the assertion
            // holds only when Clone returns material1 itself rather than a copy.
            Assert.IsTrue((object)material1 == ((ICloneable)material1).Clone());
        }

		/// <summary>
		/// Initialization
		/// </summary>		
		[ClassInitialize]
        public static void Init(TestContext testContext)
        {
            // ClassInitialize runs this once before any test in the class, ahead of the first use
            // of CurveDashStyles.Solid when the materials are built.
            CurveDashStyles.Init(1, 0.1);
            // Registers the common library's resource manager with ResourceValue<string> a single
            // time for the whole test class, unlike TestBase, which registers before every test.
            LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(LorsaRa.Common.Properties.Resources.ResourceManager);
        }
    }
}
