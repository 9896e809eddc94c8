using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Data;
using LorsaRa.Math.Geometry;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using System;
using System.Collections.Generic;
using System.Linq;
using CalreLor.Core.Project;

namespace CalreLor.Core
{
	/// <summary>
	/// It can be used to provide general use functions called from different plug-in
	/// implementations.
	/// </summary>
	public static partial class Helper
	{
		#region Methods

		/// <summary>
		/// Searches the cad symbols of the cabinet for rectangles where a block of devices can be placed
		/// and stores them, sorted from top to bottom, in the ComponentPlaceHoldersProperty of the scene nodes.
		/// </summary>
		/// <param name="cabinet">The cabinet.</param>
		public static void SetsComponentPlaceholders(this Product cabinet)
		{
			// A null cabinet is ignored and no property is written.
			if (cabinet == null)
			{
				return;
			}

			// les véritables sceneNodes regroupés dans une liste
			List<ISceneNode<Vector2>> cadSymbolSceneNodes = new List<ISceneNode<Vector2>>();
			// The scene nodes of the cabinet's appearances in the project model are collected into
			// this list before any geometry is read.
			AddSceneNodeAppearances(cabinet, ProjectView.Model, cadSymbolSceneNodes);

			// sera utilisé pour y placer toutes les rectangles trouvés, de toutes les différentes filles
			List<Rectangle> totalRectanglesFound = new List<Rectangle>();

			// on scanne l'ensemble des SceneNodes
			foreach (ISceneNode<Vector2> sceneNode in cadSymbolSceneNodes)
			{
				// Each scene node keeps only its own rectangles, in its own coordinates.
				totalRectanglesFound.Clear();

				// à l'aide de la méthode ThisAndAllChildren, on récupère toutes les filles ayant une géométrie

				// pour chacune des filles
				foreach (IGeometryNode<Vector2> childSceneNode in LorsaRa.Common.Collections.Helper.ThisAndAllChildren(sceneNode).OfType<IGeometryNode<Vector2>>())
				{
					// la géométry qui lui est liée
					IGeometry<Vector2> geometry = childSceneNode.Geometry;


					// une matrice de calcul pour sa transformation par rapport au sceneNode
					MatrixD2 matrix = LorsaRa.Modelling.Scene.Nodes.Helper.Transformation<Vector2>(childSceneNode, sceneNode).ToMatrixD2();


					// cas des polylineMesh
					if (geometry is PolylineMesh)
					{
						// on travaille sur une copie du polylineMesh
						PolylineMesh polylineMesh = (geometry as PolylineMesh).CloneOrDefault(null);

						// optimisation
						polylineMesh.Optimize(new MeshOptimizationParameters(true, true, new Tolerances(0.001, 0d, 0d)));

						// The list is cleared and refilled for every child polyline that has at
						// least five indexes.
						List<Vector2> rectangleCorners = new List<Vector2>();

						// pour chaque polyline fille du mesh
						for (int p = 0; p < polylineMesh.ChildrenCount; p++)
						{
							IIndexes linePolylineIndexes = polylineMesh.GetChildrenIndexesAt(p);

							// si on a au moins 5 points, on continue
							if (linePolylineIndexes.Count >= 5)
							{
								rectangleCorners.Clear();

								// on obtient la collection (liste de Points)
								linePolylineIndexes.GetValues(polylineMesh.Points, rectangleCorners);


								// une polyline fermée de 5 points répète le premier point : on retire le dernier
								if (rectangleCorners.Count == 5)
								{
									// A closed polyline with five points repeats its first point,
									// so the last point is dropped to leave the four corners.
									rectangleCorners.RemoveAt(rectangleCorners.Count - 1);
								}
								// on cherche les coordonnées min et max
								LorsaRa.Math.LinearAlgebra.Helper.MinMaxCoordinates(rectangleCorners, out Vector2 minCoord, out Vector2 maxCoord);
								// The difference of the corners is the full width and height, and
								// it is compared with the full ComponentPlaceHolderHeight; for
								// example, corners (10, 0) and (110, 45) give (100, 45).
								Vector2 size = maxCoord - minCoord;
								size.Abs();

								// hauteur de 45 et largeur supérieure à 5 composants
								if (DoubleHelper.Equal(ComponentPlaceHolderHeight, size.X2, 0.005) && size.X1 > DefaultComponentWidth * 5)
								{
									// The rectangle is built from its size with its bottom-left
									// corner at the origin, and the transforms below then place it
									// in the scene node's coordinates.
									Rectangle rectangle = new Rectangle(new Size2(size.X1, size.X2), OriginLocation.LeftBottom);
									// translation vers le minCoord
									rectangle.Transform(MatrixD2.Translation(minCoord));

									// transformation propre au mesh
									if (polylineMesh.Transformation != null)
									{
										rectangle.Transform(polylineMesh.Transformation);
									}


									// et on applique la transformation du noeud
									rectangle.Transform(matrix);

									totalRectanglesFound.Add(rectangle);
								}
							}
						}
					}
					else if (geometry is Rectangle)
					{
						// dans certains sceneNodes on a comme geometry un rectangle directement

						Rectangle rectangle = geometry as Rectangle;

						// on s'assure d'avoir une hauteur de 45 (demi 22,5)
						if (DoubleHelper.Equal(rectangle.HalfSize.Height, ComponentPlaceHolderHeight / 2, 0.005))
						{
							// et on utilise un seuil à la demi-largeur de 5 composants
							if (rectangle.HalfSize.Width > (DefaultComponentWidth * 5) / 2)
							{
								// on transforme une copie du rectangle
								rectangle = rectangle.CloneOrDefault(null);
								rectangle.Transform(matrix);
								totalRectanglesFound.Add(rectangle);
							}
						}
					}
					else if(geometry is Polyline)
                    {
						// au cas où
						Polyline polyline = geometry as Polyline;
						// Only polylines with more than four points are measured. Their extent is
						// taken in their own coordinates and then moved by the node transform.
						if (polyline.Points.Count > 4)
						{
							LorsaRa.Math.LinearAlgebra.Helper.MinMaxCoordinates(polyline.Points, out Vector2 minCoord, out Vector2 maxCoord);
							Vector2 size = maxCoord - minCoord;
							size.Abs();
							if (DoubleHelper.Equal(ComponentPlaceHolderHeight, size.X2, 0.005) && size.X1 > DefaultComponentWidth * 5)
							{
								Rectangle rectangle = new Rectangle(new Size2(size.X1, size.X2), OriginLocation.LeftBottom);

								// translation vers le minCoord
								rectangle.Transform(MatrixD2.Translation(minCoord));

								// et on applique la transformation du noeud
								rectangle.Transform(matrix);
								totalRectanglesFound.Add(rectangle);
							}
						}
					}
				}


				// si on a trouvé des rectangles
				if (totalRectanglesFound.Count > 0)
				{
					// on les trie du haut vers le bas
					totalRectanglesFound.Sort((Rectangle a, Rectangle b) => { double c = a.BoundingBox.MaxCorner.X2; return -c.CompareTo(b.BoundingBox.MaxCorner.X2); });

					// pour pouvoir ensuite le mettre dans une liste et l'envoyer.
					sceneNode.DP.SetValueFast(Helper.ComponentPlaceHoldersProperty, totalRectanglesFound.ToArray());
				}
			}
		}

		/// <summary>
		/// Get all the rectangles defining the room for all the devices being able to be placed there and
		/// calculates the total length.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public static int SumPlaceHolderPositions(this ISceneNode<Vector2> node)
		{
			ValidationHelper.ValidateNonNullArgument(node, "node");

			// it will count for every placeholder, the valid (1)-rooms found.
			int result = 0;

			// retrives all the "rectangles" present for this node.
			Rectangle[] placeholders = node.Value< Rectangle[]> (Helper.ComponentPlaceHoldersProperty);

			// means no placeholders are defined for this node.
			if (placeholders.IsNullOrEmpty())
			{
				return 0;
			}

			// foreach placeholder
			foreach (Rectangle placeholder in placeholders)
			{
				// number of components fitting into this placeholder
				result += (int)((placeholder.HalfSize.Width * 2 / DefaultComponentWidth));
			}
			return result;
		}

		/// <summary>
		/// Cuts the source mesh along the given line. The separated part is returned in cuttedPart,
		/// which is null if the mesh doesn't reach beyond the start of the line.
		/// </summary>
		/// <param name="sourceMesh"></param>
		/// <param name="lineStart"></param>
		/// <param name="lineDirection"></param>
		/// <param name="lineType"></param>
		/// <param name="cuttedPart"></param>
		public static void CutMesh(PolylineMesh sourceMesh, Vector2 lineStart, Vector2 lineDirection, LineTypes lineType, out PolylineMesh cuttedPart)
		{
			IBoundingBox<Vector2> boundingBox = sourceMesh.BoundingBox;
			// If the mesh has no bounding box, or does not reach more than 0.001 past the start of
			// the line, nothing is cut and the source mesh stays untouched.
			if (boundingBox == null || boundingBox.MaxCorner.X1 < lineStart.X1 + 0.001)
			{

				cuttedPart = null;
				return;
			}

			// add the intersection points with the line into the sourceMesh
			LorsaRa.Math.LinearAlgebra.Geometry.D2.Helper.AddIntersectionPointsToMesh(sourceMesh, lineStart, lineDirection, lineType, 0.000001);

			// the cutted part starts as a copy of the source mesh
			cuttedPart = sourceMesh.CloneOrDefault(null);

			// clears the cutted part (keeps the points but with no indexes at all)
			cuttedPart.ChildrenIndexes.Clear();


			for (int i = 0; i < sourceMesh.ChildrenCount; i++)
			{
				IndexPolyline childrenIndex = sourceMesh.ChildrenIndexes[i];

				// first point of the child on the right of the line
				int idA = IndexOfPointOnTheRight(sourceMesh.Points, childrenIndex, 0, lineStart, lineDirection);
				if (idA >= 0)
				{

					// first point of the child on the left of the line
					int idB = IndexOfPointOnTheLeft(sourceMesh.Points, childrenIndex, 0, lineStart, lineDirection);


					// first point on the left after idA (-1 if nothing)
					int idBOfTotalRange = IndexOfPointOnTheLeft(sourceMesh.Points, childrenIndex, idA, lineStart, lineDirection);

					// no point on the left after idA: the whole child goes to the cutted part
					if (idB == idA - 1 && idBOfTotalRange < 0)
					{
						// Removing the child shifts the later children down by one, and the
						// decrement below revisits the same index.
						sourceMesh.ChildrenIndexes.RemoveAt(i);


						// add the line without idA - all in cutted Part
						cuttedPart.ChildrenIndexes.Add(childrenIndex);

						i--;
					}
					else
					{
						if (idB == idA - 1 && idB == 0)
						{
							idA = 0;
							idB = idBOfTotalRange;
						}
						if (idB < idA)
						{
							// 1) get the elements from the start up to idA
							idB = 0;
							List<Int32> newData = childrenIndex.Data.GetRange(idB, idA - idB);

							// 2) add them as a new child of the sourceMesh
							sourceMesh.ChildrenIndexes.Add(new IndexPolyline(newData));

							// 3) remove them from the current child
							childrenIndex.Data.RemoveRange(idB, idA - idB - 1);
						}
						else
						{
							// add the elements up to idB to the cutted part
							idA = 0;
							List<Int32> newData = childrenIndex.Data.GetRange(idA, idB - idA + 1);
							cuttedPart.ChildrenIndexes.Add(new IndexPolyline(newData));


							childrenIndex.Data.RemoveRange(idA, idB - idA);
						}

						// The same index is visited again because the current child was shortened.
						// Children appended to the source mesh are reached later in the loop,
						// because the loop reads ChildrenCount on every pass.
						i--;
					}
				}

			}


			sourceMesh.InvalidateCachedValues();
			cuttedPart.InvalidateCachedValues();

			// Children left with too few indexes by the split are dropped before the mesh is
			// optimized.
			LorsaRa.Math.LinearAlgebra.Geometry.D3.PolylineMesh.RemoveInvalidParts(sourceMesh.ChildrenIndexes);

			// The small tolerances keep the vertices inserted on the cut line from being merged
			// into their neighbours.
			MeshOptimizationParameters meshOptimizationParameters = new MeshOptimizationParameters(true, true, new Tolerances(0.000001, 0.0001, 0));
			sourceMesh.Optimize(meshOptimizationParameters);
			cuttedPart.Optimize(meshOptimizationParameters);

			cuttedPart.InvalidateCachedValues();

		}

		/// <summary>
		/// Draws a horizontal or vertical line which closes or cuts a closed polyline mesh at the value of 
		/// the edge, maximum or minimum of the mesh.
		/// </summary>
		/// <param name="sceneNode"></param>
		/// <param name="value"></param>
		/// <param name="horizontal"></param>
		/// <exception cref="ArgumentNullException"></exception>
		public static void AddClosingLine(ISceneNode<Vector2> sceneNode, double value, bool horizontal)
		{
			ValidationHelper.ValidateNonNullArgument(sceneNode, "sceneNode");

			// Both bounds start at the opposite extremes, so the first point found on the line
			// sets both of them. If no point matches, material stays null and no line is added.
			double start = double.MaxValue;
			double end = double.MinValue;
			IMaterial<Vector2> material = null;
			foreach (IGeometryNode<Vector2> node in sceneNode.Children.OfType<IGeometryNode<Vector2>>())
			{
				if (node.Geometry is PolylineMesh mesh)
				{
					// The mesh transformation is applied before the node transformation, so the
					// points are compared in the coordinates of sceneNode, the same space as
					// value.
					MatrixD2 matrix = LorsaRa.Math.LinearAlgebra.Helper.AppendIfNotNull(mesh.Transformation, node.Transformation).ToMatrixD2();
					if (horizontal)
					{
						for (int i = 0; i < mesh.Points.Count; i++)
						{
							Vector2 p = mesh.Points[i];
							matrix.TransformPoint(ref p);

							if (DoubleHelper.Equal(p.X2, value, 0.000001))
							{
								// the point lies on the line - extend the range of the line
								if (p.X1 < start)
								{
									start = p.X1;
								}
								if (p.X1 > end)
								{
									end = p.X1;
								}
								// The material of the last node with a point on the line is used,
								// and it is cloned when the line is created.
								material = node.Material;
							}
						}


					}
					else
					{
						for (int i = 0; i < mesh.Points.Count; i++)
						{
							Vector2 p = mesh.Points[i];
							matrix.TransformPoint(ref p);

							if (DoubleHelper.Equal(p.X1, value, 0.000001))
							{
								// the point lies on the line - extend the range of the line
								if (p.X2 < start)
								{
									start = p.X2;
								}
								if (p.X2 > end)
								{
									end = p.X2;
								}
								material = node.Material;
							}
						}

					}
				}
			}
			// Only direct children of sceneNode are scanned. A single matching point gives a line
			// whose start and end are the same point.
			if (material != null)
			{
				ISceneNode<Vector2> closingLine = null;
				if (horizontal)
				{
					closingLine = new Line(new Vector2(start, value), new Vector2(end, value)).Node2D(material.CloneOrDefault(null));
				}
				else
				{
					closingLine = new Line(new Vector2(value, start), new Vector2(value, end)).Node2D(material.CloneOrDefault(null));
				}
				sceneNode.Children.Add(closingLine);
			}
		}

		/// <summary>
		/// Calculates and returns the size of the models part of the product.
		/// </summary>
		/// <param name="product"></param>
		/// <returns></returns>
		public static Vector2 GetModelSize(Product product)
		{
			Vector2 result = Vector2.Zero;
			foreach (IAppearance appearance in product.Appearances)
			{
				// Only appearances tagged "cadsymbol" are measured. Their widths and heights are
				// added together, so two symbols of 10 x 20 give 20 x 40 rather than their common
				// extent.
				if ("cadsymbol".Equals(appearance.Tag) && appearance is SceneNodeAppearance<Vector2>)
				{
					BoundingBox bb = GetBoundingBoxOfGeometryNodes((appearance as SceneNodeAppearance<Vector2>).SceneNode, false, false);
					if (bb != null)
					{
						result.X1 += bb.HalfSize.X1 * 2;
						result.X2 += bb.HalfSize.X2 * 2;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Removes all groups defined in the product which have a Talratix id defined.
		/// </summary>
		/// <param name="product"></param>
		public static void RemoveTalratixGroups(this Product product)
		{
			if (product == null)
			{
				return;
			}
			if (product.Groups != null)
			{
				// Only groups without the Talratix id property are kept.
				Group[] updatedGroups = product.Groups.Where(g => !g.Contains(Helper.TalratixIdProperty)).ToArray();
				if (!updatedGroups.IsNullOrEmpty())
				{
					product.Groups = updatedGroups;
				}
				else
				{
					// When no group is left, the value is cleared instead of being set to an empty
					// array.
					product.ClearValue(LorsaRa.Products.Helper.GroupsProperty);
				}
			}
		}

		#endregion
	}
}
