using System;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using MinoTia.aFine.Utils;
using MinoTia.DocumentManagement;
using Xunit;

namespace MinoTia.aFine.Editors.Tests
{
    public class PreviewTests
    {
        [Fact]
        public void PreviewShowsTheDocumentThroughTheDefaultStylesheet()
        {
            IPreviewControl preview = Host.Viewer("plain.afm", Host.File(Host.Discharge)).Preview;

            string html = Host.Html(Host.Field<WebBrowser>(preview.Control, "_browser"));
            Assert.Contains("<h1>Discharge Summary</h1>", html);
            Assert.Contains("Patient: Ana Popescu (12345)", html);
            Assert.Contains("<h2>Diagnosis</h2>", html);
        }

        [Fact]
        public void NoPreviewWithoutData()
        {
            Assert.Null(Host.Viewer("plain.afm", new MinoTia.DocumentManagement.File()).Preview);
        }

        [Fact]
        public void PrintPreviewWithoutReportsOpensTheWebView()
        {
            string html = null, title = null;
            ToolStripItem print = null;
            Func<Form, ToolStrip> bar = f => (ToolStrip)f.Controls.Find("WebBrowserBar", true).Single();
            Dialogs dialogs = new Dialogs().On<CDAWebView>(f =>
            {
                html = Host.Html(Host.Field<WebBrowser>(f, "_webBrowser"));
                title = f.Text;
                print = bar(f).Items[0];
                f.Close();
            }, f => !bar(f).Items[1].Available); // Print Preview is hidden once the application is idle.
            using (dialogs)
                Host.Viewer("plain.afm", Host.File(Host.Discharge)).ShowPrintPreview();

            Assert.Contains("<h1>Discharge Summary</h1>", html);
            Assert.Equal(new ResourceManager("MinoTia.aFine.Editors.Properties.Resources", typeof(CDAWebView).Assembly).GetString("CDAWebView_Title"), title);
            Assert.Equal("Print", print.ToolTipText);
            Assert.Equal(1, print.ImageIndex);
            Assert.True(print.Enabled);
        }

        [Fact]
        public void PreviewFallsBackToTheFirstStylesheet()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(root + "Config/Xsl");
            System.IO.File.WriteAllText(root + "Config/Xsl/other.xsl",
                "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template match='/'><p>other <xsl:value-of select='//title' /></p></xsl:template></xsl:stylesheet>");
            AppDomain domain = AppDomain.CreateDomain("fallback", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("root", root);
                domain.DoCallBack(LoadPreviewFromRoot);
                Assert.EndsWith("<p>other Discharge Summary</p>", (string)domain.GetData("html"));
            }
            finally
            {
                AppDomain.Unload(domain);
                Directory.Delete(root, true);
            }
        }

        /// <summary>Runs in a new domain, where the preview chooses its stylesheet afresh.</summary>
        private static void LoadPreviewFromRoot()
        {
            Util.GetPathCR("aFine.XslDir", "Xsl Directory");
            Minotia.Configuration.ConfigurationManager.AppSettings["aFine.RootDir"] = (string)AppDomain.CurrentDomain.GetData("root");
            CdaHtmlViewer viewer = new CdaHtmlViewer();
            viewer.LoadContent(Host.Discharge);
            AppDomain.CurrentDomain.SetData("html", Host.Html(Host.Field<WebBrowser>(viewer, "_browser")));
        }
    }
}
