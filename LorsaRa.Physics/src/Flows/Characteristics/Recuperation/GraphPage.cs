using LorsaRa.Math.Functions.Interpolations;

namespace LorsaRa.Physics.Flows.Characteristics.Recuperation
{
    public class GraphPage : SplineSetsWithAxesPage
    {
        private string _name;
        private System.Uri _image;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public System.Uri Image
        {
            get
            {
                if (_image != null)
                {
                    // The path is fixed up lazily on each read, and the repaired URI replaces the
                    // stored one.
                    if (_image.LocalPath != null)
                    {
                        // Why is this here?
                        // It was found as the image paths sometimes ended up with ",,,//"
                        // instead of ",,,/" at the end, therefore the images failed to load.
                        if (_image.LocalPath.Contains(@",,,//"))
                        {
                            // Only the doubled slash after ",,," is collapsed. The rest of the
                            // local path is left unchanged.
                            _image = new System.Uri(_image.LocalPath.Replace(@",,,//", @",,,/"));
                        }
                    }
                }
                return _image;
            }
            set { _image = value; }
        }
    }
}
