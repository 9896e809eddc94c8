/*
 * Holds the proxy mode, host and credentials as change-notifying properties, turns them into an
 * IWebProxy for the web clients, and writes and reads them through the serialization interfaces.
 * Serialize stores the four values under their property names, and the nested Activator creates a
 * default instance and then fills it by reading those same names, passing Autodetect and null as
 * the defaults. CreateProxy reads the current values on each call, so a changed setting applies to
 * every proxy created after it.
 */
using System;
using System.Net;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;

namespace CalreLor.Core
{
    /// <summary>
    /// The proxy the web clients use (application setting "ProxyConfiguration").
    /// </summary>
    public class ProxySettings : NotifyPropertyChange, ISerializable
    {
        /// <summary>
        /// Only Manual changes what CreateProxy builds; Autodetect and Script both get the system
        /// proxy. Autodetect is the first member, so a new instance starts in it and FillProperties
        /// falls back to it.
        /// </summary>
        public enum ProxyMode
        {
            Autodetect,
            Manual,
            Script
        }

        /// <summary>
        /// Descriptors keyed by the property names, each with a display name looked up in this
        /// assembly's resources; UserName's resource key is "User", not its own name.
        /// </summary>
        public static readonly IProperty ModeProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ProxySettings>("Mode", true, false, new ResourceValue<string>("Mode"));
        public static readonly IProperty HostProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ProxySettings>("Host", true, false, new ResourceValue<string>("Host"));
        public static readonly IProperty UserNameProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ProxySettings>("UserName", true, false, new ResourceValue<string>("User"));
        public static readonly IProperty PasswordProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ProxySettings>("Password", true, false, new ResourceValue<string>("Password"));

        private ProxyMode _mode;
        private string _host;
        private string _userName;
        private string _password;

        public ProxyMode Mode
        {
            get { return _mode; }
            // The inequality is computed here, before the field is written, and handed to SetValue
            // as its change flag; for the strings it is an ordinary text comparison.
            set { SetValue(nameof(Mode), _mode != value, value, ref _mode, false); }
        }

        /// <summary>
        /// Host[:port] of a manual proxy, or the address of the configuration script.
        /// </summary>
        public string Host
        {
            get { return _host; }
            set { SetValue(nameof(Host), _host != value, value, ref _host, false); }
        }

        public string UserName
        {
            get { return _userName; }
            set { SetValue(nameof(UserName), _userName != value, value, ref _userName, false); }
        }

        public string Password
        {
            get { return _password; }
            set { SetValue(nameof(Password), _password != value, value, ref _password, false); }
        }

        /// <summary>
        /// Manual: the given host; otherwise the system proxy (which follows detection or the script set there).
        /// </summary>
        public IWebProxy CreateProxy()
        {
            IWebProxy proxy = Mode == ProxyMode.Manual && !string.IsNullOrEmpty(Host) ? new WebProxy(Host, true) : WebRequest.GetSystemWebProxy();
            // A null or empty user name means the process's default credentials; any other user
            // name is sent as an explicit pair, even with a null password.
            proxy.Credentials = string.IsNullOrEmpty(UserName) ? CredentialCache.DefaultCredentials : new NetworkCredential(UserName, Password);
            return proxy;
        }

        /// <summary>
        /// Writes the same four names FillProperties reads; renaming one here but not there loses
        /// that value when the settings are read back.
        /// </summary>
        public void Serialize(ISerializationData data)
        {
            data.AddValueType(Mode, "Mode");
            data.AddReferenceType<string>(Host, "Host");
            data.AddReferenceType<string>(UserName, "UserName");
            data.AddReferenceType<string>(Password, "Password");
        }

        /// <summary>
        /// CreateObject ignores the data and returns a default instance; FillProperties then sets
        /// the four values on that instance.
        /// </summary>
        public class Activator : IObjectActivator
        {
            public bool CanFillProperties
            {
                get { return true; }
            }

            public object CreateObject(IDeserializationData data)
            {
                return new ProxySettings();
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                var settings = (ProxySettings)item;
                // Each assignment goes through the property setters, so change notifications fire
                // for any value that differs from the defaults.
                settings.Mode = data.GetPropertyValue<ProxyMode>("Mode", ProxyMode.Autodetect);
                settings.Host = data.GetPropertyValue<string>("Host", null);
                settings.UserName = data.GetPropertyValue<string>("UserName", null);
                settings.Password = data.GetPropertyValue<string>("Password", null);
            }
        }
    }
}
