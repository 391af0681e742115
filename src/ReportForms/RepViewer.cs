/*
 * A maximized form that shows a local report, titled from the constructor argument with a trailing
 * ".afm" removed. Callers configure the report through LocalReport. On load the view is reset to
 * print layout at 100 percent, and the report runs in the current AppDomain with System.Data and
 * System.Xml trusted. The viewer's own print command is cancelled and sent to the hidden toolbar's
 * print handler. That handler sets a "Color" report parameter, then prints through
 * CustomPrintManager after its print dialog returns OK.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Reporting.WinForms;
using System.Reflection;
using System.Xml;
using System.Data;
using System.Drawing;
using MinoTia.aFine.Editors.Properties;
using MinoTia.DocumentManagement.Module;

namespace MinoTia.aFine.Editors.ReportForms
{
    public partial class RepViewer : Form
    {
        /// <summary>
        /// Compared against the upper-cased report path.
        /// </summary>
        private const string TIPIZATE = "TIPIZATE";

        #region Constructors

        public RepViewer(string title)
        {
            InitializeComponent();

            if (string.IsNullOrEmpty(title))
            {
                Text = "Report";
            }
            else
            {
                // The comparison is ordinal and case-sensitive: "Invoice.afm" becomes "Invoice",
                // while "Invoice.AFM" stays as given.
                if (title.EndsWith(".afm", StringComparison.Ordinal))
                {
                    title = title.Substring(0, title.Length - ".afm".Length);
                }
                Text = title;
            }

            // The toolbar is hidden, so its print handler is reached only through the viewer's
            // Print event.
            _toolStrip.Visible = false;

            reportViewer1.Print += reportViewer1_Print;
        }

        void reportViewer1_Print(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _tsbPrint_Click(null, null);
            // Cancelling stops the viewer's built-in printing, so only the custom path prints.
            e.Cancel = true;
        }

        internal bool TypedDocument
        {
            get
            {
                // Yields false when the viewer, its report or the report path is missing.
                if (reportViewer1 == null ||
                    reportViewer1.LocalReport == null ||
                    string.IsNullOrEmpty(reportViewer1.LocalReport.ReportPath))
                    return false;

                // Case-insensitive through ToUpperInvariant: any path containing "tipizate" in any
                // case and culture matches.
                return reportViewer1.LocalReport.ReportPath.ToUpperInvariant().Contains(TIPIZATE);
            }
        }

        private void _tsbPrint_Click(object sender, EventArgs e)
        {
            const string p_Color = "Color";
            ReportParameter p = null;

            if (TypedDocument)
            {
                // Typed documents always get "White". Other reports are set to "Black" only when
                // they declare a Color parameter, and each change is followed by Refresh before
                // printing.
                p = new ReportParameter(p_Color, "White");
                reportViewer1.LocalReport.SetParameters(new ReportParameter[] { p });
                reportViewer1.LocalReport.Refresh();
            }
            else // Reports that have a color parameter are printed in black.
            {
                if (reportViewer1.LocalReport.GetParameters().Where(a => a.Name == p_Color).Any())
                {
                    p = new ReportParameter(p_Color, "Black");
                    reportViewer1.LocalReport.SetParameters(new ReportParameter[] { p });
                    reportViewer1.LocalReport.Refresh();
                }
            }

            // The print manager is disposed whether or not printing ran. Cancelling the dialog
            // prints nothing, and print errors are shown with the resource prefix.
            using (var customPrintManager = new CustomPrintManager(reportViewer1.LocalReport))
            {
                DialogResult result = customPrintManager.PDialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    try
                    {
                        customPrintManager.Print();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(Resources.ERR_Print + ex.Message, Resources.ERR_ErrCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Lets the caller set the report path and data sources before the form is shown.
        /// </summary>
        public LocalReport LocalReport
        {
            get { return reportViewer1.LocalReport; }
        }

        #region Event Handling

        /// <summary>
        /// Load event handling
        /// </summary>
        private void RepViewer_Load(object sender, EventArgs e)
        {
            try
            {
                // Ends with print layout at 100 percent zoom, whatever the earlier zoom mode was.
                reportViewer1.Clear();
                reportViewer1.ZoomMode = ZoomMode.PageWidth;
                reportViewer1.SetDisplayMode(DisplayMode.PrintLayout);
                reportViewer1.ZoomMode = ZoomMode.Percent;
                reportViewer1.ZoomPercent = 100;

                // Add the System.Data assembly and the System.Xml assembly to
                // LocalReport's list of trusted assemblies
                reportViewer1.LocalReport.AddTrustedCodeModuleInCurrentAppDomain(Assembly.GetAssembly(typeof(DataTable)).FullName);
                // Both assemblies must be trusted before the report is executed in the current
                // AppDomain.
                reportViewer1.LocalReport.AddTrustedCodeModuleInCurrentAppDomain(Assembly.GetAssembly(typeof(XmlDocument)).FullName);

                // Execute the LocalReport in the Current AppDomain
                reportViewer1.LocalReport.ExecuteReportInCurrentAppDomain(AppDomain.CurrentDomain.Evidence);
            }
            catch (Exception ex)
            {
                // Any failure is only shown in a message box, and the form stays open.
                MessageBox.Show(ex.Message);
            }
        }

        #endregion
    }
}
