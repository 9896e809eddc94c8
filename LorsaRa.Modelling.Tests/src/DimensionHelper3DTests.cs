/*
 * Unit tests for the dimension helpers, which merge groups of 2D dimension nodes and turn batches
 * of 3D dimension data into nodes in the 2D overlay scene of a render window. The Distinct test
 * works on plain lists. Each deployment test first builds a render window with InitSceneViewer,
 * then adds a DimensionDataBatch to a DimensionsHelper and calls DeployDimensions. It then counts
 * and inspects the children of the 2D scene. Every test runs after Init has set the static text
 * measurement, and after InitResources has registered the resource set once for the class.
 */
using LorsaRa.Common.Colors;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Properties;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Dimensions;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Scene.Nodes.D3;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D2;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D3;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Collections.Generic;
using System.Linq;
using CameraNode = LorsaRa.Modelling.Scene.Nodes.D2.CameraNode;
using CurveMesher2D = LorsaRa.Math.LinearAlgebra.Geometry.D2.UniformParametricCurveMesher;
using CurveMesher3D = LorsaRa.Math.LinearAlgebra.Geometry.D3.UniformParametricCurveMesher;
using Dimension1 = LorsaRa.Modelling.Scene.Nodes.D2.Dimension1;
using Dimension2 = LorsaRa.Modelling.Scene.Nodes.D2.Dimension2;
using ICameraNode2 = LorsaRa.Modelling.Scene.Nodes.ICameraNode<LorsaRa.Math.LinearAlgebra.Vector2>;
using ICameraNode3 = LorsaRa.Modelling.Scene.Nodes.ICameraNode<LorsaRa.Math.LinearAlgebra.Vector3>;
using ISceneViewMode2 = LorsaRa.Modelling.Scene.ISceneViewMode<LorsaRa.Math.LinearAlgebra.Vector2>;
using ISceneViewMode3 = LorsaRa.Modelling.Scene.ISceneViewMode<LorsaRa.Math.LinearAlgebra.Vector3>;
using OrthographicCameraNode = LorsaRa.Modelling.Scene.Nodes.D3.OrthographicCameraNode;
using SceneViewer2D = LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D2.SceneViewer;
using SceneViewer3D = LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D3.SceneViewer;
using SurfaceMesher2D = LorsaRa.Math.LinearAlgebra.Geometry.D2.UniformParametricSurfaceMesher;
using SurfaceMesher3D = LorsaRa.Math.LinearAlgebra.Geometry.D3.UniformParametricSurfaceMesher;
using TestContext = Microsoft.VisualStudio.TestTools.UnitTesting.TestContext;
using TextNode2 = LorsaRa.Modelling.Scene.Nodes.TextNode<LorsaRa.Math.LinearAlgebra.Vector2>;

namespace LorsaRa.Modelling.Tests
{
	using Assert = Microsoft.VisualStudio.TestTools.UnitTesting.Assert;

	[TestClass]
	public class DimensionHelper3DTests
	{
		[TestMethod]
		public void DistinctDimension1WithOppositeOutgoingDirection()
		{
			var tm = new TextMaterial<Vector2>();
			var list1 = new List<Dimension1<Vector2>>
			{
				new Dimension1(tm)
				{
					Value = "Value1",
					TargetPoint = new Vector2(0, 1),
					OutgoingDirection = new Vector2(1, 1)
				}
			};
			// Same value and target point as list1, with the outgoing direction reversed.
			var list2 = new List<Dimension1<Vector2>>
			{
				new Dimension1(tm)
				{
					Value = "Value1",
					TargetPoint = new Vector2(0, 1),
					OutgoingDirection = new Vector2(-1, -1)
				}
			};

			var list = new List<List<Dimension1<Vector2>>>();
			list.Add(list1);
			list.Add(list2);
			
			// Distinct changes the outer list in place, so the assertions read the same list
			// object.
			DimensionsHelper<Vector2>.Distinct(list);

			// The two single-entry lists are expected to collapse into one list that holds both
			// dimensions.
			Assert.AreEqual(1, list.Count);
			Assert.AreEqual(2, list[0].Count);
		}

		[TestMethod]
		public void DeployDimensionsWithEmptyBatch()
		{
			InitSceneViewer(out var rw);
			var helper = new DimensionsHelper(rw);

			var batch = new DimensionDataBatch<Vector3>(
				(tm, d) => new Dimension1(tm));
			helper.DimensionBatches.Add(batch);
			helper.DeployDimensions();

			// The 2D scene already holds one child with no dimensions deployed, and the other
			// deployment tests count from this baseline.
			Assert.AreEqual(1, helper.RenderWindow.SceneViewer2D.SceneManager.Scene.Children.Count);
		}

		[TestMethod]
		public void DeployDimensions()
		{
			InitSceneViewer(out var rw);
			var helper = new DimensionsHelper(rw);
			var batch = new DimensionDataBatch<Vector3>(
				(tm, d) => new Dimension1(tm));

			// A single position running one unit along the 3D x axis from the origin.
			var dimensionData = new Dimension1Data<Vector3>
			{
				Value = "value",
				Positions =
				{
					new Dimension1Position<Vector3>(new Vector3(), new Vector3(1,0,0))
				}
			};
			batch.DimensionsData = new IDimensionData<Vector3>[]
			{
				dimensionData
			};

			helper.DimensionBatches.Add(batch);
			helper.DeployDimensions();

			Assert.AreEqual(2, helper.RenderWindow.SceneViewer2D.SceneManager.Scene.Children.Count);
			// Index 1 is used because index 0 is the baseline child seen in the empty-batch test.
			var node = helper.RenderWindow.SceneViewer2D.SceneManager.Scene.Children[1] as Dimension1;
			Assert.AreEqual("value", node.Value);
			Helper.AssertAreEqual(new Vector2(1, 0), node.ValueDirection, 1e-12);
			Helper.AssertAreEqual(new Vector2(0, 0), node.TargetPoint, 1e-12);
			// The 3D origin is expected to land on the 2D origin, with the value direction kept
			// along x.
			Helper.AssertAreEqual(new Vector2(0.005, 0), node.OutgoingDirection, 1e-12);
		}

		/// <summary>
		/// Builds matching 3D and 2D viewers, each with a black surface material and a text
		/// material, and hands the render window back through the out parameter. The render window
		/// must exist before it is added to the host.
		/// </summary>
		public static void InitSceneViewer(out RenderWindow<Vector3> rw)
		{
			var params3D = new SurfaceMeshParameters<Vector3>(new CurveMesher3D(1), new SurfaceMesher3D(1, false), 100);
			var sva3D = new SceneViewMode<Vector3>(new SurfaceMaterial<Vector3>(new ColorBrush(Colors.Black), params3D), new TextMaterial<Vector3>());

			var params2D = new SurfaceMeshParameters<Vector2>(new CurveMesher2D(1), new SurfaceMesher2D(1, false), 100);
			var sva2D = new SceneViewMode<Vector2>(new SurfaceMaterial<Vector2>(new ColorBrush(Colors.Black), params2D), new TextMaterial<Vector2>());

			var sv3D = new SceneViewer3D(sva3D);
			var sv2D = new SceneViewer2D(sva2D);

			var cameraPosition = new Vector3(0, 0, -1);
			// The camera sits at z = -1, looks along the negative z axis and has y as its up
			// direction.
			sv3D.Camera = new OrthographicCameraNode(cameraPosition, Vector3.E3.Negated, Vector3.E2, 10, .125, 1000);
			sv2D.Camera = new CameraNode(10);

			var host = new Modelling.Scene.D3.SceneViewerHost(new Modelling.Scene.D3.SceneManager());
			host.WorkingPlane.IsEnabled = true;
			host.WorkingPlane.IsVisible = true;
			// The unit-test host fixes the viewport at 1200 by 800, which the expected 2D
			// coordinates in the tests depend on.
			rw = new RenderWindow<Vector3>(new UnitTestSceneViewHost(new Size2(1200, 800)), sv3D, sv2D);
			host.AddRenderWindow(rw);
		}

		[TestMethod]
		public void DeployMultipleDimensionsInTheSameRow()
		{
			InitSceneViewer(out var rw);
			var helper = new DimensionsHelper(rw);
			var batch = new DimensionDataBatch<Vector3>((tm, d) => new Dimension2(tm));
			batch.TextMaterial = new TextMaterial<Vector2>();
			// Only overlaps between dimensions are checked, so scene geometry cannot move the
			// nodes.
			batch.TestSceneIntersections = false;
			batch.TestDimensionIntersections = true;
			// 10e-3 is 0.01, which reappears as the y length of each expected outgoing direction.
			batch.MinimalDistance = 10e-3;

			var dimensions = new List<Dimension2Data<Vector3>>();
			for(int i = 0; i < 3; i++)
			{
				var dimension = new Dimension2Data<Vector3>
				{
					Value = i.ToString()
				};
				// Each dimension spans one unit, from x = i to x = i + 1, so the three end to end.
				dimension.Positions.Add(new Dimension2Position<Vector3>(new Vector3(i, 0, 0), new Vector3(i + 1, 0, 0), Vector3.E2));
				dimensions.Add(dimension);
			}

			batch.DimensionsData = dimensions.ToArray();
			helper.DimensionBatches.Add(batch);
			helper.DeployDimensions();

			// One baseline child plus the three deployed dimensions.
			Assert.AreEqual(4, helper.RenderWindow.SceneViewer2D.SceneManager.Scene.Children.Count);

			var dim1 = helper.RenderWindow.SceneViewer2D.SceneManager.Scene.Children.OfType<Dimension2>().First(d => d.Value == "0");
			Assert.AreEqual("0", dim1.Value);
			Helper.AssertAreEqual(new Vector2(0, 10e-3), dim1.OutgoingDirection, 1e-12);
			Helper.AssertAreEqual(new Vector2(0, 0), dim1.PointA, 1e-12);
			// One 3D unit maps to 0.03175 in 2D. Dimension i is therefore expected to span from
			// 0.03175·i to 0.03175·(i+1), and each PointA equals the previous PointB: 0.03175,
			// 0.0635 (2 × 0.03175) and 0.09525 (3 × 0.03175).
			Helper.AssertAreEqual(new Vector2(0.03175, 0), dim1.PointB, 1e-12);

			var dim2 = helper.RenderWindow.SceneViewer2D.SceneManager.Scene.Children.OfType<Dimension2>().First(d => d.Value == "1");
			Assert.AreEqual("1", dim2.Value);
			Helper.AssertAreEqual(new Vector2(0, 10e-3), dim2.OutgoingDirection, 1e-12);
			Helper.AssertAreEqual(new Vector2(0.03175, 0), dim2.PointA, 1e-12);
			Helper.AssertAreEqual(new Vector2(0.0635, 0), dim2.PointB, 1e-12);

			var dim3 = helper.RenderWindow.SceneViewer2D.SceneManager.Scene.Children.OfType<Dimension2>().First(d => d.Value == "2");
			Helper.AssertAreEqual(new Vector2(0, 10e-3), dim3.OutgoingDirection, 1e-12);
			Helper.AssertAreEqual(new Vector2(0.0635, 0), dim3.PointA, 1e-12);
			Helper.AssertAreEqual(new Vector2(0.09525, 0), dim3.PointB, 1e-12);
		}

		[TestInitialize()]
		public void Init()
		{
			// TextMeasurement is static, so it is set again before every test to give each one the
			// same measurement.
			TextNode2.TextMeasurement = new UnitTestTextMeasurement(0.0005);
		}
		
		[ClassInitialize]
		public static void InitResources(TestContext context)
		{
			// Registered once per class, before any test reads a resource value.
			LorsaRa.Common.Collections.ResourceValue<string>.AddResourceSet(Resources.ResourceManager);
		}
	}
}
