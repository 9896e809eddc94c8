/*
 * Extension methods that apply one transformation to a collection of geometries. The caller picks
 * the policy: either every geometry must be transformable and an ArgumentException is thrown
 * otherwise, or the ones that aren't are skipped. The check runs before any geometry is
 * transformed, so a rejected batch is left unchanged.
 */
using LorsaRa.Common.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
  /// <summary>
  /// Provides transformations.
  /// </summary>
  public static class TransformationHelper
  {
    /// <summary>
    /// List extension.
    /// </summary>
    public static void Transform<T, V>(this IList<T> geometries, ITransformation<V, double> transformation, bool skipNontransformable)
      where T : IGeometry<V>
      where V : struct, IVector<V, double>
    {
      // The check runs up front, so a single non-transformable item stops the call before any
      // geometry is touched.
      if (!skipNontransformable)
        geometries.CheckTransformable<T, V>();

      geometries.Transform(g =>
      {
        // When skipping is off, the check above has already passed, so every item is transformed
        // here.
        if (!skipNontransformable || g.IsTransformable)
          g.Transform(transformation);
        return g;
      });
    }

    /// <summary>
    /// Enumerable extension.
    /// </summary>
    public static void Transform<T, V>(this IEnumerable<T> geometries, ITransformation<V, double> transformation, bool skipNontransformable)
      where T : class, IGeometry<V>
      where V : struct, IVector<V, double>
    {
      if (skipNontransformable)
      {
        // Where is lazy, so IsTransformable is tested for each item as the loop reaches it.
        foreach (var g in geometries.Transformable<T, V>())
          g.Transform(transformation);
      }
      else
      {
        // Throws before the loop, so a mixed batch gets no partial transformation.
        geometries.CheckTransformable<T, V>();
        foreach (var g in geometries)
          g.Transform(transformation);
      }
    }

    /// <summary>
    /// Cehck if all geometries are transformable.
    /// </summary>
    public static bool IsTransformable<T, V>(this IEnumerable<T> geometries)
      where T : IGeometry<V>
      where V : struct, IVector<V, double>
    {
      // All returns true for an empty sequence.
      return geometries.All(g => g.IsTransformable);
    }

    /// <summary>
    /// Check if all geometries are transformable and throws exception if not.
    /// </summary>
    public static void CheckTransformable<T, V>(this IEnumerable<T> geometries)
      where T : IGeometry<V>
      where V : struct, IVector<V, double>
    {
      // An empty sequence passes, because Any finds nothing.
      if (geometries.Any(g => !g.IsTransformable))
        throw new ArgumentException("All geometries must be transformable.", "geometries");
    }

    /// <summary>
    /// Get only transformable geometries.
    /// </summary>
    public static IEnumerable<T> Transformable<T, V>(this IEnumerable<T> geometries)
      where T : class, IGeometry<V>
      where V : struct, IVector<V, double>
    {
      return geometries.Where(g => g.IsTransformable);
    }
  }
}
