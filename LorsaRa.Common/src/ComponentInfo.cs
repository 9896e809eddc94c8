using System;
using System.Text;

namespace LorsaRa.Common
{
    public class ComponentInfo : Events.NotifyPropertyChange
    {
        #region ComponentInfo
        private string _name;
        public virtual string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private object _logo;
        public virtual object Logo
        {
            get { return _logo; }
            set { _logo = value; }
        }

        private Uri _uri;
        public virtual Uri Uri
        {
            get { return _uri; }
            set { _uri = value; }
        }

        private string _description;
        public virtual string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        private string _company;
        public virtual string Company
        {
            get { return _company; }
            set { _company = value; }
        }

        private Uri _companyUri;
        public virtual Uri CompanyUri
        {
            get { return _companyUri; }
            set { _companyUri = value; }
        }

        private string _copyright;
        public virtual string Copyright
        {
            get { return _copyright; }
            set { _copyright = value; }
        }

        private Uri _copyrightUri;
        public virtual Uri CopyrightUri
        {
            get { return _copyrightUri; }
            set { _copyrightUri = value; }
        }

        private string _version;
        public virtual string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        private object _tag;
        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        private object _license;
        public virtual object License
        {
            get { return _license; }
            set { _license = value; }
        }

        private Uri _licenseUri;
        public virtual Uri LicenseUri
        {
            get { return _licenseUri; }
            set { _licenseUri = value; }
        }

        /// <summary>
        /// Writes one "Label:\tvalue\n" line per field. For example, with Name "Tool" it writes
        /// "Name:\tTool\n", and a null field leaves only the label. Logo and Tag are not written.
        /// </summary>
        public override string ToString()
        {
            var b = new StringBuilder();
            b.AppendFormat("Name:\t{0}\n", Name);
            b.AppendFormat("Uri:\t{0}\n", Uri);
            b.AppendFormat("Version:\t{0}\n", Version);
            b.AppendFormat("Description:\t{0}\n", Description);
            b.AppendFormat("Company:\t{0}\n", Company);
            b.AppendFormat("CompanyUri:\t{0}\n", CompanyUri);
            b.AppendFormat("Copyright:\t{0}\n", Copyright);
            b.AppendFormat("CopyrightUri:\t{0}\n", CopyrightUri);
            b.AppendFormat("License:\t{0}\n", License);
            b.AppendFormat("LicenseUri:\t{0}\n", LicenseUri);
            return b.ToString();
        }
        #endregion
    }
    public class ApplicationUriContainer : StaticBaseAndDefaultUriContainer<ApplicationInfo>
    {
        static ApplicationUriContainer()
        {
            // The trailing backslash makes Uri treat the folder as a directory. A relative URI
            // then resolves inside it instead of replacing the folder's last segment.
            StaticBaseUri= new Uri(ApplicationInfo.Instance.Folder + '\\');
        }
        public ApplicationUriContainer() { }
        public ApplicationUriContainer(Uri uri) : base(uri) { }
    }
}
