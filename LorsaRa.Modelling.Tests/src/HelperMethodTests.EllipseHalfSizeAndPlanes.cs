/*
 * Tests the scene helper's routines for ellipse half sizes, plane guessing and transformations
 * built from a plane normal, as part of the HelperMethodTests partial class. Each test builds
 * inputs and calls a static method of LorsaRa.Modelling.Scene.Helper by its full name. It then
 * checks the result with the linear-algebra Helper's AssertAreEqual overloads, which the alias
 * binds to the short name Helper. The ellipse tests reuse one EditorData instance across their
 * calls, so setting its Radius affects every later call in that test. The test methods share no
 * state with each other and need no call order.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene;
using Helper = LorsaRa.Math.LinearAlgebra.Helper;

namespace LorsaRa.Modelling.Tests
{
    public partial class HelperMethodTests
    {
        [TestMethod]
        public void GetEllipseHalfSizeD2()
        {
            var editData = new EditorData<Vector2>();

            // Both components equal the distance between the two points: the offset (2,4) has
            // length sqrt(4 + 16) ≈ 4.4721, so with default editor data the half size is the same
            // on both axes.
            var result = Modelling.Scene.Helper.GetEllipseHalfSize(editData, new Vector2(1, 2), new Vector2(3, 6));
            Helper.AssertAreEqual(new Vector2(4.4721), result, 0.0001);

            // Coincident points are expected to give a zero half size.
            result = Modelling.Scene.Helper.GetEllipseHalfSize(editData, new Vector2(1, 2), new Vector2(1, 2));
            Helper.AssertAreEqual(new Vector2(0), result, 0.0001);

            result = Modelling.Scene.Helper.GetEllipseHalfSize(editData, new Vector2(1, 2), new Vector2(2, 2));
            Helper.AssertAreEqual(new Vector2(1), result, 0.0001);

            // The offset (-2,0) gives 2, so the sign of the offset does not change the result;
            // likewise the offset (0,-5) below gives 5.
            result = Modelling.Scene.Helper.GetEllipseHalfSize(editData, new Vector2(1, 2), new Vector2(-1, 2));
            Helper.AssertAreEqual(new Vector2(2), result, 0.0001);

            result = Modelling.Scene.Helper.GetEllipseHalfSize(editData, new Vector2(1, 2), new Vector2(1, 3));
            Helper.AssertAreEqual(new Vector2(1), result, 0.0001);

            result = Modelling.Scene.Helper.GetEllipseHalfSize(editData, new Vector2(1, 2), new Vector2(1, -3));
            Helper.AssertAreEqual(new Vector2(5), result, 0.0001);
        }

        [TestMethod]
        public void GetEllipseHalfSizeD2WithFixedRadius()
        {
            var editData = new EditorData<Vector2>();

            var result = Modelling.Scene.Helper.GetEllipseHalfSize(editData, new Vector2(1, 2), new Vector2(3, 6));
            Helper.AssertAreEqual(new Vector2(4.4721), result, 0.0001);

            // Setting Radius on the shared editor data changes the result for the same two points
            // from 4.4721 to 5.1855, so the fixed radius takes part in the calculation.
            editData.Radius = 3.3;
            result = Modelling.Scene.Helper.GetEllipseHalfSize(editData, new Vector2(1, 2), new Vector2(3, 6));
            Helper.AssertAreEqual(new Vector2(5.1855), result, 0.0001);
        }

        [TestMethod]
        public void GetEllipseHalfSizeD3()
        {
            // Rotating E3 onto itself about the origin is expected to leave points in the z = 0
            // plane where they are, so the cases below expect the same values as the 2D test.
            var transformation = MatrixD3.Rotation(Vector3.E3, Vector3.E3, Vector3.Zero);
            var editorData = new EditorData<Vector3>();

            var result = Modelling.Scene.Helper.GetEllipseHalfSize(editorData, transformation, new Vector3(1, 2, 0), new Vector3(3, 6, 0));
            Helper.AssertAreEqual(new Vector2(4.4721), result, 0.0001);

            result = Modelling.Scene.Helper.GetEllipseHalfSize(editorData, transformation, new Vector3(1, 2, 0), new Vector3(1, 2, 0));
            Helper.AssertAreEqual(new Vector2(0), result, 0.0001);

            result = Modelling.Scene.Helper.GetEllipseHalfSize(editorData, transformation, new Vector3(1, 2, 0), new Vector3(2, 2, 0));
            Helper.AssertAreEqual(new Vector2(1), result, 0.0001);

            result = Modelling.Scene.Helper.GetEllipseHalfSize(editorData, transformation, new Vector3(1, 2, 0), new Vector3(-1, 2, 0));
            Helper.AssertAreEqual(new Vector2(2), result, 0.0001);

            result = Modelling.Scene.Helper.GetEllipseHalfSize(editorData, transformation, new Vector3(1, 2, 0), new Vector3(1, 3, 0));
            Helper.AssertAreEqual(new Vector2(1), result, 0.0001);

            result = Modelling.Scene.Helper.GetEllipseHalfSize(editorData, transformation, new Vector3(1, 2, 0), new Vector3(1, -3, 0));
            Helper.AssertAreEqual(new Vector2(5), result, 0.0001);

            // With this transformation the offset (0,2,3) has length about 3.606, yet the expected
            // half size is 2, so the result depends on the transformation and not only on the raw
            // distance.
            transformation = MatrixD3.Rotation(Vector3.E2, Vector3.E1, Vector3.Zero);
            result = Modelling.Scene.Helper.GetEllipseHalfSize(editorData, transformation, new Vector3(0, 1, 1), new Vector3(0, 3, 4));
            Helper.AssertAreEqual(new Vector2(2), result, 0.0001);
        }

        [TestMethod]
        public void GetEllipseHalfSizeD3WithFixedRadius()
        {
            // This repeats the 2D fixed-radius check through the transformation that keeps z = 0
            // points in place, and expects the same two values as the 2D test.
            var transformation = MatrixD3.Rotation(Vector3.E3, Vector3.E3, Vector3.Zero);
            var editorData = new EditorData<Vector3>();

            var result = Modelling.Scene.Helper.GetEllipseHalfSize(editorData, transformation, new Vector3(1, 2, 0), new Vector3(3, 6, 0));
            Helper.AssertAreEqual(new Vector2(4.4721), result, 0.0001);

            editorData.Radius = 3.3;
            result = Modelling.Scene.Helper.GetEllipseHalfSize(editorData, transformation, new Vector3(1, 2, 0), new Vector3(3, 6, 0));
            Helper.AssertAreEqual(new Vector2(5.1855), result, 0.0001);
        }

        [TestMethod]
        public void TryGuessPlane()
        {
            // The plane starts as null and is reset before each call, so each IsNotNull check
            // shows that the method assigned the ref argument.
            Plane plane = null;
            
            Modelling.Scene.Helper.TryGuessPlane(new Vector3(0, 0, 3), new Vector3(10, 0, 3), new Vector3(0, 0, 1), ref plane);
            Assert.IsNotNull(plane);
            // The expected values satisfy Normal·p + D = 0: for the plane z = 3, (0,0,1)·(0,0,3) −
            // 3 = 0.
            Assert.AreEqual(-3, plane.D, 1e-12);
            Helper.AssertAreEqual(new Vector3(0, 0, 1), plane.Normal, 1e-12);

            plane = null;
            Modelling.Scene.Helper.TryGuessPlane(new Vector3(-2, 0, 0), new Vector3(-2, 0, 10), new Vector3(0, 0, 1), ref plane);
            Assert.IsNotNull(plane);
            // Both points lie at x = -2, so the normal (1,0,0) with D = 2 gives -2 + 2 = 0.
            Assert.AreEqual(2, plane.D, 1e-12);
            Helper.AssertAreEqual(new Vector3(1, 0, 0), plane.Normal, 1e-12);

            plane = null;
            Modelling.Scene.Helper.TryGuessPlane(new Vector3(0, 2, 0), new Vector3(10, 2, 0), new Vector3(1, 0, 0), ref plane);
            Assert.IsNotNull(plane);
            Assert.AreEqual(-2, plane.D, 1e-12);
            Helper.AssertAreEqual(new Vector3(0, 1, 0), plane.Normal, 1e-12);

            plane = null;
            // Here the direction (0,1,0) does not become the normal; the points share z = -6,
            // which gives the normal (0,0,1) and D = 6.
            Modelling.Scene.Helper.TryGuessPlane(new Vector3(0, 0, -6), new Vector3(10, 10, -6), new Vector3(0, 1, 0), ref plane);
            Assert.IsNotNull(plane);
            Assert.AreEqual(6, plane.D, 1e-12);
            Helper.AssertAreEqual(new Vector3(0, 0, 1), plane.Normal, 1e-12);
        }

        [TestMethod]
        public void CreateTransformationFromPlaneNormal()
        {
            MatrixD3 expected = MatrixD3.Identity;
            // For the normal E2 no rotation is needed, so the result must be the identity.
            MatrixD3 actual = Modelling.Scene.Helper.CreateTransformationFromPlaneNormal(Vector3.E2);
            Helper.AssertAreEqual(expected, actual, 1e-12);

            // Each expected matrix rotates E2 onto the given normal and then appends a twist about
            // that normal. The twist angle depends on the normal: π for -E2 and -E3, π/2 for E1,
            // −π/2 for -E1 and none for E3.
            expected = MatrixD3.Rotation(Vector3.E2, Vector3.E2Negated, Vector3.Zero);
            expected.Append(MatrixD3.Rotation(Vector3.E2Negated, System.Math.PI));
            actual = Modelling.Scene.Helper.CreateTransformationFromPlaneNormal(Vector3.E2Negated);
            Helper.AssertAreEqual(expected, actual, 1e-12);

            expected = MatrixD3.Rotation(Vector3.E2, Vector3.E1, Vector3.Zero);
            expected.Append(MatrixD3.Rotation(Vector3.E1, System.Math.PI / 2));
            actual = Modelling.Scene.Helper.CreateTransformationFromPlaneNormal(Vector3.E1);
            Helper.AssertAreEqual(expected, actual, 1e-12);

            expected = MatrixD3.Rotation(Vector3.E2, Vector3.E1Negated, Vector3.Zero);
            expected.Append(MatrixD3.Rotation(Vector3.E1Negated, -System.Math.PI / 2));
            actual = Modelling.Scene.Helper.CreateTransformationFromPlaneNormal(Vector3.E1Negated);
            Helper.AssertAreEqual(expected, actual, 1e-12);

            expected = MatrixD3.Rotation(Vector3.E2, Vector3.E3, Vector3.Zero);
            actual = Modelling.Scene.Helper.CreateTransformationFromPlaneNormal(Vector3.E3);
            Helper.AssertAreEqual(expected, actual, 1e-12);

            expected = MatrixD3.Rotation(Vector3.E2, Vector3.E3Negated, Vector3.Zero);
            expected.Append(MatrixD3.Rotation(Vector3.E3Negated, System.Math.PI));
            actual = Modelling.Scene.Helper.CreateTransformationFromPlaneNormal(Vector3.E3Negated);
            Helper.AssertAreEqual(expected, actual, 1e-12);

            expected = MatrixD3.Rotation(Vector3.E2, Vector3.E3Negated, Vector3.Zero);
            expected.Append(MatrixD3.Rotation(Vector3.E3Negated, System.Math.PI));
            actual = Modelling.Scene.Helper.CreateTransformationFromPlaneNormal(Vector3.E3Negated);
            Helper.AssertAreEqual(expected, actual, 1e-12);

            expected = MatrixD3.Rotation(Vector3.E2, new Vector3(1, 0, 1).Normalized, Vector3.Zero);
            expected.Append(MatrixD3.Rotation(new Vector3(1, 0, 1).Normalized, System.Math.PI / 2));
            // This case uses truncated decimal literals for the third rotation, so it compares
            // with a 0.0001 tolerance instead of 1e-12.
            expected.Append(MatrixD3.Rotation(new Vector3(-0.707106, 0, -0.707106), 0.78539));
            actual = Modelling.Scene.Helper.CreateTransformationFromPlaneNormal(new Vector3(1, 0, 1).Normalized);
            Helper.AssertAreEqual(expected, actual, 0.0001);
        }
    }
}
