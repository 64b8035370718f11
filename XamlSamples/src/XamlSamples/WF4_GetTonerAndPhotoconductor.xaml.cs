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
    public class WF4_GetTonerAndPhotoconductor : System.Activities.Activity, System.ComponentModel.ISupportInitialize
    {
        private System.Activities.InArgument<string> _Host;
        
        private System.Activities.OutArgument<DorteTia.SNMPActivities.CSVElements> _CSVOutputRow;
        
        private System.Activities.InArgument<string> _Community;
        
        private System.Activities.InArgument<int> _Port;
        
        private System.Activities.InArgument<string> _Brand;
        
        private System.Activities.InArgument<string> _Model;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
        public WF4_GetTonerAndPhotoconductor() {
            this.InitializeComponent();
        }
        
        public System.Activities.InArgument<string> Host {
            get {
                return this._Host;
            }
            set {
                this._Host = value;
            }
        }
        
        public System.Activities.OutArgument<DorteTia.SNMPActivities.CSVElements> CSVOutputRow {
            get {
                return this._CSVOutputRow;
            }
            set {
                this._CSVOutputRow = value;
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
            System.IO.Stream stream = typeof(WF4_GetTonerAndPhotoconductor).Assembly.GetManifestResourceStream(resourceLocator);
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
                xamlObjectWriterSettings.AccessLevel = System.Xaml.Permissions.XamlAccessLevel.PrivateAccessTo(typeof(WF4_GetTonerAndPhotoconductor));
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
            string[] resourceNames = typeof(WF4_GetTonerAndPhotoconductor).Assembly.GetManifestResourceNames();
            // It can be in any of the manifest resources.
            // So loop through all manifest resources.
            for (int count = 0; (count < resourceNames.Length); count = (count + 1)) {
                string resourceName = resourceNames[count];
                if (resourceName.Contains(".WF4_GetTonerAndPhotoconductor.g.xaml")) {
                    return resourceName;
                }
                if (resourceName.Equals("WF4_GetTonerAndPhotoconductor.g.xaml")) {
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
