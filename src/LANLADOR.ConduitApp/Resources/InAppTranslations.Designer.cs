namespace LANLADOR.ConduitApp.Resources {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Build.Tasks.StronglyTypedResourceBuilder", "15.1.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class InAppTranslations {
        
        private static System.Resources.ResourceManager resourceMan;
        
        private static System.Globalization.CultureInfo resourceCulture;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal InAppTranslations() {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("LANLADOR.ConduitApp.Resources.InAppTranslations", typeof(InAppTranslations).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string CableNumber {
            get {
                return ResourceManager.GetString("CableNumber", resourceCulture);
            }
        }
        
        internal static string FlexApp {
            get {
                return ResourceManager.GetString("FlexApp", resourceCulture);
            }
        }
        
        internal static string FlexScan_Devices {
            get {
                return ResourceManager.GetString("FlexScan Devices", resourceCulture);
            }
        }
        
        internal static string Inspection_Devices {
            get {
                return ResourceManager.GetString("Inspection Devices", resourceCulture);
            }
        }
        
        internal static string ItemsSelected {
            get {
                return ResourceManager.GetString("ItemsSelected", resourceCulture);
            }
        }
        
        internal static string Of {
            get {
                return ResourceManager.GetString("Of", resourceCulture);
            }
        }
        
        internal static string WelcomeToTheFlexApp {
            get {
                return ResourceManager.GetString("WelcomeToTheFlexApp", resourceCulture);
            }
        }
    }
}
