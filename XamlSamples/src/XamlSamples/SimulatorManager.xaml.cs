using System.Xaml;

namespace XamlSamples
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
    public class SimulatorManager : System.Activities.Activity, System.ComponentModel.ISupportInitialize
    {
        
        private bool _contentLoaded;
        
        private System.Activities.InArgument<string> _OIDTableVersion;
        
        private System.Activities.InArgument<string> _CustomerID;
        
        private System.Activities.InArgument<string> _Sid;
        
        private System.Activities.InArgument<string> _RequestUriOIDGetter;

        private System.Activities.InArgument<string> _ActivateExclusionsFile;

        private System.Activities.InArgument<string> _ActivateOverridesFile;

        private System.Activities.InArgument<string> _AddMask;

        private System.Activities.InArgument<string> _Community;

        private System.Activities.InArgument<string> _ConnectionString;

        private System.Activities.InArgument<string> _CustomTotalCounter;

        private System.Activities.InArgument<string> _GenerateXMLData;

        private System.Activities.InArgument<string> _CynorenXML;

        private System.Activities.InArgument<string> _OutputPath;

        private System.Activities.InArgument<string> _ScanRadio;

        private System.Activities.InArgument<string> _UseHPSecureCounters;

        private System.Activities.InArgument<string> _WalksFolderRoot;

        private System.Activities.InArgument<short> _HoursTimeDepth;

        [System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
        public SimulatorManager()
        {
            InitializeComponent();
        }

        public System.Activities.InArgument<string> OIDTableVersion
        {
            get { return _OIDTableVersion; }
            set { _OIDTableVersion = value; }
        }

        public System.Activities.InArgument<string> CustomerID
        {
            get { return _CustomerID; }
            set { _CustomerID = value; }
        }

        public System.Activities.InArgument<string> Sid
        {
            get { return _Sid; }
            set { _Sid = value; }
        }

        public System.Activities.InArgument<string> RequestUriOIDGetter
        {
            get { return _RequestUriOIDGetter; }
            set { _RequestUriOIDGetter = value; }
        }

        public System.Activities.InArgument<string> ActivateExclusionsFile
        {
            get { return _ActivateExclusionsFile; }
            set { _ActivateExclusionsFile = value; }
        }

        public System.Activities.InArgument<string> ActivateOverridesFile
        {
            get { return _ActivateOverridesFile; }
            set { _ActivateOverridesFile = value; }
        }

        public System.Activities.InArgument<string> AddMask
        {
            get { return _AddMask; }
            set { _AddMask = value; }
        }

        public System.Activities.InArgument<string> Community
        {
            get { return _Community; }
            set { _Community = value; }
        }

        public System.Activities.InArgument<string> ConnectionString
        {
            get { return _ConnectionString; }
            set { _ConnectionString = value; }
        }

        public System.Activities.InArgument<string> CustomTotalCounter
        {
            get { return _CustomTotalCounter; }
            set { _CustomTotalCounter = value; }
        }

        public System.Activities.InArgument<string> GenerateXMLData
        {
            get { return _GenerateXMLData; }
            set { _GenerateXMLData = value; }
        }

        public System.Activities.InArgument<string> CynorenXML
        {
            get { return _CynorenXML; }
            set { _CynorenXML = value; }
        }

        public System.Activities.InArgument<string> OutputPath
        {
            get { return _OutputPath; }
            set { _OutputPath = value; }
        }

        public System.Activities.InArgument<string> ScanRadio
        {
            get { return _ScanRadio; }
            set { _ScanRadio = value; }
        }

        public System.Activities.InArgument<string> UseHPSecureCounters
        {
            get { return _UseHPSecureCounters; }
            set { _UseHPSecureCounters = value; }
        }

        public System.Activities.InArgument<string> WalksFolderRoot
        {
            get { return _WalksFolderRoot; }
            set { _WalksFolderRoot = value; }
        }

        public System.Activities.InArgument<short> HoursTimeDepth
        {
            get { return _HoursTimeDepth; }
            set { _HoursTimeDepth = value; }
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            string resourceLocater = FindResource();
            System.IO.Stream stream = typeof(XamlSamples.SimulatorManager).Assembly.GetManifestResourceStream(resourceLocater);
            System.Xml.XmlReader xmlReader = null;
            System.Xaml.XamlReader xamlReader = null;
            System.Xaml.XamlObjectWriter xamlObjectWriter = null;
            try
            {
                xmlReader = System.Xml.XmlReader.Create(stream);
                System.Xaml.XamlSchemaContext schemaContext = XamlStaticHelperNamespace._XamlStaticHelper.SchemaContext;
                System.Xaml.XamlXmlReaderSettings readerSettings = new System.Xaml.XamlXmlReaderSettings();
                readerSettings.LocalAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                readerSettings.AllowProtectedMembersOnRoot = true;
                xamlReader = new System.Xaml.XamlXmlReader(xmlReader, schemaContext, readerSettings);
                System.Xaml.XamlObjectWriterSettings writerSettings = new System.Xaml.XamlObjectWriterSettings();
                writerSettings.RootObjectInstance = this;
                writerSettings.AccessLevel = System.Xaml.Permissions.XamlAccessLevel.PrivateAccessTo(typeof(XamlSamples.SimulatorManager));
                xamlObjectWriter = new System.Xaml.XamlObjectWriter(schemaContext, writerSettings);
                System.Xaml.XamlServices.Transform(xamlReader, xamlObjectWriter);
            }
            finally
            {
                if ((xmlReader != null))
                {
                    ((System.IDisposable)(xmlReader)).Dispose();
                }
                if ((xamlReader != null))
                {
                    ((System.IDisposable)(xamlReader)).Dispose();
                }
                if ((xamlObjectWriter != null))
                {
                    ((System.IDisposable)(xamlObjectWriter)).Dispose();
                }
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
        private string FindResource()
        {
            string[] resources = typeof(XamlSamples.SimulatorManager).Assembly.GetManifestResourceNames();
            for (int i = 0; (i < resources.Length); i = (i + 1))
            {
                string resourceName = resources[i];
                if ((resourceName.Contains(".SimulatorManager.g.xaml") || resourceName.Equals("SimulatorManager.g.xaml")))
                {
                    return resourceName;
                }
            }
            throw new System.InvalidOperationException("Resource not found.");
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
        void System.ComponentModel.ISupportInitialize.BeginInit()
        {
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
        void System.ComponentModel.ISupportInitialize.EndInit()
        {
            InitializeComponent();
        }
    }
}
