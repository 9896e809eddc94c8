namespace LorsaRa.Data
{
    /// <summary>
    /// An entry of a subject's contacts: address, phone, e-mail, person...
    /// </summary>
    public interface IContact
    {
    }
}
