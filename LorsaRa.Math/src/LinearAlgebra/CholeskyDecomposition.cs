using System;
using System.Linq;

namespace LorsaRa.Math.LinearAlgebra
{
    /// <summary>
    /// Cholesky decoposition.
    /// </summary>
    /// <remarks>
    /// For a symmetric, positive definite matrix A, the Cholesky decomposition
    /// is a lower triangular matrix L so that A = L*L'.
    /// </remarks>
    public class CholeskyDecomposition
    {
        // Matrix storage.
        private Matrix L;

        // Symmetric and positive definite flags.
        private bool symmetric;
        private bool positiveDefinite;

        /// <summary>
        /// Initializes a new instance of the <see cref="CholeskyDecomposition"/> object.
        /// </summary>
        /// <param name="value">Matrix to decompose.</param>
        public CholeskyDecomposition(Matrix value)
        {
            // initial check of matrix
            if (value == null)
                throw new ArgumentNullException("value");

            // Only squareness is checked here; symmetry is measured during the loop and reported
            // rather than rejected.
            if (value.IsSquare == false)
                throw new ArgumentException("Matrix is not square.", "value");

            // prepare decomposition matrix
            int n = value.Rows;
            L = new Matrix(n, n);

            // prepare data rows
            double[][] x = value.Data;
            double[][] l = L.Data;

            // set default states
            positiveDefinite = true;
            symmetric = true;

            // main loop
            for (int j = 0; j < n; j++)
            {
                // Row j is built from rows 0 to j-1 of L, so rows must be computed in ascending
                // order.
                double[] Lj = l[j];
                double d = 0.0;

                for (int k = 0; k < j; k++)
                {
                    double[] Lk = l[k];
                    double s = 0.0;

                    for (int i = 0; i < k; i++)
                    {
                        s += Lk[i] * Lj[i];
                    }

                    // Only the lower triangle of the input feeds L. If an earlier pivot was
                    // clamped to zero, this divides by zero, but IsPositiveDefinite is already
                    // false by then.
                    Lj[k] = s = (x[j][k] - s) / l[k][k];
                    d += s * s;
                    // Exact comparison with no tolerance, so rounding differences mark the matrix
                    // as not symmetric.
                    symmetric &= x[k][j] == x[j][k];
                }

                // For [[4,2],[2,3]], L[0][0] = 2, L[1][0] = 2/2 = 1, and this pivot is 3 - 1 = 2,
                // so L[1][1] = sqrt(2).
                d = x[j][j] - d;
                // A zero, negative or NaN pivot clears the flag, but the decomposition still runs
                // to the end.
                positiveDefinite &= d > 0.0;
                // Clamping keeps Sqrt from returning NaN for a negative pivot.
                l[j][j] = System.Math.Sqrt(System.Math.Max(d, 0.0));

                for (int k = j + 1; k < n; k++)
                    l[j][k] = 0.0;
            }

        }

        /// <summary>
        /// Gets a value indicating whether matrix is symmetric.
        /// </summary>
        public bool IsSymmetric
        {
            get { return symmetric; }
        }

        /// <summary>
        /// Gets a value indicating whether matrix is symmetric and positive definite.
        /// </summary>
        public bool IsPositiveDefinite
        {
            get { return positiveDefinite; }
        }

        /// <summary>
        /// Gets left triangular factor (<c>L</c>), so that <c>A = L * L'</c>.
        /// </summary>
        public Matrix LeftTriangularFactor
        {
            get { return L; }
        }

        /// <summary>
        /// Solves a set of equation systems of type <c>A * X = B</c>.
        /// </summary>
        /// <param name="value">Right hand side matrix with as many rows as A.</param>
        /// <returns>Matrix with as many columns as <paramref name="value"/> and as many rows as A so that <c>A * X = B</c>.</returns>
        public Matrix Solve(Matrix value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            if (value.Rows != L.Rows)
                throw new ArgumentException("Matrix dimensions do not match.");

            // Both flags are checked on every call, so each diagonal entry is above zero and the
            // divisions below are defined.
            if (symmetric == false)
                throw new InvalidOperationException("Matrix is not symmetric.");

            if (positiveDefinite == false)
                throw new InvalidOperationException("Matrix is not positive definite.");

            // store params
            int n = L.Rows;
            int nx = value.Columns;

            // copy right hand part
            Matrix x = value.Clone();

            // get L data
            double[][] l = L.Data;

            // solve L * Y = B
            for (int k = 0; k < L.Rows; k++)
            {
                for (int j = 0; j < nx; j++)
                {
                    x[k, j] /= l[k][k];
                }
                for (int i = k + 1; i < n; i++)
                {
                    for (int j = 0; j < nx; j++)
                    {
                        // Forward substitution removes column k from the rows below it.
                        x[i, j] -= x[k, j] * l[i][k];
                    }
                }
            }

            // solve L' * X = Y
            for (int k = n - 1; k >= 0; k--)
            {
                for (int j = 0; j < nx; j++)
                {
                    x[k, j] /= l[k][k];
                }

                for (int i = 0; i < k; i++)
                {
                    for (int j = 0; j < nx; j++)
                    {
                        // Reading l[k][i] uses the transpose of L without building it.
                        x[i, j] -= x[k, j] * l[k][i];
                    }
                }
            }

            // store result
            return x;
        }

    }
}
