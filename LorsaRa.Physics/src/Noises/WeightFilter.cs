/*
 * Lists the A, B, C, D and Z weightings, plus None and Undefined.
 */
namespace LorsaRa.Physics.Noises
{
    public enum WeightFilter
    {
        None = 0,
        A = 1,
        B = 2,
        C = 3,
        D = 4,
        Z = 5,
        Undefined = 6
    }
}
