/*
 * Factors a matrix with Householder reflections in the constructor, then solves least-squares
 * systems against the factors. One array holds each column's reflection vector on and below the
 * diagonal, with R's entries above it. R's diagonal is kept in a separate array. Solve replays the
 * reflections on the right-hand side and back-substitutes through R.
 */
using System;

namespace LorsaRa.Math.LinearAlgebra
{
    /// <summary>
    /// QR decomposition by Householder reflections of a matrix with at least as many rows as columns;
    /// <see cref="Solve"/> gives the least-squares solution of A·X = B.
    /// </summary>
    public class QrDecomposition
    {
        private readonly double[][] _qr;
        private readonly double[] _diagonal;
        private readonly int _rows, _columns;

        public QrDecomposition(Matrix value)
        {
            // Works on a clone, so the caller's matrix is left unchanged.
            _qr = value.Clone().Data;
            _rows = value.Rows;
            _columns = value.Columns;
            _diagonal = new double[_columns];

            for (int k = 0; k < _columns; k++)
            {
                double norm = 0;

                for (int i = k; i < _rows; i++)
                    norm = Hypot(norm, _qr[i][k]);

                if (norm != 0)
                {
                    // The norm takes the diagonal's sign, so adding 1 never cancels; column (3, 4)
                    // scales to (0.6, 0.8), its diagonal becomes 1.6, and R's diagonal is −5.
                    if (_qr[k][k] < 0)
                        norm = -norm;

                    for (int i = k; i < _rows; i++)
                        _qr[i][k] /= norm;

                    _qr[k][k] += 1;

                    for (int j = k + 1; j < _columns; j++)
                    {
                        double s = 0;

                        for (int i = k; i < _rows; i++)
                            s += _qr[i][k] * _qr[i][j];

                        // Reflects column j: s = −(v·a_j)/v_k, then a_j gains s·v.
                        s = -s / _qr[k][k];

                        for (int i = k; i < _rows; i++)
                            _qr[i][j] += s * _qr[i][k];
                    }
                }

                // A zero column skips the reflection and stores 0, which IsFullRank then rejects.
                _diagonal[k] = -norm;
            }
        }

        public bool IsFullRank
        {
            get
            {
                foreach (var d in _diagonal)
                    if (d == 0)
                        return false;

                return true;
            }
        }

        public Matrix Solve(Matrix value)
        {
            if (value.Rows != _rows)
                throw new ArgumentException("Matrix row dimensions must agree.");

            if (!IsFullRank)
                throw new InvalidOperationException("Matrix is rank deficient.");

            int count = value.Columns;
            var x = value.Clone().Data;

            // Applies Qᵀ to the right-hand side.
            for (int k = 0; k < _columns; k++)
                for (int j = 0; j < count; j++)
                {
                    double s = 0;

                    for (int i = k; i < _rows; i++)
                        s += _qr[i][k] * x[i][j];

                    s = -s / _qr[k][k];

                    for (int i = k; i < _rows; i++)
                        x[i][j] += s * _qr[i][k];
                }

            // Solves R·X = Qᵀ·B by back substitution.
            for (int k = _columns - 1; k >= 0; k--)
            {
                // Back substitution divides by R's diagonal, then removes the solved row from the
                // rows above.
                for (int j = 0; j < count; j++)
                    x[k][j] /= _diagonal[k];

                for (int i = 0; i < k; i++)
                    for (int j = 0; j < count; j++)
                        x[i][j] -= x[k][j] * _qr[i][k];
            }

            // Only the first _columns rows form the solution; the rows below hold the part of Qᵀ·B
            // that R cannot match.
            var result = new Matrix(_columns, count);

            for (int i = 0; i < _columns; i++)
                Array.Copy(x[i], result.Data[i], count);

            return result;
        }

        private static double Hypot(double a, double b)
        {
            return System.Math.Sqrt(a * a + b * b);
        }
    }
}
