namespace XamlSamples
{
    using System;
    using System.Activities;
    using System.Activities.Debugger;
    using System.Activities.Expressions;
    using System.Activities.Statements;
    using DorteTia.SNMPActivities;
    using System.Collections.ObjectModel;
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
    
    public class Printer
    {
        public Printer() {
        }
        
        public Printer(string ip, string subnetMask, string hostName) {
            this.IP = ip;
            this.SubnetMask = subnetMask;
            this.HostName = hostName;
        }
        
        public string IP {
            get;
            set;
        }
        
        public string SubnetMask {
            get;
            set;
        }
        
        public string HostName {
            get;
            set;
        }
    }

    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class FromIPTOCSV : System.Activities.Activity, System.ComponentModel.ISupportInitialize
    {
        private System.Activities.InArgument<System.Collections.ObjectModel.Collection<DorteTia.SNMPObject>> _ObjectsPrinter;
        
        private System.Activities.InArgument<string> _OutputPath;
        
        private System.Activities.InArgument<string> _SinglePrinter;
        
        private System.Activities.InArgument<string> _Community;
        
        private System.Activities.InArgument<int> _Port;
        
        private System.Activities.InArgument<bool> _PCMultiOIDMode;
        
        private System.Activities.InArgument<string> _ConnectionString;
        
        private System.Activities.InArgument<string> _AddMask;
        
        private System.Activities.InArgument<string> _CustomTotalCounter;
        
        private System.Activities.InArgument<string> _ActivateExclusionsFile;
        
        private System.Activities.InArgument<string> _UseHPSecureCounters;
        
        private System.Activities.InArgument<string> _ActivateOverridesFile;
        
        private System.Activities.InArgument<string> _ScanRadio;
        
        private System.Activities.InArgument<string> _GenerateXMLData;
        
        private System.Activities.InArgument<string> _CynorenXML;
        
        private System.Activities.InArgument<bool> _IsSimulatedPrinter;
        
        private System.Activities.InArgument<bool> _XMLCypher;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
        public FromIPTOCSV() {
            this.InitializeComponent();
        }
        
        public System.Activities.InArgument<System.Collections.ObjectModel.Collection<DorteTia.SNMPObject>> ObjectsPrinter {
            get {
                return this._ObjectsPrinter;
            }
            set {
                this._ObjectsPrinter = value;
            }
        }
        
        [System.Activities.RequiredArgumentAttribute()]
        public System.Activities.InArgument<string> OutputPath {
            get {
                return this._OutputPath;
            }
            set {
                this._OutputPath = value;
            }
        }
        
        public System.Activities.InArgument<string> SinglePrinter {
            get {
                return this._SinglePrinter;
            }
            set {
                this._SinglePrinter = value;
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
        
        public System.Activities.InArgument<bool> PCMultiOIDMode {
            get {
                return this._PCMultiOIDMode;
            }
            set {
                this._PCMultiOIDMode = value;
            }
        }
        
        public System.Activities.InArgument<string> ConnectionString {
            get {
                return this._ConnectionString;
            }
            set {
                this._ConnectionString = value;
            }
        }
        
        public System.Activities.InArgument<string> AddMask {
            get {
                return this._AddMask;
            }
            set {
                this._AddMask = value;
            }
        }
        
        public System.Activities.InArgument<string> CustomTotalCounter {
            get {
                return this._CustomTotalCounter;
            }
            set {
                this._CustomTotalCounter = value;
            }
        }
        
        public System.Activities.InArgument<string> ActivateExclusionsFile {
            get {
                return this._ActivateExclusionsFile;
            }
            set {
                this._ActivateExclusionsFile = value;
            }
        }
        
        public System.Activities.InArgument<string> UseHPSecureCounters {
            get {
                return this._UseHPSecureCounters;
            }
            set {
                this._UseHPSecureCounters = value;
            }
        }
        
        public System.Activities.InArgument<string> ActivateOverridesFile {
            get {
                return this._ActivateOverridesFile;
            }
            set {
                this._ActivateOverridesFile = value;
            }
        }
        
        public System.Activities.InArgument<string> ScanRadio {
            get {
                return this._ScanRadio;
            }
            set {
                this._ScanRadio = value;
            }
        }
        
        public System.Activities.InArgument<string> GenerateXMLData {
            get {
                return this._GenerateXMLData;
            }
            set {
                this._GenerateXMLData = value;
            }
        }
        
        public System.Activities.InArgument<string> CynorenXML {
            get {
                return this._CynorenXML;
            }
            set {
                this._CynorenXML = value;
            }
        }
        
        public System.Activities.InArgument<bool> IsSimulatedPrinter {
            get {
                return this._IsSimulatedPrinter;
            }
            set {
                this._IsSimulatedPrinter = value;
            }
        }
        
        public System.Activities.InArgument<bool> XMLCypher {
            get {
                return this._XMLCypher;
            }
            set {
                this._XMLCypher = value;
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
            System.IO.Stream stream = typeof(FromIPTOCSV).Assembly.GetManifestResourceStream(resourceLocator);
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
                xamlObjectWriterSettings.AccessLevel = System.Xaml.Permissions.XamlAccessLevel.PrivateAccessTo(typeof(FromIPTOCSV));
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
            string[] resourceNames = typeof(FromIPTOCSV).Assembly.GetManifestResourceNames();
            // It can be in any of the manifest resources.
            // So loop through all manifest resources.
            for (int count = 0; (count < resourceNames.Length); count = (count + 1)) {
                string resourceName = resourceNames[count];
                if (resourceName.Contains(".FromIPTOCSV.g.xaml")) {
                    return resourceName;
                }
                if (resourceName.Equals("FromIPTOCSV.g.xaml")) {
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
