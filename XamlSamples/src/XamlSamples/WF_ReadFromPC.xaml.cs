/*
 * Declares a workflow activity, built from its paired XAML markup, that takes a Host with its SNMP
 * Community, Port and Timeout. It also takes flags for tracing, equal and smaller comparisons, and
 * MultiOIDMode. It reports through ThisIsPC whether the target is a PC, returns a CSV row string
 * in DecryptedCSVRow, and returns a Collection of CSVElements in USBPrinters.
 */
using System;
using System.Activities;
using System.Activities.Statements;
using System.Activities.Validation;
using System.Activities.XamlIntegration;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xaml;
using DorteTia.SNMPActivities;
using System.Collections.ObjectModel;
namespace XamlSamples
{
	[ComVisible(false)]
	public partial class WF_ReadFromPC : Activity, ISupportInitialize
	{
		/// <summary>Community</summary>
		public InArgument<string> Community { get; set; }
		
		/// <summary>EnableTrace</summary>
		public InArgument<bool> EnableTrace { get; set; }
		
		/// <summary>Port</summary>
		public InArgument<int> Port { get; set; }
		
		/// <summary>Timeout</summary>
		public InArgument<int> Timeout { get; set; }
		
		/// <summary>CompareEqual</summary>
		public InArgument<bool> CompareEqual { get; set; }
		
		/// <summary>CompareSmaller</summary>
		public InArgument<bool> CompareSmaller { get; set; }
		
		/// <summary>DecryptedCSVRow</summary>
		public OutArgument<System.String> DecryptedCSVRow { get; set; }
		
		/// <summary>ThisIsPC</summary>
		public OutArgument<bool> ThisIsPC { get; set; }
		
		/// <summary>Host</summary>
		public InArgument<string> Host { get; set; }
		
		/// <summary>MultiOIDMode</summary>
		public InArgument<bool> MultiOIDMode { get; set; }
		
		/// <summary>USBPrinters</summary>
		public OutArgument<Collection<CSVElements>> USBPrinters { get; set; }
		
		/// <summary>InitializeComponent</summary>
		public WF_ReadFromPC()
		{
			// This call must stay in the constructor so the activity has a body when a host
			// schedules it.
			this.InitializeComponent();
		}
	}
}
