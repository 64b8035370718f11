namespace XamlStaticHelperNamespace
{
    using System;
    using System.Activities;
    using System.Activities.Debugger;
    using System.Activities.Expressions;
    using System.Activities.Statements;
    using DorteTia.SNMPActivities;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Management;
    using System.Net.NetworkInformation;
    using System.Reflection;
    using TaskSchedulerInterop;
    using System.Windows.Markup;
    using System.Xaml;
    using System.Windows;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("XamlBuildTask", "4.0.0.0")]
    internal class _XamlStaticHelper
    {
        
        private static System.WeakReference schemaContextField;
        
        private static System.Collections.Generic.IList<System.Reflection.Assembly> assemblyListField;

        internal static System.Xaml.XamlSchemaContext SchemaContext
        {
            get
            {
                System.Xaml.XamlSchemaContext schemaContext = null;
                if ((schemaContextField != null))
                {
                    schemaContext = ((System.Xaml.XamlSchemaContext)(schemaContextField.Target));
                    if ((schemaContext != null))
                    {
                        return schemaContext;
                    }
                }
                if ((AssemblyList.Count > 0))
                {
                    schemaContext = new System.Xaml.XamlSchemaContext(((System.Collections.Generic.IEnumerable<System.Reflection.Assembly>)(AssemblyList)));
                }
                else
                {
                    schemaContext = new System.Xaml.XamlSchemaContext();
                }
                schemaContextField = new System.WeakReference(schemaContext);
                return schemaContext;
            }
        }

        internal static System.Collections.Generic.IList<System.Reflection.Assembly> AssemblyList
        {
            get
            {
                if ((assemblyListField == null))
                {
                    assemblyListField = LoadAssemblies();
                }
                return assemblyListField;
            }
        }

        private static System.Collections.Generic.IList<System.Reflection.Assembly> LoadAssemblies()
        {
            System.Collections.Generic.IList<System.Reflection.Assembly> assemblies = new System.Collections.Generic.List<System.Reflection.Assembly>();
            assemblies.Add(Load("Microsoft.CSharp, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"));
            assemblies.Add(Load("mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblies.Add(Load("System.Activities, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"));
            assemblies.Add(Load("System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblies.Add(Load("System.Data, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblies.Add(Load("System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblies.Add(Load("System.ServiceModel.Activities, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"));
            assemblies.Add(Load("System.ServiceModel, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblies.Add(Load("System.Xaml, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblies.Add(Load("System.Xml, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblies.Add(Load("System.Xml.Linq, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblies.Add(Load("MineRel.AddIns, Version=1.0.0.0, Culture=neutral, PublicKeyToken=6a0b7015729f1868"));
            assemblies.Add(Load("Microsoft.Data.Activities.Design, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"));
            assemblies.Add(Load("Microsoft.Data.Activities, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"));
            assemblies.Add(Load("SNMPActivities, Version=1.0.0.0, Culture=neutral, PublicKeyToken=6a0b7015729f1868"));
            assemblies.Add(Load("SNMPBridge, Version=0.9.0.0, Culture=neutral, PublicKeyToken=f26d42fe98bfc099"));
            assemblies.Add(Load("SNMPUtils, Version=1.0.0.0, Culture=neutral, PublicKeyToken=6a0b7015729f1868"));
            assemblies.Add(System.Reflection.Assembly.GetExecutingAssembly());
            return assemblies;
        }
        
        private static System.Reflection.Assembly Load(string assemblyNameVal)
        {
            System.Reflection.AssemblyName assemblyName = new System.Reflection.AssemblyName(assemblyNameVal);
            byte[] token = assemblyName.GetPublicKeyToken();
            System.Reflection.Assembly assembly = null;
            try
            {
                assembly = System.Reflection.Assembly.Load(assemblyName.FullName);
            }
            catch (System.Exception )
            {
                System.Reflection.AssemblyName tempName = new System.Reflection.AssemblyName(assemblyName.Name);
                if ((token != null))
                {
                    tempName.SetPublicKeyToken(token);
                }
                assembly = System.Reflection.Assembly.Load(tempName);
            }
            return assembly;
        }
    }
}
