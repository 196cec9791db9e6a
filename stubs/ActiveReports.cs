// Stand-in for the DataDynamics ActiveReports engine (outside code, not served). It runs a report's
// own code in the engine's order (DataInitialize, then FetchData until EOF, groups on a change of
// their DataField, section Format/BeforePrint, SubTotal/GrandTotal sums) and lays the sections out
// as lines of text in a Document, which the Viewer shows. Only the members the program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using DataDynamics.ActiveReports.Document;

namespace DDCssLib
{
	public class StyleSheetRule
	{
		public string Rule;
		public string Name;
		public string Parent;

		public StyleSheetRule(string rule, string name) : this(rule, name, null) { }

		public StyleSheetRule(string rule, string name, string parent)
		{
			Rule = rule;
			Name = name;
			Parent = parent;
		}
	}
}

namespace DataDynamics.ActiveReports.Document
{
	/// <summary>
	/// The laid-out report: one text line a printed row.
	/// </summary>
	public class Document
	{
		public List<string> Lines = new List<string>();

		public event EventHandler Changed;

		public string Text
		{
			get { return string.Join(Environment.NewLine, Lines.ToArray()); }
		}

		internal void Publish(List<string> lines)
		{
			Lines = lines;
			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}
	}
}

namespace DataDynamics.ActiveReports.Viewer
{
	/// <summary>
	/// Shows a Document's lines, and shows them again whenever the Document changes.
	/// </summary>
	public class Viewer : System.Windows.Forms.TextBox
	{
		private Document.Document mDocument;

		/// <summary>
		/// Shows the report as monospaced text in a read-only TextBox, whereas the real
		/// ActiveReports viewer renders laid-out pages.
		/// </summary>
		public Viewer()
		{
			Multiline = true;
			ReadOnly = true;
			WordWrap = false;
			ScrollBars = System.Windows.Forms.ScrollBars.Both;
			Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 8.25F);
		}

		public Document.Document Document
		{
			get { return mDocument; }
			set
			{
				if (mDocument != null)
					mDocument.Changed -= OnDocumentChanged;
				mDocument = value;
				if (mDocument != null)
					mDocument.Changed += OnDocumentChanged;
				OnDocumentChanged(this, EventArgs.Empty);
			}
		}

		private void OnDocumentChanged(object sender, EventArgs e)
		{
			Text = mDocument == null ? "" : mDocument.Text;
		}
	}
}

namespace DataDynamics.ActiveReports
{
	public enum SummaryType { None, SubTotal, GrandTotal }

	public enum SummaryRunning { None, Group, All }

	public abstract class ARControl : ISupportInitialize
	{
		public string Name;
		public float Left;
		public float Top;
		public float Width;
		public float Height;
		public string Style;
		public string Text;
		public object Value;

		public void BeginInit() { }

		public void EndInit() { }

		internal virtual string Render()
		{
			return Value != null ? Value.ToString() : (Text ?? "");
		}
	}

	public class Label : ARControl
	{
		public string HyperLink;
	}

	public class TextBox : ARControl
	{
		public string DataField;
		public string OutputFormat;
		public string SummaryGroup;
		public SummaryRunning SummaryRunning;
		public SummaryType SummaryType;

		internal override string Render()
		{
			if (!string.IsNullOrEmpty(OutputFormat) && Value != null && !(Value is string) && Value is IConvertible)
				return string.Format(CultureInfo.CurrentCulture, "{0:" + OutputFormat + "}", Value);
			return base.Render();
		}
	}

	public class Line : ARControl
	{
		public float LineWeight;
		public float X1;
		public float X2;
		public float Y1;
		public float Y2;

		/// <summary>
		/// A line becomes dashes, CharsPerInch per inch of X2 - X1, so a 2-inch line gives 24 of
		/// them; the real engine draws a graphic line.
		/// </summary>
		internal override string Render()
		{
			return new string('-', (int)((X2 - X1) * ActiveReport.CharsPerInch));
		}
	}

	public class ControlCollection : List<ARControl>
	{
		public void AddRange(ARControl[] controls)
		{
			base.AddRange(controls);
		}
	}

	public abstract class Section
	{
		public string Name;
		public float Height;
		public ControlCollection Controls = new ControlCollection();

		public event EventHandler Format;
		public event EventHandler BeforePrint;

		/// <summary>
		/// Fires Format and BeforePrint, then lays the controls out left to right, each in the
		/// width it has on the page.
		/// </summary>
		internal void Print(List<string> lines)
		{
			if (Format != null)
				Format(this, EventArgs.Empty);
			if (BeforePrint != null)
				BeforePrint(this, EventArgs.Empty);
			List<ARControl> controls = new List<ARControl>(Controls);
			controls.Sort((a, b) => a.Left.CompareTo(b.Left));
			StringBuilder line = new StringBuilder();
			foreach (ARControl control in controls)
			{
				// Each section becomes a single line of text: a control at Left 1.5 starts at
				// column 18, and one that would overlap the text before it is pushed right after
				// one space, while the real engine places controls at their exact positions and
				// sizes.
				int column = (int)(control.Left * ActiveReport.CharsPerInch);
				if (line.Length < column)
					line.Append(' ', column - line.Length);
				else if (line.Length > 0)
					line.Append(' ');
				line.Append(control.Render());
			}
			if (line.Length > 0)
				lines.Add(line.ToString().TrimEnd());
		}
	}

	public class ReportHeader : Section { }
	public class ReportFooter : Section { }
	public class PageHeader : Section { }
	public class PageFooter : Section { }
	public class GroupFooter : Section { }

	public class Detail : Section
	{
		public float ColumnSpacing;
	}

	public class GroupHeader : Section
	{
		public string DataField;
	}

	public class SectionCollection : List<Section> { }

	public class Field
	{
		public string Name;
		public object Value;
	}

	public class FieldCollection
	{
		private Dictionary<string, Field> mFields = new Dictionary<string, Field>();

		public Field Add(string name)
		{
			Field field = new Field();
			field.Name = name;
			mFields[name] = field;
			return field;
		}

		public Field this[string name]
		{
			get { return mFields[name]; }
		}

		public bool Contains(string name)
		{
			return mFields.ContainsKey(name);
		}

		internal Dictionary<string, object> Snapshot()
		{
			Dictionary<string, object> values = new Dictionary<string, object>();
			foreach (Field field in mFields.Values)
				values[field.Name] = field.Value;
			return values;
		}
	}

	public class Margins
	{
		public float Left;
		public float Right;
	}

	public class PageSettings
	{
		public Margins Margins = new Margins();
		public float PaperHeight;
		public float PaperWidth;
	}

	public class StyleSheet : List<DDCssLib.StyleSheetRule> { }

	public class ActiveReport : Component, ISupportInitialize
	{
		/// <summary>
		/// Characters of text for one inch of the page.
		/// </summary>
		public const float CharsPerInch = 12F;

		public class FetchEventArgs : EventArgs
		{
			public bool EOF = true;
		}

		public delegate void FetchEventHandler(object sender, FetchEventArgs eArgs);

		public event EventHandler DataInitialize;
		public event FetchEventHandler FetchData;

		public object DataSource;
		public bool MasterReport;
		public float PrintWidth;
		public PageSettings PageSettings = new PageSettings();
		public SectionCollection Sections = new SectionCollection();
		public StyleSheet StyleSheet = new StyleSheet();
		public FieldCollection Fields = new FieldCollection();
		public Document.Document Document = new Document.Document();

		public void BeginInit() { }

		public void EndInit() { }

		/// <summary>
		/// Runs the report into Document. A group header and its footer wrap each run of rows
		/// with the same value of the header's DataField; SubTotal boxes sum their DataField over
		/// the group, GrandTotal boxes over the report.
		/// </summary>
		public void Run(bool syncDocument)
		{
			List<string> lines = new List<string>();
			if (DataInitialize != null)
				DataInitialize(this, EventArgs.Empty);

			Print<ReportHeader>(lines);
			Print<PageHeader>(lines);
			GroupHeader header = Find<GroupHeader>();
			object groupValue = null;
			bool anyRows = false;
			Dictionary<string, object> lastRow = new Dictionary<string, object>();
			Reset(SummaryType.GrandTotal);
			while (true)
			{
				FetchEventArgs args = new FetchEventArgs();
				if (FetchData != null)
					FetchData(this, args);
				if (args.EOF)
					break;

				if (header != null)
				{
					object value = Fields[header.DataField].Value;
					if (!anyRows || !object.Equals(value, groupValue))
					{
						if (anyRows)
							PrintFooter(lines, lastRow);
						Reset(SummaryType.SubTotal);
						groupValue = value;
						Bind(header, Fields.Snapshot());
						header.Print(lines);
					}
				}
				anyRows = true;
				Accumulate();
				lastRow = Fields.Snapshot();
				Detail detail = Find<Detail>();
				if (detail != null)
				{
					Bind(detail, lastRow);
					detail.Print(lines);
				}
			}
			if (anyRows && header != null)
				PrintFooter(lines, lastRow);
			Print<PageFooter>(lines);
			Print<ReportFooter>(lines);
			Document.Publish(lines);
		}

		private T Find<T>() where T : Section
		{
			foreach (Section section in Sections)
				if (section is T)
					return (T)section;
			return null;
		}

		private void Print<T>(List<string> lines) where T : Section
		{
			T section = Find<T>();
			if (section == null)
				return;
			Bind(section, Fields.Snapshot());
			section.Print(lines);
		}

		/// <summary>
		/// The group footer shows the last row of its group, not the row that ended the group.
		/// </summary>
		private void PrintFooter(List<string> lines, Dictionary<string, object> lastRow)
		{
			GroupFooter footer = Find<GroupFooter>();
			if (footer == null)
				return;
			Bind(footer, lastRow);
			footer.Print(lines);
		}

		private IEnumerable<TextBox> Boxes()
		{
			foreach (Section section in Sections)
				foreach (ARControl control in section.Controls)
					if (control is TextBox)
						yield return (TextBox)control;
		}

		/// <summary>
		/// Plain bound boxes take the value of their field in the given row.
		/// </summary>
		private static void Bind(Section section, Dictionary<string, object> row)
		{
			foreach (ARControl control in section.Controls)
			{
				TextBox box = control as TextBox;
				if (box != null && box.SummaryType == SummaryType.None && !string.IsNullOrEmpty(box.DataField) && row.ContainsKey(box.DataField))
					box.Value = row[box.DataField];
			}
		}

		private void Reset(SummaryType type)
		{
			foreach (TextBox box in Boxes())
				if (box.SummaryType == type)
					box.Value = null;
		}

		private void Accumulate()
		{
			foreach (TextBox box in Boxes())
			{
				if (box.SummaryType != SummaryType.SubTotal && box.SummaryType != SummaryType.GrandTotal)
					continue;
				if (string.IsNullOrEmpty(box.DataField) || !Fields.Contains(box.DataField))
					continue;
				object value = Fields[box.DataField].Value;
				if (value is TimeSpan)
					box.Value = (box.Value is TimeSpan ? (TimeSpan)box.Value : TimeSpan.Zero) + (TimeSpan)value;
				else if (value != null)
					box.Value = (box.Value == null ? 0L : Convert.ToInt64(box.Value)) + Convert.ToInt64(value);
			}
		}
	}
}
