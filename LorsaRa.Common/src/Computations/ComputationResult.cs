/*
 * The value a run function returns. Result false is reported as a cancellation, and Data is
 * optional.
 */
namespace LorsaRa.Common.Computations
{

    public class ComputationResult
    {
        public ComputationResult(bool result, object data = null)
        {
            Result = result;
            Data = data;
        }

        public bool Result
        {
            get;
        }

        public object Data
        {
            get;
        }
    }

}
