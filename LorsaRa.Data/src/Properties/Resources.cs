namespace LorsaRa.Data.Properties
{
    /// <summary>
    /// This assembly's resources (Resources.resx), looked up by name through ResourceValue.
    /// </summary>
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new global::System.Resources.ResourceManager("LorsaRa.Data.Properties.Resources", typeof(Resources).Assembly);
    }
}
