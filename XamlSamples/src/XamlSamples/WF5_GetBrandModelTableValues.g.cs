// The half of WF5_GetBrandModelTableValues that XamlBuildTask generates on Windows, as WF3_GetMaintKit.xaml.cs holds it:
// the body is loaded from the WF5_GetBrandModelTableValues.g.xaml resource of the assembly.
namespace XamlSamples
{
    public partial class WF5_GetBrandModelTableValues
    {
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
            System.IO.Stream stream = typeof(WF5_GetBrandModelTableValues).Assembly.GetManifestResourceStream(resourceLocator);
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
                xamlObjectWriterSettings.AccessLevel = System.Xaml.Permissions.XamlAccessLevel.PrivateAccessTo(typeof(WF5_GetBrandModelTableValues));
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
            string[] resourceNames = typeof(WF5_GetBrandModelTableValues).Assembly.GetManifestResourceNames();
            // It can be in any of the manifest resources.
            // So loop through all manifest resources.
            for (int count = 0; (count < resourceNames.Length); count = (count + 1)) {
                string resourceName = resourceNames[count];
                if (resourceName.Contains(".WF5_GetBrandModelTableValues.g.xaml")) {
                    return resourceName;
                }
                if (resourceName.Equals("WF5_GetBrandModelTableValues.g.xaml")) {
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
