namespace LorsaRa.Common.WPF
{
    /// <summary>
    /// Converts one item of T into another T.
    /// </summary>
    public interface ITransformer<T> : ITransformer<T, T>
    {
    }
}
