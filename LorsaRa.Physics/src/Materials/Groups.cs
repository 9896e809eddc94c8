/*
 * Declares three predefined material group contexts, each built by Physics.Helper.Context from a
 * fixed Guid and a name; these are the kinds of contexts that Material.Groups holds.
 */
using System;

namespace LorsaRa.Physics.Materials
{
    using LorsaRa.Common.Contexts;

    public static class Groups
    {
        public static readonly MultiCultureContext<Guid> Air = LorsaRa.Physics.Helper.Context(new Guid("{4CACE962-EA6C-41A3-87AE-C9B270FC67A5}"), "Air");
        public static readonly MultiCultureContext<Guid> Water = LorsaRa.Physics.Helper.Context(new Guid("{0A3BE570-08D7-4D7B-BCC2-70904CAB8072}"), "Water");
        public static readonly MultiCultureContext<Guid> Electricity = LorsaRa.Physics.Helper.Context(new Guid("{F2C84153-446B-4946-A959-24B682E2F56D}"), "Electricity");
    }
}
