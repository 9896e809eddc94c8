using LorsaRa.Common.XML;

namespace LorsaRa.Common.UserSettings
{
    /// <summary>
    /// User settings identified by a string id, and serializable.
    /// </summary>
    public interface IUserSettings : IId<string>, ISerializable
    {
    }
}
