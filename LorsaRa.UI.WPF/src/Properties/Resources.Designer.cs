namespace LorsaRa.UI.WPF.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("LorsaRa.UI.WPF.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string Back {
            get { return ResourceManager.GetString("Back", resourceCulture); }
        }

        public static string FontStyleSelector_Italic {
            get { return ResourceManager.GetString("FontStyleSelector_Italic", resourceCulture); }
        }

        public static string FontStyleSelector_Normal {
            get { return ResourceManager.GetString("FontStyleSelector_Normal", resourceCulture); }
        }

        public static string FontStyleSelector_Oblique {
            get { return ResourceManager.GetString("FontStyleSelector_Oblique", resourceCulture); }
        }

        public static string FontWeightSelector_Black {
            get { return ResourceManager.GetString("FontWeightSelector_Black", resourceCulture); }
        }

        public static string FontWeightSelector_Bold {
            get { return ResourceManager.GetString("FontWeightSelector_Bold", resourceCulture); }
        }

        public static string FontWeightSelector_Light {
            get { return ResourceManager.GetString("FontWeightSelector_Light", resourceCulture); }
        }

        public static string FontWeightSelector_Medium {
            get { return ResourceManager.GetString("FontWeightSelector_Medium", resourceCulture); }
        }

        public static string FontWeightSelector_Normal {
            get { return ResourceManager.GetString("FontWeightSelector_Normal", resourceCulture); }
        }

        public static string FontWeightSelector_SemiBold {
            get { return ResourceManager.GetString("FontWeightSelector_SemiBold", resourceCulture); }
        }

        public static string FontWeightSelector_Thin {
            get { return ResourceManager.GetString("FontWeightSelector_Thin", resourceCulture); }
        }

        public static string FontWeightSelector_UltraBlack {
            get { return ResourceManager.GetString("FontWeightSelector_UltraBlack", resourceCulture); }
        }

        public static string FontWeightSelector_UltraBold {
            get { return ResourceManager.GetString("FontWeightSelector_UltraBold", resourceCulture); }
        }

        public static string FontWeightSelector_UltraLight {
            get { return ResourceManager.GetString("FontWeightSelector_UltraLight", resourceCulture); }
        }

        public static string MouseAction_LeftClick {
            get { return ResourceManager.GetString("MouseAction_LeftClick", resourceCulture); }
        }

        public static string MouseAction_LeftDoubleClick {
            get { return ResourceManager.GetString("MouseAction_LeftDoubleClick", resourceCulture); }
        }

        public static string MouseAction_MiddleClick {
            get { return ResourceManager.GetString("MouseAction_MiddleClick", resourceCulture); }
        }

        public static string MouseAction_MiddleDoubleClick {
            get { return ResourceManager.GetString("MouseAction_MiddleDoubleClick", resourceCulture); }
        }

        public static string MouseAction_RightClick {
            get { return ResourceManager.GetString("MouseAction_RightClick", resourceCulture); }
        }

        public static string MouseAction_RightDoubleClick {
            get { return ResourceManager.GetString("MouseAction_RightDoubleClick", resourceCulture); }
        }

        public static string MouseAction_WheelClick {
            get { return ResourceManager.GetString("MouseAction_WheelClick", resourceCulture); }
        }

        public static string TextAlignmentSelector_Center {
            get { return ResourceManager.GetString("TextAlignmentSelector_Center", resourceCulture); }
        }

        public static string TextAlignmentSelector_Justify {
            get { return ResourceManager.GetString("TextAlignmentSelector_Justify", resourceCulture); }
        }

        public static string TextAlignmentSelector_Left {
            get { return ResourceManager.GetString("TextAlignmentSelector_Left", resourceCulture); }
        }

        public static string TextAlignmentSelector_Right {
            get { return ResourceManager.GetString("TextAlignmentSelector_Right", resourceCulture); }
        }

        public static string TextDecorationSelector_Baseline {
            get { return ResourceManager.GetString("TextDecorationSelector_Baseline", resourceCulture); }
        }

        public static string TextDecorationSelector_OverLine {
            get { return ResourceManager.GetString("TextDecorationSelector_OverLine", resourceCulture); }
        }

        public static string TextDecorationSelector_Strikethrough {
            get { return ResourceManager.GetString("TextDecorationSelector_Strikethrough", resourceCulture); }
        }

        public static string TextDecorationSelector_Underline {
            get { return ResourceManager.GetString("TextDecorationSelector_Underline", resourceCulture); }
        }
    }
}
