/*
 * Wraps the LineOverview.rpt Crystal Reports layout as a typed report class that names its
 * embedded resource and exposes its eight sections by position. It also pairs the report with a
 * cacheable component that builds a fresh instance of it on request.
 * CachedLineOverview.CreateReport constructs a LineOverview and copies the component's Site onto
 * it, so callers working through ICachedReport get a ready report object.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportSource;

namespace BCMCallLogger.Reports.Old
{
	public class LineOverview : ReportClass
	{
		public LineOverview()
		{
		}
		
		/// <summary>
		/// The setter discards assignments, so the resource name always stays fixed to this report
		/// file.
		/// </summary>
		public override string ResourceName
		{
			get 
			{ 
				return "LineOverview.rpt"; 
			} 
			set 
			{
				// do nothing
			}
		}
		
		public override bool NewGenerator
		{
			get 
			{ 
				return true; 
			} 
			set 
			{
				// do nothing
			}
		}

		public override string FullResourceName
		{
			get
			{
				// Namespace-qualified name of the embedded layout; it must match the resource path
				// if the file or namespace moves.
				return "BCMCallLogger.Reports.Old.LineOverview.rpt"; 
			}
			set
			{
				// do nothing
			}
		}

		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Section Section1
		{
			get
			{
				// Sections are fetched by index 0 through 7, so these getters depend on the
				// section order inside the .rpt layout; reordering sections there silently changes
				// what each property returns.
				return ReportDefinition.Sections[0]; 
			}
		}
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),Browsable(false)]
		public Section Section2
		{
			get
			{
				return ReportDefinition.Sections[1]; 
			}
		}
		
		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Section PageHeaderSection2
		{
			get
			{
				return ReportDefinition.Sections[2]; 
			}
		}
		
		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Section GroupHeaderSection1
		{
			get
			{
				return ReportDefinition.Sections[3]; 
			}
		}
		
		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Section Section3
		{
			get
			{
				return ReportDefinition.Sections[4]; 
			}
		}
		
		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Section GroupFooterSection1
		{
			get
			{
				return ReportDefinition.Sections[5]; 
			}
		}
		
		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Section Section4
		{
			get
			{
				return ReportDefinition.Sections[6]; 
			}
		}
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),Browsable(false)]
		public Section Section5
		{
			get
			{
				return ReportDefinition.Sections[7]; 
			}
		}
	}
}

// the contents of this file are auto-generated

namespace BCMCallLogger.Reports.Old
{
	[System.Drawing.ToolboxBitmap(typeof(CrystalDecisions.Shared.ExportOptions),"report.bmp")]
	public class CachedLineOverview : System.ComponentModel.Component, ICachedReport
	{
		public CachedLineOverview()
		{
		}
	
		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool IsCacheable
		{
			// These setters are empty, so callers always see true, false and the library's default
			// timeout.
			get { return true; }
			set { }
		}
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),Browsable(false)]
		public virtual bool ShareDBLogonInfo
		{
			get { return false; }
			set { }
		}
		
		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual System.TimeSpan CacheTimeOut
		{
			get { return CachedReportConstants.DEFAULT_TIMEOUT; }
			set { }
		}
		
		public virtual ReportDocument CreateReport()
		{
			LineOverview rpt = new LineOverview();
			// Hands the new report the same Site as this component.
			rpt.Site = this.Site;
			return rpt;
		}
		
		public virtual string GetCustomizedCacheKey(CrystalDecisions.Shared.RequestContext request)
		{
			// Always returns null; no request-specific key is built.
			string key = null;
		    return key;
		}
	}
}
