namespace LorsaRa.Data
{
    using LorsaRa.Common.Collections;
    using LorsaRa.Common.XML;

    /// <summary>
    /// A named group of a catalogue; its children are its subgroups and items.
    /// </summary>
    public class Group : ItemWithNameDescription<Group>
    {
        public Group()
        {
        }

        public Group(IMultiCulture<string> name, IMultiCulture<string> description)
        {
            Name = name;
            Description = description;
        }

        public new class Activator : ItemWithNameDescription<Group>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new Group();
            }
        }
    }
}
