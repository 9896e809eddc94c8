/*
 * Factory that returns a new T from its parameterless constructor on every CreateObject call.
 */
namespace LorsaRa.Common.Factories
{
    public class DefaultFactory<T> : Factory<T> where T : new()
    {
        public DefaultFactory(string name, string description = null) : base(name, description)
        { }

        public override T CreateObject()
        {
            return new T();
        }
    }
}
