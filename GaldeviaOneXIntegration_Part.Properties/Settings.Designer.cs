namespace GaldeviaOneXIntegration_Part.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0" +
        ".0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TraceOn {
            get {
                return ((bool)(this["TraceOn"]));
            }
            set {
                this["TraceOn"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowLogWindow {
            get {
                return ((bool)(this["ShowLogWindow"]));
            }
            set {
                this["ShowLogWindow"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Galdevia one-X")]
        public string GaldeviaOneXTitleMatch {
            get {
                return ((string)(this["GaldeviaOneXTitleMatch"]));
            }
            set {
                this["GaldeviaOneXTitleMatch"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("onexcui")]
        public string GaldeviaOneXCommunicatorProcessName {
            get {
                return ((string)(this["GaldeviaOneXCommunicatorProcessName"]));
            }
            set {
                this["GaldeviaOneXCommunicatorProcessName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("OneXAgentUI")]
        public string GaldeviaOneXAgentProcessName {
            get {
                return ((string)(this["GaldeviaOneXAgentProcessName"]));
            }
            set {
                this["GaldeviaOneXAgentProcessName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CCAD")]
        public string GaldeviaAuraAgentDesktopProcessName {
            get {
                return ((string)(this["GaldeviaAuraAgentDesktopProcessName"]));
            }
            set {
                this["GaldeviaAuraAgentDesktopProcessName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("GaldeviaCommunicator")]
        public string GaldeviaCommunicatorProcessName {
            get {
                return ((string)(this["GaldeviaCommunicatorProcessName"]));
            }
            set {
                this["GaldeviaCommunicatorProcessName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
<ArrayOfString xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <string>Lync2013Addin</string>
  <string>CommunicatorForLync2013</string>
</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection GaldeviaMicrosoftLync2013ProcessName {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["GaldeviaMicrosoftLync2013ProcessName"]));
            }
            set {
                this["GaldeviaMicrosoftLync2013ProcessName"] = value;
            }
        }
    }
}
