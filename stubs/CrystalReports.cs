// Stand-in for the CrystalDecisions report engine and viewer (outside code, not served). A report
// keeps its data source and its sections (suppressed or not); Refresh lays the report out as text:
// its name, the sections it prints, and one line a data row with the row's public properties.
// The .rpt layouts are not rebuilt. Only the members the program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text;

namespace CrystalDecisions.Shared
{
	public class ExportOptions { }

	public class RequestContext { }
}

namespace CrystalDecisions.CrystalReports.Engine
{
	public class SectionFormat
	{
		public bool EnableSuppress;
	}

	public class Section
	{
		public string Name;
		public SectionFormat SectionFormat = new SectionFormat();
	}

	/// <summary>
	/// Sections by position; one asked for past the end is made then.
	/// </summary>
	public class Sections
	{
		private List<Section> mSections = new List<Section>();

		public Section this[int index]
		{
			get
			{
				while (mSections.Count <= index)
				{
					Section section = new Section();
					section.Name = "Section" + (mSections.Count + 1);
					mSections.Add(section);
				}
				return mSections[index];
			}
		}

		public int Count
		{
			get { return mSections.Count; }
		}
	}

	public class ReportDefinition
	{
		public Sections Sections = new Sections();
	}

	public class ReportDocument : Component
	{
		public ReportDefinition ReportDefinition = new ReportDefinition();
		private object mDataSource;
		private string mText = "";

		public void SetDataSource(object dataSource)
		{
			mDataSource = dataSource;
		}

		/// <summary>
		/// The report as text, as of the last Refresh.
		/// </summary>
		public string Text
		{
			get { return mText; }
		}

		public virtual string ReportName
		{
			get { return GetType().Name; }
		}

		public void Refresh()
		{
			StringBuilder text = new StringBuilder();
			text.AppendLine(ReportName);
			for (int i = 0; i < ReportDefinition.Sections.Count; i++)
			{
				Section section = ReportDefinition.Sections[i];
				text.AppendLine("[" + section.Name + (section.SectionFormat.EnableSuppress ? ", suppressed]" : "]"));
			}
			int rows = 0;
			IEnumerable data = mDataSource as IEnumerable;
			if (data != null)
			{
				foreach (object row in data)
				{
					List<string> values = new List<string>();
					foreach (PropertyInfo property in row.GetType().GetProperties())
						if (property.GetIndexParameters().Length == 0)
							values.Add(property.Name + "=" + property.GetValue(row, null));
					text.AppendLine(string.Join("; ", values.ToArray()));
					rows++;
				}
			}
			text.AppendLine(rows + " records");
			mText = text.ToString();
		}
	}

	public abstract class ReportClass : ReportDocument
	{
		public abstract string ResourceName { get; set; }

		public abstract bool NewGenerator { get; set; }

		public abstract string FullResourceName { get; set; }

		public override string ReportName
		{
			get { return ResourceName; }
		}
	}
}

namespace CrystalDecisions.CrystalReports
{
	internal class Namespace { }
}

namespace CrystalDecisions.ReportSource
{
	using CrystalDecisions.CrystalReports.Engine;
	using CrystalDecisions.Shared;

	public class CachedReportConstants
	{
		public static readonly TimeSpan DEFAULT_TIMEOUT = TimeSpan.FromHours(6);
	}

	public interface ICachedReport
	{
		bool IsCacheable { get; set; }
		bool ShareDBLogonInfo { get; set; }
		TimeSpan CacheTimeOut { get; set; }
		ReportDocument CreateReport();
		string GetCustomizedCacheKey(RequestContext request);
	}
}

namespace CrystalDecisions.Windows.Forms
{
	using CrystalDecisions.CrystalReports.Engine;

	/// <summary>
	/// Shows the report source's text.
	/// </summary>
	public class CrystalReportViewer : System.Windows.Forms.TextBox
	{
		public int ActiveViewIndex;
		public string SelectionFormula;
		public string ViewTimeSelectionFormula;
		private object mReportSource;

		public CrystalReportViewer()
		{
			Multiline = true;
			ReadOnly = true;
			WordWrap = false;
			ScrollBars = System.Windows.Forms.ScrollBars.Both;
			Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 8.25F);
		}

		public object ReportSource
		{
			get { return mReportSource; }
			set { mReportSource = value; Refresh(); }
		}

		public override void Refresh()
		{
			ReportDocument report = mReportSource as ReportDocument;
			Text = report == null ? "" : report.Text.Replace("\n", Environment.NewLine).Replace("\r\r", "\r");
			base.Refresh();
		}
	}
}
