// Stand-in for the document-management module library (MinoTia.DocumentManagement.Module): the
// report print manager and the CDA report viewer and report choice forms.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Reporting.WinForms;
using MinoTia.DocumentManagement.Common.CDA_Reports;
using MinoTia.DocumentManagement.Common.CDA_Reports.DataSet;
using MinoTia.HL7.CDA;

namespace MinoTia.DocumentManagement.Module
{
    /// <summary>A print dialog whose document prints the report as rendered.</summary>
    public class CustomPrintManager : IDisposable
    {
        private readonly LocalReport _report;
        private readonly PrintDocument _document = new PrintDocument();
        private readonly PrintDialog _dialog = new PrintDialog { UseEXDialog = true };

        public CustomPrintManager(LocalReport report)
        {
            _report = report;
            _document.PrintPage += PrintPage;
            _dialog.Document = _document;
        }

        public PrintDialog PDialog { get { return _dialog; } }

        public void Print()
        {
            _document.Print();
        }

        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            string mimeType, encoding, extension;
            string[] streams;
            Warning[] warnings;
            string text = Encoding.UTF8.GetString(_report.Render("Image", null, out mimeType, out encoding, out extension, out streams, out warnings));
            using (Font font = new Font(FontFamily.GenericMonospace, 10))
                e.Graphics.DrawString(text, font, Brushes.Black, e.MarginBounds);
        }

        public void Dispose()
        {
            _dialog.Dispose();
            _document.Dispose();
        }
    }
}

namespace MinoTia.DocumentManagement.Module.CDA_Reports
{
    /// <summary>Shows reportPath/reportName.rdlc with each data source bound to the CdaDs table it names after the underscore.</summary>
    public class RepViewer : Form
    {
        private readonly ReportViewer _viewer = new ReportViewer { Dock = DockStyle.Fill };

        public RepViewer(ClinicalDocument cda, string reportName, string reportPath)
        {
            Text = reportName;
            Size = new Size(800, 600);
            Controls.Add(_viewer);
            _viewer.LocalReport.ReportPath = Path.Combine(reportPath, reportName + ".rdlc");
            CdaDs ds = new Translator().Translate(cda);
            foreach (string name in _viewer.LocalReport.GetDataSourceNames())
                _viewer.LocalReport.DataSources.Add(new ReportDataSource(name, ds.Tables[name.Substring(name.IndexOf('_') + 1)]));
            Load += delegate { _viewer.SetDisplayMode(DisplayMode.PrintLayout); };
        }
    }

    /// <summary>Lists the reports; OK or a double-click on one opens its viewer when showViewer is set.</summary>
    public class ReportChoice : Form
    {
        private readonly ListBox _reports = new ListBox { Dock = DockStyle.Fill };

        public ReportChoice(ClinicalDocument cda, List<string> reports, List<string> paths, bool showViewer)
        {
            Text = "Reports";
            Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom };
            Controls.Add(_reports);
            Controls.Add(ok);
            _reports.Items.AddRange(reports.ToArray());
            EventHandler choose = delegate
            {
                int index = _reports.SelectedIndex;
                if (index < 0)
                    return;
                Close();
                if (showViewer)
                    new RepViewer(cda, reports[index], paths[index]).ShowDialog();
            };
            ok.Click += choose;
            _reports.DoubleClick += choose;
        }
    }
}
