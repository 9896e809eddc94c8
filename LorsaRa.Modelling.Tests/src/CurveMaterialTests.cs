/*
 * Tests CurveMaterial<T>: which null constructor arguments throw, which arguments Equals and
 * GetHashCode depend on, that a clone compares equal with ==, and that D2, D3 and generic curve
 * materials come back equal after Helper.SaveAndReopen. Class set-up registers two resource sets
 * and calls CurveDashStyles.Init once, before any test reads the shared Solid or DashDot styles. A
 * null dash style is expected to act like CurveDashStyles.Solid in both equality and hashing.
 */
using LorsaRa.Common.Colors;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using M = LorsaRa.Math.LinearAlgebra;
using MG = LorsaRa.Math.LinearAlgebra.Geometry;
using MG2 = LorsaRa.Math.LinearAlgebra.Geometry.D2;
using AS = LorsaRa.Common.Collections;
using ACC = LorsaRa.Common.Colors;
using LorsaRa.Common.Properties;
using AC = LorsaRa;

namespace LorsaRa.Modelling.Tests
{
    [TestClass]
    public class CurveMaterialTests
    {
        [ClassInitialize]
        public static void Init(TestContext testContext)
        {
            AS.ResourceValue<string>.AddResourceSet(LorsaRa.Common.Properties.Resources.ResourceManager);
            AS.ResourceValue<string>.AddResourceSet(LorsaRa.Modelling.Properties.Resources.ResourceManager);
            // This runs after both resource sets are registered and before any test, so the
            // CurveDashStyles.Solid and DashDot used below are read only after this call.
            LorsaRa.Modelling.Materials.CurveDashStyles.Init(1.0, 0.1);
        }

        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void InitialziationWithoutFillWillThrow()
        {
            // A null second argument (the brush) must throw ArgumentNullException. The dash style
            // is also null here, but c8 in EqualsTest shows that a null dash style on its own is
            // accepted.
            CurveMaterial<M::Vector2> material = new CurveMaterial<M::Vector2>(
                1.0,
                null,
                null,
                new MG::CurveMeshParameters<M::Vector2>(new MG2::UniformParametricCurveMesher(1.0), 100));
        }

        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void InitialziationWithoutMeshParametersWillThrow()
        {
            // Here only the mesh parameters are null, and that alone must throw.
            CurveMaterial<M::Vector2> material = new CurveMaterial<M::Vector2>(
                1.0,
                new ColorBrush(Colors.Red),
                null,
                null);
        }

        [TestMethod]
        public void EqualsTest()
        {
            // The two mesh parameter sets differ only in the mesher's argument, 1.0 against 1.1,
            // so c5 checks that mesh parameters take part in equality.
            var meshParameters =
                new MG::CurveMeshParameters<M::Vector2>(new MG2::UniformParametricCurveMesher(1.0), 100);
            var meshParams2 =
                new MG::CurveMeshParameters<M::Vector2>(new MG2::UniformParametricCurveMesher(1.1), 100);

            // style1 and style3 are separate instances with the same offset and dashes. For c1 to
            // equal c6, dash styles must be compared by content, not by reference.
            var style1 = new LorsaRa.Modelling.Materials.CurveDashStyle(1.0, new double[] { 2, 3 });
            var style2 = new LorsaRa.Modelling.Materials.CurveDashStyle(1.0, new double[] { 2, 3, 4 });
            var style3 = new LorsaRa.Modelling.Materials.CurveDashStyle(1.0, new double[] { 2, 3 });

            var c1 = new CurveMaterial<M::Vector2>(1.0, new ColorBrush(LorsaRa.Common.Colors.Colors.White), style1, meshParameters);
            var c2 = new CurveMaterial<M::Vector2>(1.1, new ColorBrush(LorsaRa.Common.Colors.Colors.White), style1, meshParameters);
            var c3 = new CurveMaterial<M::Vector2>(1.0, new ColorBrush(LorsaRa.Common.Colors.Colors.Gray), style1, meshParameters);
            var c4 = new CurveMaterial<M::Vector2>(1.0, new ColorBrush(LorsaRa.Common.Colors.Colors.White), style2, meshParameters);
            var c5 = new CurveMaterial<M::Vector2>(1.0, new ColorBrush(LorsaRa.Common.Colors.Colors.White), style1, meshParams2);
            var c6 = new CurveMaterial<M::Vector2>(1.0, new ColorBrush(LorsaRa.Common.Colors.Colors.White), style3, meshParameters);
            var c7 = new CurveMaterial<M::Vector2>(1.0, new ColorBrush(LorsaRa.Common.Colors.Colors.White), LorsaRa.Modelling.Materials.CurveDashStyles.Solid, meshParameters);
            var c8 = new CurveMaterial<M::Vector2>(1.0, new ColorBrush(LorsaRa.Common.Colors.Colors.White), null, meshParameters);

            // c2 to c5 each change one argument from c1: the first number, the brush color, the
            // dash style and the mesh parameters.
            Assert.IsFalse(CurveMaterial<M::Vector2>.Equals(c1, c2));
            Assert.IsFalse(CurveMaterial<M::Vector2>.Equals(c1, c3));
            Assert.IsFalse(CurveMaterial<M::Vector2>.Equals(c1, c4));
            Assert.IsFalse(CurveMaterial<M::Vector2>.Equals(c1, c5));
            Assert.IsTrue(CurveMaterial<M::Vector2>.Equals(c1, c6));
            // The static Equals must accept null on either side: one null gives false, two nulls
            // give true.
            Assert.IsFalse(CurveMaterial<M::Vector2>.Equals(c1, null));
            Assert.IsFalse(CurveMaterial<M::Vector2>.Equals(null, c1));
            Assert.IsTrue(CurveMaterial<M::Vector2>.Equals(null, null));
            // c8 has a null dash style and c7 has Solid. They must compare equal in both orders.
            Assert.IsTrue(CurveMaterial<M::Vector2>.Equals(c7, c8));
            Assert.IsTrue(CurveMaterial<M::Vector2>.Equals(c8, c7));
        }

        [TestMethod]
        public void Clone()
        {
            var meshParameters =
                    new MG::CurveMeshParameters<M::Vector2>(new MG2::UniformParametricCurveMesher(1.0), 100);

            var c1 = new CurveMaterial<M::Vector2>(1.0, new ColorBrush(LorsaRa.Common.Colors.Colors.White), CurveDashStyles.Solid, meshParameters);

            // The clone must satisfy == with its source.
            Assert.IsTrue(c1.Clone() as CurveMaterial<M::Vector2> == c1);
        }

        [TestMethod]
        public void GetHashCodeTest()
        {
            // meshParameters1 and meshParameters2 are separate objects built from the same values,
            // so c1 and c2 sharing a hash means the hash comes from the parameters' content.
            // meshParameters3 differs only in the mesher's argument, 2.0.
            var meshParameters1 =
                   new MG::CurveMeshParameters<M::Vector2>(new MG2::UniformParametricCurveMesher(1.0), 100);
            var meshParameters2 =
                   new MG::CurveMeshParameters<M::Vector2>(new MG2::UniformParametricCurveMesher(1.0), 100);
            var meshParameters3 =
                     new MG::CurveMeshParameters<M::Vector2>(new MG2::UniformParametricCurveMesher(2.0), 100);

            var c1 = new CurveMaterial<M::Vector2>(1.0, new ColorBrush(LorsaRa.Common.Colors.Colors.White), CurveDashStyles.Solid, meshParameters1);
            var c2 = new CurveMaterial<M::Vector2>(1.0, new ColorBrush(LorsaRa.Common.Colors.Colors.White), CurveDashStyles.Solid, meshParameters2);
            var c3 = new CurveMaterial<M::Vector2>(1.0, new ColorBrush(LorsaRa.Common.Colors.Colors.White), CurveDashStyles.Solid, meshParameters3);
            var c4 = new CurveMaterial<M::Vector2>(1.0, new ColorBrush(LorsaRa.Common.Colors.Colors.White, 0.5), CurveDashStyles.Solid, meshParameters2);
            var c5 = new CurveMaterial<M::Vector2>(1.1, new ColorBrush(LorsaRa.Common.Colors.Colors.White), CurveDashStyles.Solid, meshParameters2); ;
            var c6 = new CurveMaterial<M::Vector2>(1.1, new ColorBrush(LorsaRa.Common.Colors.Colors.White), CurveDashStyles.DashDot, meshParameters2);
            var c7 = new CurveMaterial<M::Vector2>(1.0, new ColorBrush(LorsaRa.Common.Colors.Colors.White), null, meshParameters2);

            Assert.AreEqual(c1.GetHashCode(), c2.GetHashCode());
            Assert.AreNotEqual(c1.GetHashCode(), c3.GetHashCode());
            // c4 differs from c1 only in the brush's opacity, 0.5 instead of the default.
            Assert.AreNotEqual(c1.GetHashCode(), c4.GetHashCode());
            Assert.AreNotEqual(c1.GetHashCode(), c5.GetHashCode());
            // c6 differs from c5 only in using DashDot. It is checked against c1, from which it
            // also differs in the first number.
            Assert.AreNotEqual(c1.GetHashCode(), c6.GetHashCode());
            // This matches c7 and c8 being equal in EqualsTest: a null dash style hashes the same
            // as Solid.
            Assert.AreEqual(c1.GetHashCode(), c7.GetHashCode());
        }

        [TestMethod]
        public void SavedD2AndD3CurveMaterialsReopenWithTheirValues()
        {
            // Mesh parameters built as CalreLor.Core.Helper builds MeshParameters2D and
            // MeshParameters3D, which every material the program makes carries.
            var mesher2D = MG2::SimpleMesher.FixedCount(50, 1d);
            var meshParameters2D = new MG::SurfaceMeshParameters<M::Vector2>(mesher2D, mesher2D,
                new MG::Channels.ChannelSetDeclaration<M::Vector2>(MG::Channels.CommonChannelsD2.Position),
                new MG::Channels.ChannelSetDeclaration<M::Vector2>(MG::Channels.CommonChannelsD2.Position), 25d);
            var mesher3D = MG::D3.SimpleMesher.FixedCount(50, 1d);
            var meshParameters3D = new MG::SurfaceMeshParameters<M::Vector3>(mesher3D, mesher3D,
                new MG::Channels.ChannelSetDeclaration<M::Vector3>(MG::Channels.CommonChannelsD3.Position),
                new MG::Channels.ChannelSetDeclaration<M::Vector3>(MG::Channels.CommonChannelsD3.Position), 100d);
            // The D2 and D3 materials share one dash style and one brush color, so the two round
            // trips differ only in dimension and mesh parameters.
            var style = new CurveDashStyle(1.0, new double[] { 2, 3 });
            var d2 = new LorsaRa.Modelling.Scene.Materials.D2.CurveMaterial(
                2.5, new ColorBrush(Colors.Red), style, meshParameters2D);
            var d3 = new LorsaRa.Modelling.Scene.Materials.D3.CurveMaterial(
                2.5, new ColorBrush(Colors.Red), style, meshParameters3D);
            // A uniform curve mesher, as LorsaRa.Modelling's default curve material has.
            var uniform = new CurveMaterial<M::Vector2>(1.0, new ColorBrush(Colors.Red), null,
                new MG::CurveMeshParameters<M::Vector2>(new MG2::UniformParametricCurveMesher(1.0), 100));

            // With LorsaRa.Common's and LorsaRa.Math's set-up alone, the reader finds each material's
            // own nested Activator by its type name (LorsaRa.Modelling.Helper maps these old names
            // to the generic material's).
            var read2 = Helper.SaveAndReopen(d2) as LorsaRa.Modelling.Scene.Materials.D2.CurveMaterial;
            // The as cast gives null if the reopened object is not a D2.CurveMaterial, so this
            // check catches a material read back as another type before equality is tested.
            Assert.IsNotNull(read2);
            // The D2 material is compared through CurveMaterial<Vector2>.Equals, so every argument
            // that Equals compares must survive the round trip.
            Assert.IsTrue(CurveMaterial<M::Vector2>.Equals(d2, read2));
            var read3 = Helper.SaveAndReopen(d3) as LorsaRa.Modelling.Scene.Materials.D3.CurveMaterial;
            Assert.IsNotNull(read3);
            Assert.IsTrue(CurveMaterial<M::Vector3>.Equals(d3, read3));
            // The generic material, with a null dash style and a uniform curve mesher, must also
            // reopen equal to itself.
            Assert.IsTrue(CurveMaterial<M::Vector2>.Equals(uniform, Helper.SaveAndReopen(uniform) as CurveMaterial<M::Vector2>));
        }
    }
}
