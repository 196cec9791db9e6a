using System.ComponentModel;
using CrystalDecisions.CrystalReports.Engine;

namespace BCMCallLogger.Reports.Old
{
	/// <summary>
	/// Typed wrapper over the embedded ExtensionOverview.rpt.
	/// </summary>
	public class ExtensionOverview : ReportClass
	{
		public ExtensionOverview()
		{
		}

		public override string ResourceName
		{
			get { return "ExtensionOverview.rpt"; }
			set { }
		}

		public override bool NewGenerator
		{
			get { return true; }
			set { }
		}

		public override string FullResourceName
		{
			get { return "BCMCallLogger.Reports.Old.ExtensionOverview.rpt"; }
			set { }
		}

		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Section Section1
		{
			get { return ReportDefinition.Sections[0]; }
		}

		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Section Section2
		{
			get { return ReportDefinition.Sections[1]; }
		}
	}
}
