/*
 * Computes binomial coefficients in double arithmetic. Evaluate divides the product of the top
 * second factors of first! by second!, and returns 0 when second is negative or larger than first.
 */
namespace LorsaRa.Math.Functions
{
    public class CombinationDouble
    {
        public static double GetFactorialPart(int start, int end)
        {
            if (start == 1 && end == 0)
                return 1;
            if (start > end || start < 1) return 0;
            if (start == end) return start;

            double value = start;

            for (int i = start + 1; i <= end; i++)
                value *= i;

            return value;
        }

        public static double Evaluate(int first, int second)
        {
            if (second < 0 || second > first)
                return 0;
            if (first == second || second == 0)
                return 1;

            // For first = 5 and second = 2, GetFactorialPart(4, 5) = 20 divided by
            // GetFactorialPart(1, 2) = 2 gives 10.
            return GetFactorialPart(first - second + 1, first) / GetFactorialPart(1, second);
        }
    }
}
