/*
 * Declares a workflow activity, built from its paired XAML markup, that takes a connection string,
 * command text and a collection of SqlParameter values. It returns a SqlDataReader together with
 * the SqlConnection and SqlCommand behind it. A SqlDataReader reads over an open connection, so
 * the connection and command are handed out as outputs and the caller still holds them while it
 * reads.
 */
using System.Activities;
using System.Activities.Statements;
using System.Activities.Validation;
using System.Activities.XamlIntegration;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xaml;
using System.Data.SqlClient;

namespace XamlSamples
{
	/// <summary>ExecuteSQLCommand</summary>
	/// <remarks>ExecuteSQLCommand</remarks>
	[ComVisible(false)]
	public partial class ExecuteSQL : Activity, ISupportInitialize
	{
		/// <summary>ConnectionString</summary>
		/// <remarks>Connection string</remarks>
		public InArgument<string> ConnectionString { get; set; }
		
		/// <summary>Parameters</summary>
		public InArgument<System.Collections.ObjectModel.Collection<System.Data.SqlClient.SqlParameter>> Parameters { get; set; }
		
		/// <summary>CmdText</summary>
		public InArgument<string> CmdText { get; set; }
		
		/// <summary>OutResult</summary>
		public OutArgument<System.Data.SqlClient.SqlDataReader> OutResult { get; set; }
		
		/// <summary>InOutConnection</summary>
		public OutArgument<System.Data.SqlClient.SqlConnection> InOutConnection { get; set; }
		
		/// <summary>InOutCommand</summary>
		public OutArgument<System.Data.SqlClient.SqlCommand> InOutCommand { get; set; }
		
		/// <summary>AutoClose</summary>
		/// <remarks>Close connection when finished</remarks>
		public InArgument<bool> AutoClose { get; set; }
		
		/// <summary>InitializeComponent</summary>
		public ExecuteSQL()
		{
			// The activity's body is set up here, because the class defines no steps in code.
			this.InitializeComponent();
		}
	}
}
