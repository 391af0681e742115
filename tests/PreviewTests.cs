/*
 * Checks the HTML preview of the CDA viewer, and the print preview window shown when the template
 * has no reports. The stylesheet tests steer XSLT selection through the shared
 * ConfigurationManager.AppSettings and a temporary Config/Xsl folder. They then rerun static
 * initializers by reflection, because the transforms are held in static state. Each of those tests
 * restores the settings and static fields and deletes the folder in finally, so later tests see
 * the normal stylesheets. Modal forms are answered by Dialogs handlers registered before the call
 * that opens them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Resources;
using System.Windows.Forms;
using System.Xml.Xsl;
using MinoTia.DocumentManagement;
using Xunit;

namespace MinoTia.aFine.Editors.Tests
{
    public class PreviewTests
    {
        [Fact]
        public void PreviewShowsTheDocumentThroughTheDefaultStylesheet()
        {
            // Host.File wraps the sample text as the document data, and the preview control
            // renders it into its private _browser.
            IPreviewControl preview = Host.Viewer("plain.afm", Host.File(Host.Discharge)).Preview;

            string html = Host.Html(Host.Field<WebBrowser>(preview.Control, "_browser"));
            Assert.Contains("<h1>Discharge Summary</h1>", html);
            Assert.Contains("Patient: Ana Popescu (12345)", html);
            Assert.Contains("<h2>Diagnosis</h2>", html);
        }

        [Fact]
        public void NoPreviewWithoutData()
        {
            // A file without data gives a null Preview rather than an empty control.
            Assert.Null(Host.Viewer("plain.afm", new MinoTia.DocumentManagement.File()).Preview);
        }

        [Fact]
        public void PrintPreviewWithoutReportsOpensTheWebView()
        {
            string html = null, title = null;
            ToolStripItem print = null;
            // Finds the toolbar by control name anywhere in the form's control tree. Single throws
            // if the name is missing or repeated.
            Func<Form, ToolStrip> bar = f => (ToolStrip)f.Controls.Find("WebBrowserBar", true).Single();
            // Records the page, the title and the first toolbar item, then closes the form so
            // ShowPrintPreview can return. The second delegate holds the handler back until the
            // second toolbar item is no longer available.
            Dialogs dialogs = new Dialogs().On<CDAWebView>(f =>
            {
                html = Host.Html(Host.Field<WebBrowser>(f, "_webBrowser"));
                title = f.Text;
                print = bar(f).Items[0];
                f.Close();
            }, f => !bar(f).Items[1].Available); // Print Preview is hidden once the application is idle.
            // The value read before and after the call must match, so opening and closing the web
            // view leaves what Host.Expanded reports unchanged.
            int expanded = Host.Expanded();
            using (dialogs)
                Host.Viewer("plain.afm", Host.File(Host.Discharge)).ShowPrintPreview();

            Assert.Equal(expanded, Host.Expanded());
            Assert.Contains("<h1>Discharge Summary</h1>", html);
            Assert.Equal(new ResourceManager("MinoTia.aFine.Editors.Properties.Resources", typeof(CDAWebView).Assembly).GetString("CDAWebView_Title"), title);
            Assert.Equal("Print", print.ToolTipText);
            // The Print item keeps its tooltip, uses image slot 1 and stays enabled.
            Assert.Equal(1, print.ImageIndex);
            Assert.True(print.Enabled);
        }

        [Theory]
        [InlineData("CDA.xsl")]
        [InlineData(null)]
        public void PreviewFallsBackToTheFirstStylesheet(string defaultXslt)
        {
            // A unique temporary root ending in a separator, because the paths below are built by
            // string concatenation.
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(root + "Config/Xsl");
            // This is the only stylesheet in the folder. Neither the configured default name nor
            // null points to it, so its output shows that selection fell back to the first file
            // found.
            System.IO.File.WriteAllText(root + "Config/Xsl/other.xsl",
                "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template match='/'><p>other <xsl:value-of select='//title' /></p></xsl:template></xsl:stylesheet>");
            // The stylesheet is chosen when the type initializes: run that again with the other root.
            FieldInfo transform = typeof(CdaHtmlViewer).GetField("_transform", BindingFlags.NonPublic | BindingFlags.Static);
            // Runs the normal initialization first, so the value saved next is the real transform
            // rather than an uninitialized null.
            RuntimeHelpers.RunClassConstructor(typeof(CdaHtmlViewer).TypeHandle);
            object original = transform.GetValue(null);
            string configured = Minotia.Configuration.ConfigurationManager.AppSettings["aFine.DefaultXSLT"];
            try
            {
                Minotia.Configuration.ConfigurationManager.AppSettings["aFine.RootDir"] = root;
                Minotia.Configuration.ConfigurationManager.AppSettings["aFine.DefaultXSLT"] = defaultXslt;
                // Clears the static field before rerunning the type initializer with the temporary
                // root and the chosen default.
                transform.SetValue(null, null);
                typeof(CdaHtmlViewer).TypeInitializer.Invoke(null, null);
                CdaHtmlViewer viewer = new CdaHtmlViewer();
                viewer.LoadContent(Host.Discharge);
                // The page has to end with the other stylesheet's paragraph, filled with the
                // document title its template selects.
                Assert.EndsWith("<p>other Discharge Summary</p>", Host.Html(Host.Field<WebBrowser>(viewer, "_browser")));
            }
            finally
            {
                // Runs even if LoadContent throws, putting back the configured default, the
                // original transform and an empty root setting.
                Minotia.Configuration.ConfigurationManager.AppSettings.Remove("aFine.RootDir");
                Minotia.Configuration.ConfigurationManager.AppSettings["aFine.DefaultXSLT"] = configured;
                transform.SetValue(null, original);
                Directory.Delete(root, true);
            }
        }

        [Theory]
        [InlineData("bad", true)] // a stylesheet that does not compile beside the default one
        [InlineData("missing", false)] // no stylesheet folder: an empty view
        [InlineData("unset", false)] // no default stylesheet setting: an empty view
        public void PrintPreviewOpensWithTheStylesheetsThatLoad(string fault, bool shown)
        {
            // This is the live shared collection, so every change below affects all readers until
            // the finally block restores it.
            NameValueCollection settings = Minotia.Configuration.ConfigurationManager.AppSettings;
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(root + "Config/Xsl");
            string configured = settings["aFine.DefaultXSLT"];
            // Keeps the current transforms dictionary so finally can put it back after the
            // initializer below has run.
            Dictionary<string, XslCompiledTransform> loaded = CDAWebView.XslTransformers;
            string html = null;
            try
            {
                // Copies the shipped default stylesheet from beside the assembly, so the bad case
                // has a valid stylesheet next to the broken file.
                System.IO.File.Copy(Path.Combine(Path.GetDirectoryName(typeof(CDAWebView).Assembly.Location), "Config/Xsl/CDA.xsl"), root + "Config/Xsl/CDA.xsl");
                System.IO.File.WriteAllText(root + "Config/Xsl/bad.xsl", "<xsl:stylesheet");
                // Each case breaks one thing. Unset clears the default setting and keeps the
                // normal root. Missing points the root at a folder that does not exist. Bad keeps
                // the temporary root holding both files.
                if (fault == "unset")
                    settings["aFine.DefaultXSLT"] = null;
                else
                    settings["aFine.RootDir"] = fault == "bad" ? root : root + "missing" + Path.DirectorySeparatorChar;
                typeof(CDAWebView).TypeInitializer.Invoke(null, null);
                // A null SelectedTransform means the view has no stylesheet and leaves html null.
                // Otherwise the browser's HTML is kept before the form is closed.
                using (new Dialogs().On<CDAWebView>(f => { html = f.SelectedTransform == null ? null : Host.Html(Host.Field<WebBrowser>(f, "_webBrowser")); f.Close(); }))
                    Host.Viewer("plain.afm", Host.File(Host.Discharge)).ShowPrintPreview();
            }
            finally
            {
                settings["aFine.DefaultXSLT"] = configured;
                settings.Remove("aFine.RootDir");
                CDAWebView.XslTransformers = loaded;
                Directory.Delete(root, true);
            }
            // Checked after cleanup: shown is true only when the window rendered the summary
            // heading.
            Assert.Equal(shown, html != null && html.Contains("<h1>Discharge Summary</h1>"));
        }
    }
}
