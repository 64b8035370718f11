using System;
using System.Activities;
using System.Activities.Statements;
using System.Activities.Validation;
using System.Activities.XamlIntegration;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xaml;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace XamlSamples
{
	/// <summary>
	/// CreateDB
	/// </summary>
	/// <remarks>
	/// CreateDB
	/// </remarks>
	[ComVisible(false)]
	public partial class DBCreate : Activity, ISupportInitialize
	{
		/// <summary>
		/// ConnectionString
		/// </summary>
		/// <remarks>
		/// Connection String
		/// </remarks>
		public InArgument<string> ConnectionString { get; set; }
		
		/// <summary>
		/// TableName
		/// </summary>
		public InArgument<string> TableName { get; set; }
		
		/// <summary>
		/// new instance creator
		/// </summary>
		public DBCreate()
		{
			// Loads the XAML-defined body that uses ConnectionString and TableName. Both arguments
			// are read only inside that markup, so their names must match the markup.
			this.InitializeComponent();
		}
	}
}
