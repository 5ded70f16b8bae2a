namespace ZentralAudiometer.Core {
    using System.CodeDom.Compiler;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class BelreriaDemandResource {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal BelreriaDemandResource() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ZentralAudiometer.Core.BelreriaDemandResource", typeof(BelreriaDemandResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string S_Xml_Auditive {
            get {
                return ResourceManager.GetString("S_Xml_Auditive", resourceCulture);
            }
        }

        internal static string S_Xml_correct {
            get {
                return ResourceManager.GetString("S_Xml_correct", resourceCulture);
            }
        }

        internal static string S_Xml_left {
            get {
                return ResourceManager.GetString("S_Xml_left", resourceCulture);
            }
        }

        internal static string S_Xml_Logarithm {
            get {
                return ResourceManager.GetString("S_Xml_Logarithm", resourceCulture);
            }
        }

        internal static string S_Xml_middle {
            get {
                return ResourceManager.GetString("S_Xml_middle", resourceCulture);
            }
        }

        internal static string S_Xml_Norm {
            get {
                return ResourceManager.GetString("S_Xml_Norm", resourceCulture);
            }
        }

        internal static string S_Xml_Normtest {
            get {
                return ResourceManager.GetString("S_Xml_Normtest", resourceCulture);
            }
        }

        internal static string S_Xml_Off {
            get {
                return ResourceManager.GetString("S_Xml_Off", resourceCulture);
            }
        }

        internal static string S_Xml_On {
            get {
                return ResourceManager.GetString("S_Xml_On", resourceCulture);
            }
        }

        internal static string S_Xml_right {
            get {
                return ResourceManager.GetString("S_Xml_right", resourceCulture);
            }
        }

        internal static string S_Xml_wrong {
            get {
                return ResourceManager.GetString("S_Xml_wrong", resourceCulture);
            }
        }
    }
}
