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

        public double[][] Data { get; }

        public int Rows { get { return Data.Length; } }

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
