/*
 * Typed wrapper for the embedded CallSummary.rpt Crystal Reports layout. The resource names tell
 * the report engine where to load that layout from, and the section properties hand out its
 * sections by position. The overridden setters discard their values, so these names and the
 * generator flag cannot be changed at run time.
 */
using System.ComponentModel;
using System.Windows.Forms;
using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.CrystalReports;
using CrystalDecisions.ReportSource;



namespace BCMCallLogger.Reports.Old
{
    /// <summary>
    /// Summary description for CallSummary.
    /// </summary>
    public class CallSummary : CrystalDecisions.CrystalReports.Engine.ReportClass
    {
        public CallSummary()
        {
        }


        public override string ResourceName
        {
            get{ return "CallSummary.rpt"; }
            set{}
        }

        public override bool NewGenerator
        {
            get{ return true; }
            set{}
        }

        /// <summary>
        /// The engine looks the layout up under this name, so it must stay in step with the
        /// namespace and folder where the .rpt is embedded.
        /// </summary>
        public override string FullResourceName
        {
            get{ return "BCMCallLogger.Reports.Old.CallSummary.rpt"; }
            set{}
        }

        /// <summary>
        /// Sections are fetched by index 0 to 5 in the order stored in the layout, so adding,
        /// removing or reordering sections in the .rpt changes which section each of these
        /// properties returns.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section1
        {
            get
            {
                return ReportDefinition.Sections[0];
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section2
        {
            get
            {
                return ReportDefinition.Sections[1];
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section PageHeaderSection2
        {
            get
            {
                return ReportDefinition.Sections[2];
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section3
        {
            get
            {
                return ReportDefinition.Sections[3];
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section4
        {
            get
            {
                return ReportDefinition.Sections[4];
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section5
        {
            get
            {
                return ReportDefinition.Sections[5];
            }
        }

    }
}
