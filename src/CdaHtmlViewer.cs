/*
 * Preview control that renders a clinical document string as HTML in an embedded browser using a
 * single XSLT shared by all instances. The static constructor chooses that transform once per
 * process: it prefers the configured default and otherwise falls back to the first file listed.
 * LoadContent strips the namespace and encoding text, transforms the result and hands the output
 * to the browser. The control supplies no menu or toolbar, and Reload does nothing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using Minotia.Configuration;
using MinoTia.DocumentManagement;
using MinoTia.aFine.Utils;

namespace MinoTia.aFine.Editors
{
    public class CdaHtmlViewer : UserControl, IPreviewControl
    {
        #region Variables

        /// <summary>
        /// Chosen once for the process and used by every instance's LoadContent.
        /// </summary>
        private static XslCompiledTransform _transform;
        private System.ComponentModel.IContainer components;
        private WebBrowser _browser;

        #endregion Variables

        #region Constructor

        static CdaHtmlViewer()
        {
            try
            {
                var path = Util.GetPathCR("aFine.XslDir", "Xsl Directory");
                var defaultXslt = ConfigurationManager.AppSettings["aFine.DefaultXSLT"] ?? string.Empty;
                // Removes any folder and upper-cases, so "C:\Xsl\cda.xsl" becomes "CDA.XSL".
                // Without a backslash, LastIndexOf returns -1 and the whole name is kept. An unset
                // key becomes "", which matches no file.
                defaultXslt = defaultXslt.Substring(defaultXslt.LastIndexOf('\\') + 1).ToUpper();
                
                string firstXslt = null;
                foreach (var file in Directory.GetFiles(path, "*.xsl"))
                {
                    // Remembers the first file in listing order as the fallback.
                    if (string.IsNullOrEmpty(firstXslt))
                        firstXslt = file;
                    // Both sides are upper-cased, so unlike CDAWebView this match ignores case.
                    if (Path.GetFileName(file).ToUpper()!=defaultXslt)
                        continue;
                    _transform = new XslCompiledTransform();
                    _transform.Load(file);
                    break;
                }
                if (_transform==null)
                {
                    // Reached when no file name matched the configured default.
                    _transform = new XslCompiledTransform();
                    _transform.Load(firstXslt);
                }
            }
            catch (Exception ex)
            {
                // Covers a missing folder and any load failure. Both are only traced.
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }
        }

        public CdaHtmlViewer()
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region IPreviewControl Members

        public void LoadContent(string doc)
        {
            // A null or empty string leaves the page already shown in place.
            if (string.IsNullOrEmpty(doc))
                return;

            // Makes the same replacements as CDAWebView.LoadContent, so both views feed the XSLT
            // identical text.
            string document = doc.Replace("xmlns=\"urn:hl7-org:v3\"", "").Replace(" encoding=\"utf-16\"", "").Replace(" encoding=\"utf-8\"", "");

            XmlReader reader = XmlReader.Create(new StringReader(document));
            MemoryStream stream = new MemoryStream();
            try
            {
                _transform.Transform(reader, null, stream);
            }
            catch (Exception ex)
            {
                // Only the message is traced. The browser still receives whatever the stream
                // holds.
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
            // Rewinds so the browser reads from the first byte.
            if (stream.Length > 0)
                stream.Position = 0;

            _browser.DocumentStream = stream;
        }

        public Control Control
        {
            get { return this; }
        }

        public object Menu
        {
            get { return null; }
        }

        /// <summary>
        /// Does nothing. Content arrives only through LoadContent.
        /// </summary>
        public void Reload(string formName, System.Xml.Schema.XmlSchema schema, XmlDocument data, byte[] layout, byte[] document)
        {
        }

        public Control Toolbar
        {
            get { return null; }
        }

        #endregion IPreviewControl Members

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._browser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // _browser
            // 
            this._browser.Dock = System.Windows.Forms.DockStyle.Fill;
            this._browser.Location = new System.Drawing.Point(0, 0);
            this._browser.MinimumSize = new System.Drawing.Size(20, 20);
            this._browser.Name = "_browser";
            this._browser.Size = new System.Drawing.Size(584, 401);
            this._browser.TabIndex = 0;
            // 
            // CdaHtmlViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._browser);
            this.Name = "CdaHtmlViewer";
            this.Size = new System.Drawing.Size(584, 401);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
