namespace MSBuildTypes {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.microsoft.com/developer/msbuild/2003")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.microsoft.com/developer/msbuild/2003", IsNullable=false)]
    public class Project {
        
        private PropertyGroupType[] propertyGroupField;
        
        private ItemGroupType[] itemGroupField;
        
        private ItemDefinitionGroupType[] itemDefinitionGroupField;
        
        private ChooseType[] chooseField;
        
        private UsingTaskType[] usingTaskField;
        
        private System.Xml.XmlNode[] projectExtensionsField;
        
        private TargetType targetField;
        
        private ImportType importField;
        
        private PropertyGroupType[] propertyGroup1Field;
        
        private ItemGroupType[] itemGroup1Field;
        
        private ChooseType[] choose1Field;
        
        private UsingTaskType[] usingTask1Field;
        
        private TargetType[] target1Field;
        
        private ImportType[] import1Field;
        
        private System.Xml.XmlNode[] projectExtensions1Field;
        
        private string defaultTargetsField;
        
        private string initialTargetsField;
        
        private string toolsVersionField;
        
        [System.Xml.Serialization.XmlElementAttribute("PropertyGroup", Order=0)]
        public PropertyGroupType[] PropertyGroup {
            get {
                return this.propertyGroupField;
            }
            set {
                this.propertyGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ItemGroup", Order=1)]
        public ItemGroupType[] ItemGroup {
            get {
                return this.itemGroupField;
            }
            set {
                this.itemGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ItemDefinitionGroup", Order=2)]
        public ItemDefinitionGroupType[] ItemDefinitionGroup {
            get {
                return this.itemDefinitionGroupField;
            }
            set {
                this.itemDefinitionGroupField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Choose", Order=3)]
        public ChooseType[] Choose {
            get {
                return this.chooseField;
            }
            set {
                this.chooseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("UsingTask", Order=4)]
        public UsingTaskType[] UsingTask {
            get {
                return this.usingTaskField;
            }
            set {
                this.usingTaskField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ProjectExtensions", Order=5)]
        public System.Xml.XmlNode[] ProjectExtensions {
            get {
                return this.projectExtensionsField;
            }
            set {
                this.projectExtensionsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public TargetType Target {
            get {
                return this.targetField;
            }
            set {
                this.targetField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public ImportType Import {
            get {
                return this.importField;
            }
            set {
                this.importField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("PropertyGroup", Order=8)]
        public PropertyGroupType[] PropertyGroup1 {
            get {
                return this.propertyGroup1Field;
            }
            set {
                this.propertyGroup1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ItemGroup", Order=9)]
        public ItemGroupType[] ItemGroup1 {
            get {
                return this.itemGroup1Field;
            }
            set {
                this.itemGroup1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Choose", Order=10)]
        public ChooseType[] Choose1 {
            get {
                return this.choose1Field;
            }
            set {
                this.choose1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("UsingTask", Order=11)]
        public UsingTaskType[] UsingTask1 {
            get {
                return this.usingTask1Field;
            }
            set {
                this.usingTask1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Target", Order=12)]
        public TargetType[] Target1 {
            get {
                return this.target1Field;
            }
            set {
                this.target1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Import", Order=13)]
        public ImportType[] Import1 {
            get {
                return this.import1Field;
            }
            set {
                this.import1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ProjectExtensions", Order=14)]
        public System.Xml.XmlNode[] ProjectExtensions1 {
            get {
                return this.projectExtensions1Field;
            }
            set {
                this.projectExtensions1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DefaultTargets {
            get {
                return this.defaultTargetsField;
            }
            set {
                this.defaultTargetsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string InitialTargets {
            get {
                return this.initialTargetsField;
            }
            set {
                this.initialTargetsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ToolsVersion {
            get {
                return this.toolsVersionField;
            }
            set {
                this.toolsVersionField = value;
            }
        }
    }
        
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/developer/msbuild/2003")]
    public class PropertyGroupType {
        
        private object[] itemsField;
        
        private ItemsChoiceType[] itemsElementNameField;
        
        private string conditionField;
        
        [System.Xml.Serialization.XmlElementAttribute("CheckForOverflowUnderflow", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("AllowUnsafeBlocks", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("AppDesignerFolder", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("ApplicationIcon", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("ApplicationRevision", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("ApplicationVersion", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("AspNetConfiguration", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("AssemblyKeyContainerName", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("AssemblyKeyProviderName", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("AssemblyName", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("AssemblyOriginatorKeyFile", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("AssemblyOriginatorKeyFileType", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("AssemblyOriginatorKeyMode", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("AssemblyType", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("Optimize", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("AutorunEnabled", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("BaseAddress", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("BootstrapperComponentsLocation", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("BootstrapperComponentsUrl", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("BootstrapperEnabled", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("DefaultClientScript", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("DefaultHTMLPageLayout", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("FileUpgradeFlags", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisApplyLogFileXsl", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisConsoleXsl", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisCulture", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisForceOutput", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisGenerateSuccessFile", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisIgnoreGeneratedCode", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisIgnoreInvalidTargets", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisInputAssembly", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisLogFile", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisModuleSuppressionsFile", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisOutputToConsole", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisOverrideRuleVisibilities", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisPath", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisPlatformPath", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisProject", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisQuiet", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisRuleAssemblies", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisRules", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisSaveMessagesToReport", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisSearchGlobalAssemblyCache", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisSummary", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisTimeout", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisTreatWarningsAsErrors", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisUpdateProject", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisUseTypeNameInSuppression", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("CodePage", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("Configuration", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("DefaultTargetSchema", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("DefineConstants", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("DefineDebug", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("DefineTrace", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("CodeAnalysisLogFileXsl", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("ConfigurationName", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("ConfigurationOverrideFile", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("CreateWebPageOnPublish", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("CurrentSolutionConfigurationContents", typeof(GenericPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("DebugSecurityZoneURL", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("DebugSymbols", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("DebugType", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("PreBuildEvent", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("ErrorReport", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("ExcludedPermissions", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("FallbackCulture", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("FileAlignment", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("FormFactorID", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("GenerateManifests", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("GenerateSerializationAssemblies", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("HostInBrowser", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("Install", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("InstallFrom", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("InstallUrl", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("IsWebBootstrapper", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("JCPA", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("LangVersion", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("ManifestCertificateThumbprint", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("ManifestKeyFile", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("MapFileExtensions", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("MinimumRequiredVersion", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("MyType", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("NoConfig", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("NoStandardLibraries", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("NoStdLib", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("NoWarn", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("ProductName", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("ProductVersion", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("ProjectGuid", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("PostBuildEvent", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("Win32ResourceFile", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("ProjectType", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("ProjectTypeGuids", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("PublishUrl", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("PublisherName", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("ReferencePath", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("RootNamespace", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("RunPostBuildEvent", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("RemoteDebugEnabled", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("RemoteDebugMachine", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("RemoveIntegerChecks", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("ResponseFile", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("RecursePath", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("RegisterForComInterop", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("RunCodeAnalysis", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("SchemaVersion", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("SecureScoping", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("StartArguments", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("SignAssembly", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("SignManifests", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("SolutionDir", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("SolutionExt", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("SolutionFileName", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("StartAction", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("StartPage", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("StartProgram", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("SolutionName", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("SolutionPath", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("StartURL", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("StartWithIE", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("StartWorkingDirectory", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("StartupObject", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("SupportUrl", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("TreatWarningsAsErrors", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("TrustUrlParameters", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("TypeComplianceDiagnostics", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("TargetCulture", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("TargetFrameworkVersion", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("TargetZone", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("UICulture", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("UTF8OutPut", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("UpdateEnabled", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("UpdateInterval", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("UpdateIntervalUnits", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("UpdateMode", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("UpdatePeriodically", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("UpdateRequired", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("UpdateUrl", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("UseApplicationTrust", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("UseVSHostingProcess", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("VSTO_TrustAssembliesLocation", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("WarningLevel", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("WarningsAsErrors", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("WebPage", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("OptionCompare", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("OptionExplicit", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("OptionInfer", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("OptionStrict", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("OSVersion", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("OpenBrowserOnPublish", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("OutputPath", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("OutputType", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("Platform", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("PlatformFamilyName", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("PlatformID", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("PlatformName", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("PlatformTarget", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("EnableASPDebugging", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("EnableASPXDebugging", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("EnableSQLServerDebugging", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("EnableSecurityDebugging", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("EnableUnmanagedDebugging", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("DelaySign", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("DeployDirSuffix", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("DisableLangXtns", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("DisallowUrlActivation", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlElementAttribute("DocumentationFile", typeof(StringPropertyType))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ItemsElementName")]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemsChoiceType[] ItemsElementName {
            get {
                return this.itemsElementNameField;
            }
            set {
                this.itemsElementNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Condition {
            get {
                return this.conditionField;
            }
            set {
                this.conditionField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/developer/msbuild/2003")]
    [System.Xml.Serialization.XmlRootAttribute("AllowUnsafeBlocks", Namespace="http://schemas.microsoft.com/developer/msbuild/2003", IsNullable=false)]
    public class StringPropertyType {
        
        private string conditionField;
        
        private string valueField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Condition {
            get {
                return this.conditionField;
            }
            set {
                this.conditionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/developer/msbuild/2003")]
    public class ImportType {
        
        private string conditionField;
        
        private string projectField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Condition {
            get {
                return this.conditionField;
            }
            set {
                this.conditionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Project {
            get {
                return this.projectField;
            }
            set {
                this.projectField = value;
            }
        }
    }
}
