using System.Xaml;

namespace XamlSamples
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
    public class WF_ReadFromKodak : System.Activities.Activity, System.ComponentModel.ISupportInitialize
    {
        
        private bool _contentLoaded;
        
        private System.Activities.InArgument<string> _Community;
        
        private System.Activities.InArgument<bool> _EnableTrace;

        private System.Activities.InArgument<int> _Port;

        private System.Activities.InArgument<int> _Timeout;

        private System.Activities.InArgument<bool> _CompareEqual;

        private System.Activities.InArgument<bool> _CompareSmaller;

        private System.Activities.InArgument<string> _Host;

        private System.Activities.InArgument<string> _OutputPath;

        private System.Activities.OutArgument<string> _SerialNumber;

        [System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
        public WF_ReadFromKodak()
        {
            InitializeComponent();
        }

        public System.Activities.InArgument<string> Community
        {
            get { return _Community; }
            set { _Community = value; }
        }

        public System.Activities.InArgument<bool> EnableTrace
        {
            get { return _EnableTrace; }
            set { _EnableTrace = value; }
        }

        public System.Activities.InArgument<int> Port
        {
            get { return _Port; }
            set { _Port = value; }
        }

        public System.Activities.InArgument<int> Timeout
        {
            get { return _Timeout; }
            set { _Timeout = value; }
        }

        public System.Activities.InArgument<bool> CompareEqual
        {
            get { return _CompareEqual; }
            set { _CompareEqual = value; }
        }

        public System.Activities.InArgument<bool> CompareSmaller
        {
            get { return _CompareSmaller; }
            set { _CompareSmaller = value; }
        }

        public System.Activities.InArgument<string> Host
        {
            get { return _Host; }
            set { _Host = value; }
        }

        public System.Activities.InArgument<string> OutputPath
        {
            get { return _OutputPath; }
            set { _OutputPath = value; }
        }

        public System.Activities.OutArgument<string> SerialNumber
        {
            get { return _SerialNumber; }
            set { _SerialNumber = value; }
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
            System.IO.Stream stream = typeof(XamlSamples.WF_ReadFromKodak).Assembly.GetManifestResourceStream(resourceLocater);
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
                writerSettings.AccessLevel = System.Xaml.Permissions.XamlAccessLevel.PrivateAccessTo(typeof(XamlSamples.WF_ReadFromKodak));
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
            string[] resources = typeof(XamlSamples.WF_ReadFromKodak).Assembly.GetManifestResourceNames();
            for (int i = 0; (i < resources.Length); i = (i + 1))
            {
                string resourceName = resources[i];
                if ((resourceName.Contains(".WF_ReadFromKodak.g.xaml") || resourceName.Equals("WF_ReadFromKodak.g.xaml")))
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
