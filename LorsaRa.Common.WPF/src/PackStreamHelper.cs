using System;
using System.IO;
using System.IO.Packaging;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows.Xps.Packaging;
using LorsaRa.Common;
using LorsaRa.Common.IO;
using LorsaRa.Common.Text;

namespace LorsaRa.Common.WPF
{
    /// <summary>
    /// Implements helper methods for reading and writing pack URIs.
    /// </summary>
    public static class PackStreamHelper
    {
        #region Constructors

        /// <summary>
        /// Registers the pack scheme with WebRequest once per process, before any stream is opened;
        /// without it, pack URIs cannot be opened through a web request.
        /// </summary>
        static PackStreamHelper()
        {
            WebRequest.RegisterPrefix(PackUriHelper.UriSchemePack, new PackWebRequestFactory());
        }

        #endregion
        #region Static

        /// <summary>
        /// Gets a web request stream for the resource with the URI.
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="accessMode"></param>
        /// <returns></returns>
        public static Stream GetWebStream(this Uri uri, FileAccess accessMode)
        {
            return LorsaRa.Common.IO.Helper.GetWebStream(uri, accessMode);
        }

        /// <summary>
        /// Gets a web request stream for the resource with the URI.
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="nullIfFromCache"></param>
        /// <returns></returns>
        public static Stream GetWebStream(this Uri uri, bool nullIfFromCache)
        {
            return LorsaRa.Common.IO.Helper.GetWebStream(uri, nullIfFromCache);
        }

        /// <summary>
        /// Gets a web request stream for the resource with the URI.
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static string GetPath(Uri uri)
        {
            // If not application
            if (!IsApplicationResourceUri(uri))
            {
                // Plain file or web URIs give their path with escapes such as %20 decoded.
                return Uri.UnescapeDataString(uri.AbsolutePath);
            }
            else
            {
                // If not site of origin
                if (!IsSiteOfOriginUri(uri))
                {
                    // Application URIs inside an assembly have no folder on disk, so only
                    // site-of-origin URIs can be turned into a path.
                    throw new ArgumentException("Currently only siteoforigin:/// uri is supported.",  nameof(uri));
                }

                // Return unescaped
                return ApplicationInfo.Instance.Folder + Uri.UnescapeDataString(uri.AbsolutePath);
            }
        }

        /// <summary>
        /// Checks, if <see cref="Uri"/> is application or site of origin URI.
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static bool IsApplicationResourceUri(this Uri uri)
        {
            // A relative URI counts as an application URI, so it is treated as a resource and not
            // as a plain file.
            return uri.IsApplicationUri() || uri.IsSiteOfOriginUri();
        }

        /// <summary>
        /// Checks, if <see cref="Uri"/> is application URI.
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static bool IsApplicationUri(this Uri uri)
        {
            // Check
            if (uri == null)
            {
                // Relative URIs have no authority, so they are always treated as application URIs.
                throw new ArgumentNullException(nameof(uri));
            }

            // Is absolute
            return !uri.IsAbsoluteUri || (uri.Authority.ToLower().StartsWith("application:"));
        }

        /// <summary>
        /// Checks, if <see cref="Uri"/> is site site of origin URI.
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static bool IsSiteOfOriginUri(this Uri uri)
        {
            // Check
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            // Is absolute
            return uri.IsAbsoluteUri && (uri.Authority.ToLower().StartsWith("siteoforigin:"));
        }

        /// <summary>
        /// Creates <see cref="Uri"/> to a resource in the calling application main assembly. 
        /// </summary>
        /// <param name="path"></param>
        /// <param name="useVersion">Use assembly version.</param>
        /// <param name="usePublicKeyToken">Use assembly public key token.</param>
        /// <returns></returns>
        public static Uri CreateApplicationUri(string path, Type typeInAssembly, bool useVersion, bool usePublicKeyToken)
        {
            // Throws when path is null or empty; the string overload checks this.
            return new Uri(CreateApplicationUriString(path, typeInAssembly, useVersion, usePublicKeyToken));
        }

        /// <summary>
        /// Creates <see cref="Uri"/> to a resource in the assembly defined by <see cref="AssemblyName"/>. 
        /// </summary>
        /// <param name="path"></param>
        /// <param name="assemblyName"></param>
        /// <param name="useVersion">Use assembly version.</param>
        /// <param name="usePublicKeyToken">Use assembly public key token.</param>
        /// <returns></returns>
        public static Uri CreateApplicationUri(string path, AssemblyName assemblyName, bool useVersion, bool usePublicKeyToken)
        {
            return new Uri(CreateApplicationUriString(path, assemblyName, useVersion, usePublicKeyToken));
        }

        /// <summary>
        /// Creates <see cref="Uri"/> to a resource in the calling application main assembly. 
        /// </summary>
        /// <param name="path"></param>
        /// <param name="typeInAssembly"></param>
        /// <returns></returns>
        public static Uri CreateApplicationUri(string path, Type? typeInAssembly)
        {
            // Without a type the URI points into the entry assembly with no ";component" part.
            return CreateApplicationUri(path, typeInAssembly, false, false);
        }

        /// <summary>
        /// Creates <see cref="Uri"/> to a resource in the calling application main assembly. 
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Uri CreateApplicationUri(string path)
        {
            return CreateApplicationUri(path, (Type?)null);
        }

        /// <summary>
        /// Creates string of the <see cref="Uri"/> to a resource in the calling application main assembly. 
        /// </summary>
        /// <param name="path"></param>
        /// <param name="useVersion">Use assembly version.</param>
        /// <param name="usePublicKeyToken">Use assembly public key token.</param>
        /// <returns></returns>
        public static string CreateApplicationUriString(string path, Type typeInAssembly, bool useVersion, bool usePublicKeyToken)
        {
            // Check
            ValidationHelper.ValidateNonNullOrEmptyArgument(path, nameof(path));

            // Remove slashes
            if (path[0] == '/')
            {
                // Only one leading slash is removed, e.g. "/img/a.png" becomes "img/a.png", so the
                // result has no double slash after ",,,".
                path = path.Substring(1);
            }

            // To pack uri
            string packUri;
            if (typeInAssembly != null)
            {
                var assemblyName = typeInAssembly.Assembly.GetName();
                var assemblyInfo = assemblyName.Name;

                // Use version
                if (useVersion)
                {
                    assemblyInfo += ";v" + assemblyName.Version;
                }

                // Use key
                if (usePublicKeyToken)
                {
                    // The key token is added as hex text; for an unsigned assembly it gives no
                    // digits.
                    assemblyInfo += ";" + assemblyName.GetPublicKeyToken().ToHex(false);
                }

                // Full
                packUri = string.Format("pack://application:,,,/{0};component/{1}", assemblyInfo, path);
            }
            else
            {
                packUri = string.Format("pack://application:,,,/{0}", path);
            }

            // Return string
            return packUri;
        }

        /// <summary>
        /// Creates string of the <see cref="Uri"/> to a resource in the calling application main assembly. 
        /// </summary>
        /// <param name="path"></param>
        /// <param name="assemblyName"></param>
        /// <param name="useVersion">Use assembly version.</param>
        /// <param name="usePublicKeyToken">Use assembly public key token.</param>
        /// <returns></returns>
        public static string CreateApplicationUriString(string path, AssemblyName assemblyName, bool useVersion, bool usePublicKeyToken)
        {
            // Check
            ValidationHelper.ValidateNonNullOrEmptyArgument(path, nameof(path));

            // Remove slashes
            if (path[0] == '/')
            {
                // Same single-slash trim as the type overload, so both overloads build matching
                // strings.
                path = path.Substring(1);
            }

            // To pack uri
            var assemblyInfo = assemblyName.Name;

            // Use version
            if (useVersion)
            {
                assemblyInfo += ";v" + assemblyName.Version;
            }

            // Use key
            if (usePublicKeyToken)
            {
                assemblyInfo += ";" + assemblyName.GetPublicKeyToken().ToHex(false);
            }

            // Return full
            return $"pack://application:,,,/{assemblyInfo};component/{path}";
        }

        /// <summary>
        /// Creates string of the <see cref="Uri"/> to a resource in the calling application main assembly. 
        /// </summary>
        /// <param name="path"></param>
        /// <param name="typeInAssembly"></param>
        /// <returns></returns>
        public static string CreateApplicationUriString(string path, Type? typeInAssembly)
        {
            return CreateApplicationUriString(path, typeInAssembly, false, false);
        }

        /// <summary>
        /// Creates string of the <see cref="Uri"/> to a resource in the calling application main assembly. 
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string CreateApplicationUriString(string path)
        {
            return CreateApplicationUriString(path, (Type?)null);
        }

        /// <summary>
        /// Creates <see cref="Uri"/> to a resource relative to the application location.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Uri CreateSiteOfOriginUri(string path)
        {
            return new Uri(CreateSiteOfOriginUriString(path));
        }

        /// <summary>
        /// Creates <see cref="Uri"/> to a resource relative to the application location.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string CreateSiteOfOriginUriString(string path)
        {
            // Check
            ValidationHelper.ValidateNonNullOrEmptyArgument(path, nameof(path));

            // Remove slashes
            if (path[0] == '/')
            {
                path = path.Substring(1);
            }

            // Create and return
            return $"pack://siteoforigin:,,,/{path}";
        }

        /// <summary>
        /// Parses <see cref="XpsDocument"/> from URI.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static XpsDocument? ReadXPS(this Uri source, bool throwException = false)
        {
            // Default
            XpsDocument? document = null;

            // Source
            if (source != null)
            {
                Stream? stream = null;
                try
                {
                    // Open
                    stream = GetWebStream(source, FileAccess.Read);
                    // A null stream leaves the result null without throwing.
                    if (stream != null)
                    {
                        var package = System.IO.Packaging.Package.Open(stream);
                        var path = PackStreamHelper.GetPath(source);

                        // The unescaped path is the URI the XPS document is given for its package.
                        document = new XpsDocument(package, CompressionOption.Maximum, path);
                    }
                }
                catch
                {
                    // Throw exception if required
                    if (throwException)
                    {
                        // Without throwException every failure, including a bad URI, returns null.
                        throw;
                    }
                }
            }

            // Return
            return document;
        }

        #endregion
    }
}
