/*
 * Offers the CallSummary report to the Crystal Reports cache through ICachedReport. It reports the
 * report as cacheable, declines to share database logon info, uses the shared default timeout, and
 * builds a fresh CallSummary on request. The property setters discard their values, so these
 * answers are fixed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportSource;
using CrystalDecisions.Shared;


namespace BCMCallLogger.Reports.Old
{
    /// <summary>
    /// Summary description for CachedReport.
    /// </summary>
    [ToolboxBitmapAttribute(typeof(ExportOptions), "report.bmp")]
    public class CachedCallSummary : Component, ICachedReport
    {
        public CachedCallSummary()
        {
        }

        [Browsable(false)]
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        public virtual bool IsCacheable
        {
            get{return true; }
            set{}
        }

        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public virtual bool ShareDBLogonInfo
        {
            get{return false; }
            set{}
        }

        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public virtual TimeSpan CacheTimeOut
        {
            get{return CachedReportConstants.DEFAULT_TIMEOUT; }
            set{}
        }

        /// <summary>
        /// Each call creates a new report and hands it this component's Site, so the report sees
        /// the same container.
        /// </summary>
        public virtual ReportDocument CreateReport()
        {
            CallSummary rpt = new CallSummary();
            rpt.Site=this.Site;
            return rpt;
        }

        /// <summary>
        /// Returns null for every request, so no custom cache key is supplied.
        /// </summary>
        public virtual string GetCustomizedCacheKey(RequestContext request)
        {
            string key = null;
      
            return key;
        }
    }
}
