/*
 * Declares a workflow activity built from the XAML markup that pairs with this partial class. It
 * exposes a single string input, ConnectionString, which a caller binds and the workflow reads
 * when it runs.
 */
using System;
using System.Activities;
using System.Activities.Statements;
using System.Activities.Validation;
using System.Activities.XamlIntegration;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xaml;

namespace XamlSamples
{
	/// <summary>CreateInputTable</summary>
	/// <remarks>CreateInputTable</remarks>
	[ComVisible(false)]
	public partial class CreateInputTable : Activity, ISupportInitialize
	{
		/// <summary>ConnectionString</summary>
		/// <remarks>Connection String</remarks>
		public InArgument<string> ConnectionString { get; set; }
		
		/// <summary>InitializeComponent</summary>
		public CreateInputTable()
		{
			// This call has to stay in the constructor, because the class defines no steps in
			// code.
			this.InitializeComponent();
		}
	}
}
