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
	/// <summary>
	/// GetModel
	/// </summary>
	/// <remarks>
	/// GetModel
	/// </remarks>
	[ComVisible(false)]
	public partial class WF6_GetModel : Activity, ISupportInitialize
	{
		/// <summary>
		/// Host
		/// </summary>
		public InArgument<string> Host { get; set; }
		
		/// <summary>
		/// Brand
		/// </summary>
		public InArgument<string> Brand { get; set; }
		
		/// <summary>
		/// Model
		/// </summary>
		public OutArgument<System.String> Model { get; set; }
		
		/// <summary>
		/// ErrorOutput
		/// </summary>
		/// <remarks>
		/// Error status
		/// </remarks>
		public OutArgument<string> ErrorOutput { get; set; }
		
		/// <summary>
		/// Port
		/// </summary>
		public InArgument<int> Port { get; set; }
		
		/// <summary>
		/// Community
		/// </summary>
		public InArgument<string> Community { get; set; }
		
		/// <summary>
		/// ModelAlternativeOIDUsed
		/// </summary>
		public OutArgument<bool> ModelAlternativeOIDUsed { get; set; }
		
		/// <summary>
		/// new instance creator
		/// </summary>
		public WF6_GetModel()
		{
			// Builds the activity tree from the compiled XAML. Model, ErrorOutput and
			// ModelAlternativeOIDUsed are only set by that workflow body, so renaming any of them
			// here without renaming it in the markup breaks the bindings.
			this.InitializeComponent();
		}
	}
}
