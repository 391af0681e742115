/*
 * Renders a clinical document, passed in as bytes and decoded to text, as HTML in an embedded
 * browser by running it through an XSLT picked from a process-wide set compiled from a configured
 * folder. The constructor decodes the bytes, wires the handlers and picks the default transform.
 * The Load handler then installs the right-click menu and renders. An Application.Idle handler
 * keeps the print commands in step with whether there is a document, and that subscription is
 * removed when the form closes. Printing and preview use the browser's own dialogs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using Minotia.Configuration;
using Janus.Windows.UI.CommandBars;
using MinoTia.aFine.Utils;

namespace MinoTia.aFine.Editors
{
    public class CDAWebView : Form
    {
        #region Variables

        /// <summary>
        /// Shared by every instance and filled once by the static constructor. It is public so
        /// callers can pick an entry by file name and assign it to SelectedTransform.
        /// </summary>
        public static Dictionary<String, XslCompiledTransform> XslTransformers;
        /// <summary>
        /// The setter only stores the value. The page is not rebuilt until LoadContent runs again.
        /// </summary>
        private XslCompiledTransform _selectedTransform;
        private UIContextMenu _uiContextMenu;
        /// <summary>
        /// Decoded text kept exactly as received. Null means there is nothing to show, and
        /// printing, the context menu, the source view and rendering all check it.
        /// </summary>
        private String _doc;

        private System.ComponentModel.IContainer components;
        private WebBrowser _webBrowser;
        private ImageList _img;
        private UICommandManager _cmd;
        private UICommandBar WebBrowserBar;
        private UICommand Print2;
        private UIRebar TopRebar1;
        private UIRebar BottomRebar1;
        private UIRebar LeftRebar1;
        private UIRebar RightRebar1;
        private UICommand cmdPrintPreview1;
        private UICommand cmdPrintPreview;
        private UICommand Print1;

        /// <summary>
        /// Shown instead of the browser's own menu on right-click, and only while a document is
        /// loaded.
        /// </summary>
        public UIContextMenu UiContextMenu
        {
            get { return _uiContextMenu; }
            set { _uiContextMenu = value; }
        }

        public XslCompiledTransform SelectedTransform
        {
            get { return _selectedTransform; }
            set { _selectedTransform = value; }
        }

        #endregion Variables

        #region Constructor

        /// <summary>
        /// Every *.xsl file in the folder is compiled once per process and keyed by its file name
        /// without the folder. Keys are case-sensitive. A file that fails to load is only traced,
        /// and the files listed after it are still added.
        /// </summary>
        static CDAWebView()
        {
            XslTransformers = new Dictionary<string, XslCompiledTransform>();
            try
            {
                String path = Util.GetPathCR("aFine.XslDir", "Xsl Directory");

                foreach (string file in Directory.GetFiles(path, "*.xsl"))
                {
                    try
                    {
                        XslCompiledTransform transformer = new XslCompiledTransform();
                        transformer.Load(file);
                        string shortName = Path.GetFileName(file);
                        XslTransformers.Add(shortName, transformer);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// InitializeComponent must run first, because the browser and the Print1 and
        /// cmdPrintPreview1 commands that AddEvents hooks are created there.
        /// </summary>
        public CDAWebView(Byte[] cda)
        {
            InitializeComponent();
            _webBrowser.IsWebBrowserContextMenuEnabled = false;
            _doc = Util.GetString(cda);
            AddEvents();
            Text = Properties.Resources.CDAWebView_Title;
            // The setting is looked up exactly as written, so it must equal a file name in the
            // same case and without a folder. Otherwise, or when it is missing, SelectedTransform
            // stays null until a caller sets it.
            String defaultXslt = ConfigurationManager.AppSettings["aFine.DefaultXSLT"];
            if (defaultXslt != null && XslTransformers.ContainsKey(defaultXslt))
                SelectedTransform = XslTransformers[defaultXslt];
        }

        #endregion Constructor

        #region Events

        /// <summary>
        /// Runs each time the message loop goes idle. Print is enabled only when a document exists,
        /// and print preview is disabled and hidden in both branches.
        /// </summary>
        private void ApplicationIdle(object sender, EventArgs e)
        {
            if (_doc != null)
            {
                // The string keys must match the Key values given to the commands in
                // InitializeComponent.
                _cmd.Commands["Print"].Enabled = Janus.Windows.UI.InheritableBoolean.True;
                _cmd.Commands["cmdPrintPreview"].Enabled = Janus.Windows.UI.InheritableBoolean.False;
                _cmd.Commands["cmdPrintPreview"].Visible = Janus.Windows.UI.InheritableBoolean.False;
            }
            else
            {
                _cmd.Commands["Print"].Enabled = Janus.Windows.UI.InheritableBoolean.False;
                _cmd.Commands["cmdPrintPreview"].Enabled = Janus.Windows.UI.InheritableBoolean.False;
                _cmd.Commands["cmdPrintPreview"].Visible = Janus.Windows.UI.InheritableBoolean.False;
            }
        }

        private void AddEvents()
        {
            Print1.Click += _cmdPrint_Click;
            cmdPrintPreview1.Click += PrintPreview;
            Load += CDAWebView_Load;
            // Application.Idle is a static event, so this handler keeps the form reachable until
            // DoFormClosing detaches it.
            Application.Idle += ApplicationIdle;
            FormClosing += DoFormClosing;
        }

        private void CDAWebView_Load(object sender, EventArgs e)
        {
            // The menu is attached before rendering, so it is in place even if LoadContent throws.
            AddContextMenu();
            LoadContent();
        }

        private void DoFormClosing(object sender, FormClosingEventArgs e)
        {
            Application.Idle -= ApplicationIdle;
        }

        private void AddContextMenu()
        {
            _webBrowser.IsWebBrowserContextMenuEnabled = false;
            // The strip stays empty. It exists only so that its Opening event fires on
            // right-click.
            ContextMenuStrip menu = new ContextMenuStrip();
            _webBrowser.ContextMenuStrip = menu;
            _webBrowser.ContextMenuStrip.Opening += ContextMenuStrip_Opening;
        }

        private void ContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps the empty strip from appearing. The Janus menu opens in its place
            // only when both a document and a menu are set.
            e.Cancel = true;
            if (_doc != null && _uiContextMenu != null)
            {
                _uiContextMenu.Show();
            }
        }

        /// <summary>
        /// Writes the unmodified text to the first free DocumentN.xml in the temp folder and opens
        /// it with the shell's associated program. For example, if Document0.xml and Document1.xml
        /// exist, it writes Document2.xml.
        /// </summary>
        private void ViewSource(object sender, EventArgs e)
        {
            if (_doc == null) return;

            String path = Path.GetTempPath();
            String template = "Document";
            int i = 0;
            while (File.Exists(path + Path.DirectorySeparatorChar.ToString() + template + i + ".xml"))
                i++;
            String fileName = path + Path.DirectorySeparatorChar.ToString() + template + i + ".xml";
            FileStream fs = File.Create(fileName);
            StreamWriter sw = new StreamWriter(fs);
            sw.WriteLine(_doc);
            // Closing the writer flushes the text and also closes the underlying FileStream.
            sw.Close();

            System.Diagnostics.Process.Start(fileName);
        }

        private void PrintPreview(object sender, CommandEventArgs e)
        {
            PrintPreview();
        }

        private void _cmdPrint_Click(object sender, CommandEventArgs e)
        {
            Print();
        }

        #endregion Events

        #region Methods

        public void Print()
        {
            _webBrowser.ShowPrintDialog();
        }

        public void PrintPreview()
        {
            // The null check lets this be called even when the browser has not been created.
            if (_webBrowser != null)
                _webBrowser.ShowPrintPreviewDialog();
        }

        /// <summary>
        /// Public so that a caller who changes SelectedTransform can re-render the same document.
        /// </summary>
        public void LoadContent()
        {
            if (_doc == null || _selectedTransform == null) return;

            // The field keeps the original text. The stripping matches the preview panel: the
            // HL7 default namespace and exact-case encoding declarations are removed.
            string document = _doc.Replace("xmlns=\"urn:hl7-org:v3\"", "").Replace(" encoding=\"utf-16\"", "").Replace(" encoding=\"utf-8\"", "");

            XmlReader reader = XmlReader.Create(new StringReader(document));
            MemoryStream stream = new MemoryStream();
            // Without a SelectedTransform the view stays empty. Transform errors are not caught
            // here, so they escape the Load handler.
            _selectedTransform.Transform(reader, null, stream);
            // Rewinds so the browser reads the HTML from the start. With empty output the position
            // is already zero.
            if (stream.Length > 0)
                stream.Position = 0;

            // Each call replaces the page the browser shows with the newly transformed output.
            _webBrowser.DocumentStream = stream;
        }

        #endregion Methods

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // components owns the image list and the command manager created in
                // InitializeComponent.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CDAWebView));
            this._webBrowser = new System.Windows.Forms.WebBrowser();
            this._img = new System.Windows.Forms.ImageList(this.components);
            this._cmd = new Janus.Windows.UI.CommandBars.UICommandManager(this.components);
            this.BottomRebar1 = new Janus.Windows.UI.CommandBars.UIRebar();
            this.WebBrowserBar = new Janus.Windows.UI.CommandBars.UICommandBar();
            this.cmdPrintPreview1 = new Janus.Windows.UI.CommandBars.UICommand("cmdPrintPreview");
            this.Print2 = new Janus.Windows.UI.CommandBars.UICommand("Print");
            this.cmdPrintPreview = new Janus.Windows.UI.CommandBars.UICommand("cmdPrintPreview");
            this.LeftRebar1 = new Janus.Windows.UI.CommandBars.UIRebar();
            this.RightRebar1 = new Janus.Windows.UI.CommandBars.UIRebar();
            this.TopRebar1 = new Janus.Windows.UI.CommandBars.UIRebar();
            this.Print1 = new Janus.Windows.UI.CommandBars.UICommand("Print");
            ((System.ComponentModel.ISupportInitialize)(this._cmd)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.BottomRebar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.WebBrowserBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.LeftRebar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.RightRebar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.TopRebar1)).BeginInit();
            this.TopRebar1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _webBrowser
            // 
            this._webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this._webBrowser.IsWebBrowserContextMenuEnabled = false;
            this._webBrowser.Location = new System.Drawing.Point(0, 26);
            this._webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this._webBrowser.Name = "_webBrowser";
            this._webBrowser.Size = new System.Drawing.Size(710, 429);
            this._webBrowser.TabIndex = 0;
            // 
            // _img
            // 
            this._img.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_img.ImageStream")));
            this._img.TransparentColor = System.Drawing.Color.Transparent;
            this._img.Images.SetKeyName(0, "TLB_PrintPreview.ico");
            this._img.Images.SetKeyName(1, "TLB_Print.ico");
            // 
            // _cmd
            // 
            this._cmd.BottomRebar = this.BottomRebar1;
            this._cmd.CommandBars.AddRange(new Janus.Windows.UI.CommandBars.UICommandBar[] {
            this.WebBrowserBar});
            this._cmd.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.Print2,
            this.cmdPrintPreview});
            this._cmd.ContainerControl = this;
            this._cmd.Id = new System.Guid("7cf95d29-2e00-46e8-8aa2-cd851d5af6e4");
            this._cmd.ImageList = this._img;
            this._cmd.LeftRebar = this.LeftRebar1;
            this._cmd.RightRebar = this.RightRebar1;
            this._cmd.TopRebar = this.TopRebar1;
            // 
            // BottomRebar1
            // 
            this.BottomRebar1.CommandManager = this._cmd;
            this.BottomRebar1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BottomRebar1.Location = new System.Drawing.Point(0, 0);
            this.BottomRebar1.Name = "BottomRebar1";
            this.BottomRebar1.Size = new System.Drawing.Size(0, 0);
            this.BottomRebar1.TabIndex = 0;
            // 
            // WebBrowserBar
            // 
            this.WebBrowserBar.CommandManager = this._cmd;
            this.WebBrowserBar.Commands.AddRange(new Janus.Windows.UI.CommandBars.UICommand[] {
            this.Print1,
            this.cmdPrintPreview1});
            this.WebBrowserBar.CommandsStyle = Janus.Windows.UI.CommandBars.CommandStyle.Images;
            this.WebBrowserBar.ImageList = this._img;
            this.WebBrowserBar.Key = "WebBrowserBar";
            this.WebBrowserBar.Location = new System.Drawing.Point(0, 0);
            this.WebBrowserBar.Name = "WebBrowserBar";
            this.WebBrowserBar.RowIndex = 0;
            this.WebBrowserBar.Size = new System.Drawing.Size(67, 26);
            this.WebBrowserBar.TabIndex = 0;
            this.WebBrowserBar.Text = "WebBrowserBar";
            // 
            // cmdPrintPreview1
            // 
            this.cmdPrintPreview1.Key = "cmdPrintPreview";
            this.cmdPrintPreview1.Name = "cmdPrintPreview1";
            // 
            // Print2
            // 
            this.Print2.ImageIndex = 1;
            this.Print2.Key = "Print";
            this.Print2.Name = "Print2";
            this.Print2.SelectedImageIndex = 1;
            this.Print2.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftP;
            this.Print2.Text = "Print";
            this.Print2.ToolTipText = "Print";
            // 
            // cmdPrintPreview
            // 
            this.cmdPrintPreview.ImageIndex = 0;
            this.cmdPrintPreview.Key = "cmdPrintPreview";
            this.cmdPrintPreview.Name = "cmdPrintPreview";
            this.cmdPrintPreview.SelectedImageIndex = 0;
            this.cmdPrintPreview.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
            this.cmdPrintPreview.Text = "Print Preview";
            this.cmdPrintPreview.ToolTipText = "Print Preview";
            // 
            // LeftRebar1
            // 
            this.LeftRebar1.CommandManager = this._cmd;
            this.LeftRebar1.Dock = System.Windows.Forms.DockStyle.Left;
            this.LeftRebar1.Location = new System.Drawing.Point(0, 0);
            this.LeftRebar1.Name = "LeftRebar1";
            this.LeftRebar1.Size = new System.Drawing.Size(0, 0);
            this.LeftRebar1.TabIndex = 0;
            // 
            // RightRebar1
            // 
            this.RightRebar1.CommandManager = this._cmd;
            this.RightRebar1.Dock = System.Windows.Forms.DockStyle.Right;
            this.RightRebar1.Location = new System.Drawing.Point(0, 0);
            this.RightRebar1.Name = "RightRebar1";
            this.RightRebar1.Size = new System.Drawing.Size(0, 0);
            this.RightRebar1.TabIndex = 0;
            // 
            // TopRebar1
            // 
            this.TopRebar1.CommandBars.AddRange(new Janus.Windows.UI.CommandBars.UICommandBar[] {
            this.WebBrowserBar});
            this.TopRebar1.CommandManager = this._cmd;
            this.TopRebar1.Controls.Add(this.WebBrowserBar);
            this.TopRebar1.Dock = System.Windows.Forms.DockStyle.Top;
            this.TopRebar1.Location = new System.Drawing.Point(0, 0);
            this.TopRebar1.Name = "TopRebar1";
            this.TopRebar1.Size = new System.Drawing.Size(710, 26);
            this.TopRebar1.TabIndex = 1;
            // 
            // Print1
            // 
            this.Print1.Key = "Print";
            this.Print1.Name = "Print1";
            // 
            // CDAWebView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(710, 455);
            this.Controls.Add(this._webBrowser);
            this.Controls.Add(this.TopRebar1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CDAWebView";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "View Clinical Document";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            ((System.ComponentModel.ISupportInitialize)(this._cmd)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.BottomRebar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.WebBrowserBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.LeftRebar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.RightRebar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.TopRebar1)).EndInit();
            this.TopRebar1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
