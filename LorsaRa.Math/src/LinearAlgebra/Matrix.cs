/*
 * Holds a dense matrix as an array of separate row arrays, with an indexer, a shape query and a
 * deep copy; QrDecomposition clones one and then works on its row arrays directly.
 */
using System;

namespace LorsaRa.Math.LinearAlgebra
{
    /// <summary>
    /// A dense matrix of any size, stored as rows.
    /// </summary>
    public class Matrix
    {
        public Matrix(int rows, int columns)
        {
            Data = new double[rows][];

            for (int i = 0; i < rows; i++)
                Data[i] = new double[columns];
        }

        /// <summary>
        /// A matrix filled from <paramref name="values"/> row by row.
        /// </summary>
        public Matrix(int rows, int columns, double[] values) : this(rows, columns)
        {
            // Row i is copied from values[i*columns] onward, so values needs at least rows*columns
            // entries; for 2×3 and values 1..6 the rows are (1, 2, 3) and (4, 5, 6).
            for (int i = 0; i < rows; i++)
                Array.Copy(values, i * columns, Data[i], 0, columns);
        }

        /// <summary>
        /// These are the live row arrays, not a copy, so writes through Data change this matrix.
        /// </summary>
        public double[][] Data { get; }

        public int Rows { get { return Data.Length; } }

        /// <summary>
        /// A matrix with zero rows reports zero columns, whatever was asked at construction.
        /// </summary>
        public int Columns { get { return Data.Length == 0 ? 0 : Data[0].Length; } }

        public bool IsSquare { get { return Rows == Columns; } }

        public double this[int row, int column]
        {
            get { return Data[row][column]; }
            set { Data[row][column] = value; }
        }

        public Matrix Clone()
        {
            var clone = new Matrix(Rows, Columns);

            for (int i = 0; i < Rows; i++)
                Data[i].CopyTo(clone.Data[i], 0);

            return clone;
        }
    }
}
