//------------------------------------------------------------------------------
// Strongly typed access to Resources.resx.
//------------------------------------------------------------------------------

namespace ATV71SystemCommonServices.Properties {
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ATV71SystemCommonServices.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string HARDWARETYPE_H {
            get {
                return ResourceManager.GetString("HARDWARETYPE_H", resourceCulture);
            }
        }

        internal static string HARDWARETYPE_W {
            get {
                return ResourceManager.GetString("HARDWARETYPE_W", resourceCulture);
            }
        }

        internal static string HARDWARETYPE_P {
            get {
                return ResourceManager.GetString("HARDWARETYPE_P", resourceCulture);
            }
        }

        internal static string FIRMWARE_NOTSUPPORTED {
            get {
                return ResourceManager.GetString("FIRMWARE_NOTSUPPORTED", resourceCulture);
            }
        }

        internal static string CONNECT_ERROR_TITLE {
            get {
                return ResourceManager.GetString("CONNECT_ERROR_TITLE", resourceCulture);
            }
        }

        internal static string CONNECT_ERROR {
            get {
                return ResourceManager.GetString("CONNECT_ERROR", resourceCulture);
            }
        }

        internal static string TOPO_MISMATCH {
            get {
                return ResourceManager.GetString("TOPO_MISMATCH", resourceCulture);
            }
        }

        internal static string DEFAULT_CONNEXION {
            get {
                return ResourceManager.GetString("DEFAULT_CONNEXION", resourceCulture);
            }
        }

        internal static string FACTORY_RESET_WARNING_FOR_SIU {
            get {
                return ResourceManager.GetString("FACTORY_RESET_WARNING_FOR_SIU", resourceCulture);
            }
        }

        internal static string STORETODEVICE_WARNING_FOR_LIFT_PARAMS {
            get {
                return ResourceManager.GetString("STORETODEVICE_WARNING_FOR_LIFT_PARAMS", resourceCulture);
            }
        }
    }
}
