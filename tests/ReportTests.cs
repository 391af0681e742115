/*
 * Checks report export and print preview for three templates. plain.afm has no reports,
 * reports.afm draws on the module's CDA data set, and typed.afm uses its own simple types and
 * subreports. It also drives ReportChoice and RepViewer directly: picking, cancelling and
 * double-clicking a report, titling the viewer from a template name, and the print path that sets
 * a Color parameter before the print dialog. Modal forms are answered by Dialogs handlers, some
 * held back by a condition delegate. Text output is compared with \n line endings.
 */
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using MinoTia.aFine.Editors.ReportForms;
using MinoTia.DocumentManagement;
using Xunit;
using ModuleReports = MinoTia.DocumentManagement.Module.CDA_Reports;

namespace MinoTia.aFine.Editors.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// Expected captions and messages are read from the editors assembly, so they follow its
        /// resources.
        /// </summary>
        private static readonly ResourceManager Resources = new ResourceManager("MinoTia.aFine.Editors.Properties.Resources", typeof(FormularEditor).Assembly);

        /// <summary>
        /// Exports the document through the template's viewer and checks that Host.Expanded reports
        /// the same value before and after. It returns the bytes as text with \n line endings, or
        /// null when no bytes come back. narrative reports whether narrative HTML was returned
        /// instead of a report.
        /// </summary>
        private static string Export(string template, string document, string report, out bool narrative)
        {
            int expanded = Host.Expanded();
            byte[] result = Host.Viewer(template, Host.File(document)).ExportPrintPreview(RenderFormat.Pdf, report, out narrative);
            Assert.Equal(expanded, Host.Expanded());
            return result == null ? null : Encoding.UTF8.GetString(result).Replace("\r\n", "\n");
        }

        [Fact]
        public void ExportWithoutReportsIsTheNarrativeHtml()
        {
            bool narrative;
            // plain.afm has no reports, so the result is the narrative HTML even though a PDF of
            // the Summary report was requested.
            Assert.Contains("<h1>Discharge Summary</h1>", Export("plain.afm", Host.Discharge, "Summary", out narrative));
            Assert.True(narrative);
        }

        [Theory]
        [InlineData("Summary", "Report Summary (PDF)")]
        [InlineData("", "Report Patient (PDF)")]
        public void ExportRendersTheReportFromTheCdaDataSet(string report, string heading)
        {
            bool narrative;
            string text = Export("reports.afm", Host.Discharge, report, out narrative);

            Assert.StartsWith(heading, text);
            // The rendered text names the data source and lists the patient fields taken from the
            // header.
            Assert.Contains("Data source CdaDs_Patient\n  Id: 12345; GivenName: Ana; FamilyName: Popescu", text);
            Assert.False(narrative);
        }

        [Fact]
        public void ExportOfAnInvalidDocumentGivesNothing()
        {
            bool narrative;
            // Without a title the document is rejected, and export returns null instead of
            // throwing.
            Assert.Null(Export("reports.afm", Host.Discharge.Replace("<title>Discharge Summary</title>", string.Empty), "Summary", out narrative));
        }

        [Fact]
        public void ExportOfARenderableTemplateUsesItsSimpleTypes()
        {
            bool narrative;
            string text = Export("typed.afm", Host.Discharge, "Discharge", out narrative);

            // Data sources here are named after the template's own types, without the CdaDs_
            // prefix used by reports.afm.
            Assert.Contains("Data source Document\n  Title: Discharge Summary", text);
            Assert.Contains("Data source Patient\n  Given: Ana; Family: Popescu", text);
            Assert.False(narrative);
        }

        [Fact]
        public void PrintPreviewWithReportsShowsTheChosenOne()
        {
            string page = null;
            Dialogs dialogs = new Dialogs()
                .On<ModuleReports.ReportChoice>(f =>
                {
                    ListBox list = Host.All<ListBox>(f).Single();
                    // The module's choice lists both reports in this order. Index 1 selects
                    // Summary, then the form's only button confirms it.
                    Assert.Equal(new[] { "Patient", "Summary" }, list.Items.Cast<string>());
                    list.SelectedIndex = 1;
                    Host.All<Button>(f).Single().PerformClick();
                })
                .On<ModuleReports.RepViewer>(f => { page = Host.Page(f); f.Close(); });
            using (dialogs)
                Host.Viewer("reports.afm", Host.File(Host.Discharge)).ShowPrintPreview();

            Assert.StartsWith("Report Summary", page);
            Assert.Contains("Id: D-17; InstitutionId: H-3", page);
        }

        [Fact]
        public void PrintPreviewOfARenderableTemplateShowsTheReportWithItsSubreports()
        {
            string title = null, page = null;
            Dialogs dialogs = new Dialogs()
                .On<ReportChoice>(f => Host.All<ListView>(f).Single().Items[0].Selected = true)
                .On<ReportChoice>(f => Dialogs.Click(f, "btnOk"), f => f.Controls.Find("btnOk", true)[0].Enabled)
                .On<RepViewer>(f => { title = f.Text; page = Host.Page(f); f.Close(); });
            using (dialogs)
                Host.Viewer("typed.afm", Host.File(Host.Discharge)).ShowPrintPreview();

            // The viewer's caption is the template name without its .afm extension.
            Assert.Equal("typed", title);
            Assert.StartsWith("Report Discharge", page);
            Assert.Contains("Subreport Sections\nData source Document\n  Title: Discharge Summary\nData source Patient", page);
        }

        [Fact]
        public void ReportChoiceGivesTheReportPickedOrNothing()
        {
            // The Tag holds the report path, and SelectedReportName returns the Tag, not the item
            // text.
            ReportChoice choice = new ReportChoice(new[] { new ListViewItem("Discharge") { Tag = "Reports/Discharge.rdlc" } }.ToList());
            using (new Dialogs().On<ReportChoice>(f => Dialogs.Click(f, "btnCancel")))
                choice.ShowDialog();
            // Cancelling leaves an empty string rather than null.
            Assert.Equal(string.Empty, choice.SelectedReportName);

            bool okBeforeSelection = true;
            Dialogs dialogs = new Dialogs().On<ReportChoice>(f =>
            {
                okBeforeSelection = f.Controls.Find("btnOk", true)[0].Enabled;
                ListView list = Host.All<ListView>(f).Single();
                list.Items[0].Selected = true;
                // OnMouseDoubleClick is protected, so it is invoked by reflection to simulate a
                // double-click on the selected item. That alone confirms the choice and closes the
                // dialog.
                typeof(ListView).GetMethod("OnMouseDoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0) });
            });
            using (dialogs)
                choice.ShowDialog();

            // OK stays disabled until an item is selected.
            Assert.False(okBeforeSelection);
            Assert.Equal("Reports/Discharge.rdlc", choice.SelectedReportName);
            Assert.Equal(Resources.GetString("IDS_ChooseReport"), choice.Text);
        }

        [Theory]
        [InlineData("Exam.afm", "Exam")]
        [InlineData("Exam.AFM", "Exam.AFM")]
        [InlineData(null, "Report")]
        public void ViewerTitleDropsTheTemplateExtension(string template, string title)
        {
            Assert.Equal(title, new RepViewer(template).Text);
        }

        [Theory]
        [InlineData("Tipizate", true, "White")]
        [InlineData("Reports", true, "Black")]
        [InlineData("Reports", false, null)]
        public void PrintSetsTheColorThenOpensThePrintDialog(string folder, bool declaresColor, string color)
        {
            // The report's folder sets the colour: White under Tipizate, Black under Reports. The
            // parameter is set only when the report declares Color.
            RepViewer viewer = Viewer(folder, declaresColor);
            string page = null;
            Dialogs dialogs = new Dialogs()
                .On<RepViewer>(f => PrintButton(f).PerformClick())
                .On<Form>(f => { page = Host.Page(viewer); f.Close(); }, f => f.Text == "Print")
                .On<RepViewer>(f => f.Close());
            using (dialogs)
                viewer.ShowDialog();

            if (color == null)
                Assert.DoesNotContain("Parameter", page);
            else
                Assert.Contains("Parameter Color = " + color, page);
        }

        [Fact]
        public void PrintFailureIsShown()
        {
            RepViewer viewer = Viewer("Reports", true);
            string message = null;
            Dialogs dialogs = new Dialogs()
                .On<RepViewer>(f => PrintButton(f).PerformClick())
                .On<Form>(f => ((Button)f.AcceptButton).PerformClick(), f => f.Text == "Print")
                .On<Form>(f => { message = Host.Field<string>(f, "msgbox_text"); f.Close(); }, f => f.Text == Resources.GetString("ERR_ErrCaption"))
                .On<RepViewer>(f => f.Close());
            using (dialogs)
                viewer.ShowDialog();

            // The error box shows the resource message followed by the exception text, here raised
            // because printing found no printer.
            Assert.Equal(Resources.GetString("ERR_Print") + "No printers are installed.", message);
        }

        private static RepViewer Viewer(string folder, bool declaresColor)
        {
            // Each viewer gets its own random temporary folder containing the named subfolder,
            // because that folder name decides the colour.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), folder, "r.rdlc");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // A minimal report definition that declares the Color parameter only when asked to.
            System.IO.File.WriteAllText(path, "<Report>" + (declaresColor ? "<ReportParameters><ReportParameter Name=\"Color\" /></ReportParameters>" : string.Empty) + "</Report>");
            RepViewer viewer = new RepViewer("r");
            viewer.LocalReport.ReportPath = path;
            return viewer;
        }

        /// <summary>The Print button of the report viewer control.</summary>
        private static ToolStripItem PrintButton(Form viewer)
        {
            // Takes the only visible toolbar of the viewer and uses its first item as the Print
            // button.
            return Host.All<ToolStrip>(viewer).Single(t => t.Visible).Items[0];
        }
    }
}
