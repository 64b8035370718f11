namespace XamlSamples
{
    using System;
    using System.Activities;
    using System.Activities.Debugger;
    using System.Activities.Expressions;
    using System.Activities.Statements;
    using DorteTia.SNMPActivities;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Management;
    using System.Net.NetworkInformation;
    using System.IO;
    using System.Reflection;
    using TaskSchedulerInterop;
    using System.Windows.Markup;
    using System.Xaml;
    using System.Windows;
    
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class WF_GetConsumableValue : System.Activities.Activity, System.ComponentModel.ISupportInitialize
    {
        private System.Activities.InArgument<int[]> _AllowedUnitMeasure;
        
        private System.Activities.OutArgument<int> _MaxLevel;
        
        private System.Activities.InArgument<string> _Community;
        
        private System.Activities.InArgument<int> _Port;
        
        private System.Activities.InArgument<string> _Host;
        
        private System.Activities.OutArgument<string> _ConsumableValue;
        
        private System.Activities.OutArgument<string> _CurrentLevel;
        
        private System.Activities.InArgument<string> _Brand;
        
        private System.Activities.InArgument<string> _Model;
        
        private System.Activities.InArgument<bool> _NegativeIsGood;
        
        private System.Activities.InArgument<bool> _FixedInvertedLogic;
        
        private System.Activities.InArgument<bool> _NegativeCurrentLevelAndPositiveMaxLevelIsGood;
        
        private System.Activities.InArgument<bool> _CurrentLevelNegative3IsGood;
        
        private System.Activities.InArgument<bool> _CurrentLevelNegative2IsGood;
        
        private System.Activities.InArgument<bool> _Current0Max0Is100;
        
        private System.Activities.InArgument<bool> _MaxLevelIs100;
        
        private System.Activities.InArgument<int> _ValueConsumableType;
        
        private System.Activities.InArgument<string> _MaxLevelOID;
        
        private System.Activities.InArgument<string> _CurrentLevelOID;
        
        private System.Activities.InArgument<string> _lastOIDNumber;
        
        private System.Activities.InArgument<bool> _BypassUnitMeasureCheck;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
        public WF_GetConsumableValue() {
            this.InitializeComponent();
        }
        
        public System.Activities.InArgument<int[]> AllowedUnitMeasure {
            get {
                return this._AllowedUnitMeasure;
            }
            set {
                this._AllowedUnitMeasure = value;
            }
        }
        
        public System.Activities.OutArgument<int> MaxLevel {
            get {
                return this._MaxLevel;
            }
            set {
                this._MaxLevel = value;
            }
        }
        
        public System.Activities.InArgument<string> Community {
            get {
                return this._Community;
            }
            set {
                this._Community = value;
            }
        }
        
        public System.Activities.InArgument<int> Port {
            get {
                return this._Port;
            }
            set {
                this._Port = value;
            }
        }
        
        public System.Activities.InArgument<string> Host {
            get {
                return this._Host;
            }
            set {
                this._Host = value;
            }
        }
        
        public System.Activities.OutArgument<string> ConsumableValue {
            get {
                return this._ConsumableValue;
            }
            set {
                this._ConsumableValue = value;
            }
        }
        
        public System.Activities.OutArgument<string> CurrentLevel {
            get {
                return this._CurrentLevel;
            }
            set {
                this._CurrentLevel = value;
            }
        }
        
        public System.Activities.InArgument<string> Brand {
            get {
                return this._Brand;
            }
            set {
                this._Brand = value;
            }
        }
        
        public System.Activities.InArgument<string> Model {
            get {
                return this._Model;
            }
            set {
                this._Model = value;
            }
        }
        
        public System.Activities.InArgument<bool> NegativeIsGood {
            get {
                return this._NegativeIsGood;
            }
            set {
                this._NegativeIsGood = value;
            }
        }
        
        public System.Activities.InArgument<bool> FixedInvertedLogic {
            get {
                return this._FixedInvertedLogic;
            }
            set {
                this._FixedInvertedLogic = value;
            }
        }
        
        public System.Activities.InArgument<bool> NegativeCurrentLevelAndPositiveMaxLevelIsGood {
            get {
                return this._NegativeCurrentLevelAndPositiveMaxLevelIsGood;
            }
            set {
                this._NegativeCurrentLevelAndPositiveMaxLevelIsGood = value;
            }
        }
        
        public System.Activities.InArgument<bool> CurrentLevelNegative3IsGood {
            get {
                return this._CurrentLevelNegative3IsGood;
            }
            set {
                this._CurrentLevelNegative3IsGood = value;
            }
        }
        
        public System.Activities.InArgument<bool> CurrentLevelNegative2IsGood {
            get {
                return this._CurrentLevelNegative2IsGood;
            }
            set {
                this._CurrentLevelNegative2IsGood = value;
            }
        }
        
        public System.Activities.InArgument<bool> Current0Max0Is100 {
            get {
                return this._Current0Max0Is100;
            }
            set {
                this._Current0Max0Is100 = value;
            }
        }
        
        public System.Activities.InArgument<bool> MaxLevelIs100 {
            get {
                return this._MaxLevelIs100;
            }
            set {
                this._MaxLevelIs100 = value;
            }
        }
        
        public System.Activities.InArgument<int> ValueConsumableType {
            get {
                return this._ValueConsumableType;
            }
            set {
                this._ValueConsumableType = value;
            }
        }
        
        public System.Activities.InArgument<string> MaxLevelOID {
            get {
                return this._MaxLevelOID;
            }
            set {
                this._MaxLevelOID = value;
            }
        }
        
        public System.Activities.InArgument<string> CurrentLevelOID {
            get {
                return this._CurrentLevelOID;
            }
            set {
                this._CurrentLevelOID = value;
            }
        }
        
        public System.Activities.InArgument<string> lastOIDNumber {
            get {
                return this._lastOIDNumber;
            }
            set {
                this._lastOIDNumber = value;
            }
        }
        
        public System.Activities.InArgument<bool> BypassUnitMeasureCheck {
            get {
                return this._BypassUnitMeasureCheck;
            }
            set {
                this._BypassUnitMeasureCheck = value;
            }
        }

        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            bool isDesignMode = false;
            if (isDesignMode) {
                return;
            }
            string resourceLocator = this.FindResource();
            System.IO.Stream stream = typeof(WF_GetConsumableValue).Assembly.GetManifestResourceStream(resourceLocator);
            System.Xml.XmlReader xmlReader = null;
            System.Xaml.XamlReader xamlReader = null;
            System.Xaml.XamlObjectWriter xamlWriter = null;
            try {
                System.Xaml.XamlSchemaContext schemaContext = XamlStaticHelperNamespace._XamlStaticHelper.SchemaContext;
                xmlReader = System.Xml.XmlReader.Create(stream);
                System.Xaml.XamlXmlReaderSettings xamlReaderSettings = new System.Xaml.XamlXmlReaderSettings();
                xamlReaderSettings.LocalAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                xamlReaderSettings.AllowProtectedMembersOnRoot = true;
                xamlReader = new System.Xaml.XamlXmlReader(xmlReader, schemaContext, xamlReaderSettings);
                System.Xaml.XamlObjectWriterSettings xamlObjectWriterSettings = new System.Xaml.XamlObjectWriterSettings();
                xamlObjectWriterSettings.RootObjectInstance = this;
                xamlObjectWriterSettings.AccessLevel = System.Xaml.Permissions.XamlAccessLevel.PrivateAccessTo(typeof(WF_GetConsumableValue));
                xamlWriter = new System.Xaml.XamlObjectWriter(schemaContext, xamlObjectWriterSettings);
                System.Xaml.XamlServices.Transform(xamlReader, xamlWriter);
            }
            finally {
                if ((xmlReader != null)) {
                    ((System.IDisposable)(xmlReader)).Dispose();
                }
                if ((xamlReader != null)) {
                    ((System.IDisposable)(xamlReader)).Dispose();
                }
                if ((xamlWriter != null)) {
                    ((System.IDisposable)(xamlWriter)).Dispose();
                }
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
        private string FindResource() {
            // Get names of resources in assembly.
            string[] resourceNames = typeof(WF_GetConsumableValue).Assembly.GetManifestResourceNames();
            // It can be in any of the manifest resources.
            // So loop through all manifest resources.
            for (int count = 0; (count < resourceNames.Length); count = (count + 1)) {
                string resourceName = resourceNames[count];
                if (resourceName.Contains(".WF_GetConsumableValue.g.xaml")) {
                    return resourceName;
                }
                if (resourceName.Equals("WF_GetConsumableValue.g.xaml")) {
                    return resourceName;
                }
            }
            // If we are at this stage, then the resource Name was not found.
            throw new System.InvalidOperationException("Resource not found.");
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
        void System.ComponentModel.ISupportInitialize.BeginInit() {
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
        void System.ComponentModel.ISupportInitialize.EndInit() {
            this.InitializeComponent();
        }
    }
}
