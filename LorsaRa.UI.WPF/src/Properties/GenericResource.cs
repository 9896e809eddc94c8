/*
 * Exposes four report texts as static properties. Each getter looks its key up through the shared
 * Resources.ResourceManager with Resources.Culture, so setting that culture changes what every
 * getter returns.
 */
namespace LorsaRa.UI.WPF.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class GenericResource {
        // The texts of Generic.xaml; they are kept in Resources.resx.

        public static string ExportReport {
            // GetString returns null when the key is missing for that culture and its fallbacks.
            get { return Resources.ResourceManager.GetString("ExportReport", Resources.Culture); }
        }

        public static string Print {
            get { return Resources.ResourceManager.GetString("Print", Resources.Culture); }
        }

        public static string PrintPreview {
            get { return Resources.ResourceManager.GetString("PrintPreview", Resources.Culture); }
        }

        public static string PrintReport {
            get { return Resources.ResourceManager.GetString("PrintReport", Resources.Culture); }
        }
    }
}
