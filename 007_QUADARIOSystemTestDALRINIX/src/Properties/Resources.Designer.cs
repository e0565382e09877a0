namespace QUADARIO.SystemTest.DALRINIX.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("QUADARIO.SystemTest.DALRINIX.Properties.Resources", typeof(Resources).Assembly);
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
        
        /// <summary>
        ///   Looks up a localized string similar to 
        ///[{{checkingItemType}}] 
        ///Name = [{{checkingItemName}}]; 
        ///IsRequired = [{{isRequired}}]; 
        ///MinimumRequirement = [{{minRequirement}}]; 
        ///ActualValue = [{{actualValue}}]; 
        ///IsPassed = [{{passed}}]; 
        ///IsDataCollectingSuccessful = [{{isDataCollectingSuccessful}}];
        ///&lt;OS&gt;([{{supportedOsType}}]); 
        ///&lt;OS Service Pack&gt;([{{supportedOsServicePackType}}]); 
        ///&lt;OS Architecture&gt;([{{supportedOsArchitecture}}]); 
        ///&lt;OS .Net Framework&gt;([{{minDotNetVersion}}]); 
        ///&lt;OS Internet Explorer&gt;
        ///([{{supportedInternetE [rest of string was truncated]&quot;;.
        /// </summary>
        internal static string DalrinixConnectivityInfo {
            get {
                return ResourceManager.GetString("DalrinixConnectivityInfo", resourceCulture);
            }
        }
    }
}
