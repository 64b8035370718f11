/*
 * Declares a workflow activity, built from its paired XAML markup. It takes a target Host, Port
 * and SNMP Community string and returns its results as one CSVElements value in CSVOutputRow. It
 * also takes two string settings, a Dictionary of string overrides and a flag for a simulated
 * printer, and the workflow reads each of these inputs at run time.
 */
using System.Activities;
using System.Activities.Statements;
using System.Activities.Validation;
using System.Activities.XamlIntegration;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xaml;
using DorteTia.SNMPActivities;
using System.Collections.Generic;

namespace XamlSamples
{
	[ComVisible(false)]
	public partial class WF5_GetBrandModelTableValues : Activity, ISupportInitialize
	{
		/// <summary>Host</summary>
		public InArgument<string> Host { get; set; }
		
		/// <summary>CSVOutputRow</summary>
		public OutArgument<global::DorteTia.SNMPActivities.CSVElements> CSVOutputRow { get; set; }
		
		/// <summary>Community</summary>
		public InArgument<string> Community { get; set; }
		
		/// <summary>Port</summary>
		public InArgument<int> Port { get; set; }
		
		
		/// <summary>CustomTotalCounter</summary>
		public InArgument<string> CustomTotalCounter { get; set; }
		
		/// <summary>UseHPSecureCounters</summary>
		public InArgument<string> UseHPSecureCounters { get; set; }
		
		/// <summary>OverridesPrinterData</summary>
		public InArgument<Dictionary<string,string>> OverridesPrinterData { get; set; }
		
		/// <summary>IsSimulatedPrinter</summary>
		public InArgument<bool> IsSimulatedPrinter { get; set; }
		
		/// <summary>InitializeComponent</summary>
		public WF5_GetBrandModelTableValues()
		{
			// The body is built here; the inputs are read only when the activity executes, so each
			// run can bind different values.
			this.InitializeComponent();
		}
	}
}
