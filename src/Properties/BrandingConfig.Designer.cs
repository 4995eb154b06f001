namespace MELNORIX.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class BrandingConfig {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal BrandingConfig() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MELNORIX.Properties.BrandingConfig", typeof(BrandingConfig).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string branding_id {
            get {
                return ResourceManager.GetString("branding_id", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap branding_logo {
            get {
                object obj = ResourceManager.GetObject("branding_logo", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string default_target_api {
            get {
                return ResourceManager.GetString("default_target_api", resourceCulture);
            }
        }
        
        public static string help_url {
            get {
                return ResourceManager.GetString("help_url", resourceCulture);
            }
        }
        
        public static string icon_color {
            get {
                return ResourceManager.GetString("icon_color", resourceCulture);
            }
        }
        
        public static string isoauth_client {
            get {
                return ResourceManager.GetString("isoauth_client", resourceCulture);
            }
        }
        
        public static string oauth_clientid {
            get {
                return ResourceManager.GetString("oauth_clientid", resourceCulture);
            }
        }
        
        public static string oauth_clientsecret {
            get {
                return ResourceManager.GetString("oauth_clientsecret", resourceCulture);
            }
        }
        
        public static string product_name {
            get {
                return ResourceManager.GetString("product_name", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Icon win {
            get {
                object obj = ResourceManager.GetObject("win", resourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }
    }
}
