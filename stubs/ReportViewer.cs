// Stand-in for the report viewer control and its local report engine (Microsoft.Reporting.WinForms).
// The renderer is not rebuilt: LocalReport reads the data sets, parameters and subreports of the
// .rdlc and renders, in every format, plain text with the report's name, its parameters and the
// rows of each data source. ReportViewer shows that text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Microsoft.Reporting.WinForms
{
    public enum ZoomMode { FullPage, PageWidth, Percent }

    public enum DisplayMode { Normal, PrintLayout }

    public class Warning
    {
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }

    public class ReportParameter
    {
        public ReportParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
    }

    public class ReportParameterInfo
    {
        public string Name { get; internal set; }
    }

    public class SubreportProcessingEventArgs : EventArgs
    {
        private readonly ReportDataSourceCollection _dataSources = new ReportDataSourceCollection();

        internal SubreportProcessingEventArgs(string reportPath)
        {
            ReportPath = reportPath;
        }

        public string ReportPath { get; private set; }
        public ReportDataSourceCollection DataSources { get { return _dataSources; } }
    }

    public delegate void SubreportProcessingEventHandler(object sender, SubreportProcessingEventArgs e);

    public class LocalReport : IDisposable
    {
        private readonly ReportDataSourceCollection _dataSources = new ReportDataSourceCollection();
        private readonly Dictionary<string, string> _parameterValues = new Dictionary<string, string>();

        public string ReportPath { get; set; }
        public ReportDataSourceCollection DataSources { get { return _dataSources; } }

        public event SubreportProcessingEventHandler SubreportProcessing;
        internal event EventHandler Refreshed;

        public IList<string> GetDataSourceNames()
        {
            return Definition("DataSet").Select(e => (string)e.Attribute("Name")).ToList();
        }

        public IList<ReportParameterInfo> GetParameters()
        {
            return Definition("ReportParameter").Select(e => new ReportParameterInfo { Name = (string)e.Attribute("Name") }).ToList();
        }

        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            foreach (ReportParameter parameter in parameters)
            {
                if (!GetParameters().Any(p => p.Name == parameter.Name))
                    throw new ArgumentException("The report has no parameter '" + parameter.Name + "'.");
                _parameterValues[parameter.Name] = parameter.Value;
            }
        }

        public void Refresh()
        {
            if (Refreshed != null)
                Refreshed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Empty here; in the Microsoft library this adds the named assembly to the modules that
        /// report expressions may call.
        /// </summary>
        public void AddTrustedCodeModuleInCurrentAppDomain(string assemblyName)
        {
        }

        /// <summary>
        /// Empty here; in the Microsoft library this makes report code run in the current
        /// application domain under the given evidence.
        /// </summary>
        public void ExecuteReportInCurrentAppDomain(Evidence reportEvidence)
        {
        }

        /// <summary>
        /// Whatever the format, this stub returns UTF-8 text with a text/plain type and no
        /// warnings, where the Microsoft library renders the format asked for, such as PDF, Excel
        /// or Image.
        /// </summary>
        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding, out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            mimeType = "text/plain";
            encoding = "utf-8";
            fileNameExtension = "txt";
            streams = new string[0];
            warnings = new Warning[0];

            StringBuilder text = new StringBuilder();
            text.AppendLine("Report " + Path.GetFileNameWithoutExtension(ReportPath) + " (" + format + ")");
            foreach (KeyValuePair<string, string> parameter in _parameterValues)
                text.AppendLine("Parameter " + parameter.Key + " = " + parameter.Value);
            foreach (string name in GetDataSourceNames())
            {
                ReportDataSource source = _dataSources.FirstOrDefault(s => s.Name == name);
                if (source == null)
                    throw new InvalidOperationException("A data source instance has not been supplied for the data source '" + name + "'.");
                WriteRows(text, source);
            }
            foreach (XElement subreport in Definition("Subreport"))
            {
                SubreportProcessingEventArgs e = new SubreportProcessingEventArgs(subreport.Elements().First(c => c.Name.LocalName == "ReportName").Value);
                if (SubreportProcessing != null)
                    SubreportProcessing(this, e);
                text.AppendLine("Subreport " + e.ReportPath);
                foreach (ReportDataSource source in e.DataSources)
                    WriteRows(text, source);
            }
            return Encoding.UTF8.GetBytes(text.ToString());
        }

        public void Dispose()
        {
        }

        private IEnumerable<XElement> Definition(string element)
        {
            return XDocument.Load(ReportPath).Descendants().Where(e => e.Name.LocalName == element);
        }

        private static void WriteRows(StringBuilder text, ReportDataSource source)
        {
            text.AppendLine("Data source " + source.Name);
            DataTable table = source.Value as DataTable;
            foreach (object row in table != null ? table.Rows : (IEnumerable)source.Value)
            {
                DataRow dataRow = row as DataRow;
                IEnumerable<string> fields = dataRow != null
                    ? table.Columns.Cast<DataColumn>().Select(c => c.ColumnName + ": " + dataRow[c])
                    : row.GetType().GetProperties().Select(p => p.Name + ": " + p.GetValue(row, null));
                text.AppendLine("  " + string.Join("; ", fields));
            }
        }
    }

    public class ReportViewer : UserControl
    {
        private readonly LocalReport _localReport = new LocalReport();
        private readonly TextBox _page = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };

        public ReportViewer()
        {
            ToolStrip toolStrip = new ToolStrip();
            toolStrip.Items.Add("Print", null, delegate { Print(this, new CancelEventArgs()); });
            Controls.Add(_page);
            Controls.Add(toolStrip);
            _localReport.Refreshed += delegate { ShowReport(); };
        }

        /// <summary>The viewer itself prints nothing: a handler does the printing and cancels.</summary>
        public event CancelEventHandler Print = delegate { };

        public LocalReport LocalReport { get { return _localReport; } }
        /// <summary>
        /// Zoom settings are kept but change nothing shown here, unlike the Microsoft viewer.
        /// </summary>
        public ZoomMode ZoomMode { get; set; }
        public int ZoomPercent { get; set; }

        public void Clear()
        {
            _page.Clear();
        }

        /// <summary>
        /// The mode is ignored: this stub only renders the text again, where the Microsoft viewer
        /// switches between the normal and the print layout view.
        /// </summary>
        public void SetDisplayMode(DisplayMode mode)
        {
            ShowReport();
        }

        private void ShowReport()
        {
            string mimeType, encoding, extension;
            string[] streams;
            Warning[] warnings;
            try
            {
                _page.Text = Encoding.UTF8.GetString(_localReport.Render("Image", null, out mimeType, out encoding, out extension, out streams, out warnings));
            }
            catch (Exception ex)
            {
                _page.Text = ex.Message;
            }
        }
    }
}
