/*
 * Factory that produces a new random Guid on each call and is named "Guid" by default.
 */
using System;

namespace LorsaRa.Common.Factories
{
    public class GuidFactory : Factory<Guid>
    {
        public GuidFactory(string name = "Guid", string description = null) : base(name, description, 1)
        { }

        public override Guid CreateObject()
        {
            return Guid.NewGuid();
        }
    }
}
