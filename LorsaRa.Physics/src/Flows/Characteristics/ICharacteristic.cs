namespace LorsaRa.Physics.Flows.Characteristics
{
    /// <summary>
    /// Common base of the flow characteristics.
    /// </summary>
    public interface ICharacteristic
    {
    }
}
