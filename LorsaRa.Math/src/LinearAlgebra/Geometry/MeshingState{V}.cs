/*
 * Holds the parameters and working cursor for meshing a parametric surface over a u,v parameter
 * rectangle. Ranges, steps, segment counts and the closure and grouping flags are fixed at
 * construction. The UV cursor, the integer counters and the integer grid stay writable for the
 * meshing code. The surface, a nested state and a UV array are assigned separately.
 */
using System;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    public class MeshingState<V>
        where V : struct, IVector<V, Double>
    {
        /// <summary>
        /// Steps are stored as given and are not derived from the ranges. For example, uFrom 0, uTo
        /// 1 and uSegCount 4 would call for a uStep of 0.25, but nothing here checks this.
        /// </summary>
        public MeshingState(Double uFrom, Double uTo, Double uStep, Int32 uSegCount, 
            Double vFrom, Double vTo, Double vStep, Int32 vSegCount, 
            Boolean uClosed, Boolean vBeginGrouped, Boolean vEndGrouped)
        {
            this.UFrom = uFrom;
            this.UTo = uTo;
            this.VFrom = vFrom;
            this.VTo = vTo;
            this.UStep = uStep;
            this.VStep = vStep;
            this.USegCount = uSegCount;
            this.VSegCount = vSegCount;
            this.UClosed = uClosed;
            this.VBeginGrouped = vBeginGrouped;
            this.VEndGrouped = vEndGrouped;
            // The cursor starts at the lower corner of the parameter rectangle.
            this.UV = new Vector2(this.UFrom, this.VFrom);
            // There is one slot per grid point, counting both ends, so USegCount 4 and VSegCount 2
            // give a 5 by 3 array. A count below -1 makes the allocation throw.
            this.UVIndexes = new Int32[this.USegCount + 1, this.VSegCount + 1];
        }

        public IParametricSurface<V> ParametricSurface { get; set; }
        
        public Int32 USegCount { get; private set; } 
        public Int32 VSegCount { get; private set; } 

        public Double UStep { get; private set; }
        public Double VStep { get; private set; }

        public Double UFrom { get; private set; } 
        public Double UTo { get; private set; }
        public Double VFrom { get; private set; }
        public Double VTo { get; private set; }

        public Boolean UClosed { get; private set; }
        public Boolean VBeginGrouped { get; private set; }
        public Boolean VEndGrouped { get; private set; }

        public Vector2 UV;
        
        public Int32 I;
        public Int32 J;
        public Int32 Ipp;
        public Int32 Jpp;

        public Int32[,] UVIndexes { get; private set; }

        public MeshingState State { get; set; }

        public Vector2[] UVs { get; set; }
    }
}
