/*
 * Hosts a WPF formular editor inside this WinForms control through an ElementHost and exposes it
 * as a document viewer plugin. Initialize must come first, because the stored context and template
 * are handed to the editor and used to build an empty clinical document when the input is null or
 * empty. Every load discards the current editor and builds a fresh one. The async variants post
 * their work to the WinForms message loop when no WPF Application exists, or to the WPF dispatcher
 * otherwise. They report back through LoadCDACompleted and GetCDACompleted, carrying any exception
 * instead of throwing it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MinoTia.aFine.MainEditor.Editor;
using MinoTia.DocumentManagement;
using MinoTia.Plugins;
using MinoTia.Utilities;
using Microsoft.Win32;
using Application = System.Windows.Application;

namespace MinoTia.aFine.Editors
{
    public partial class FormularEditorLite : UserControl, IDocumentViewerLite, IPlugin
    {
        #region Privates
        /// <summary>
        /// Returned as PluginName.
        /// </summary>
        private const string FORMAT = "AFINEFORMULAR";
        private System.Windows.Forms.Integration.ElementHost _host;
        private aFine.MainEditor.FormularEditorLiteWindow _editor;
        private DMContext _context;
        private ITemplate _template;
        /// <summary>
        /// Copied into each new editor by CreateEditor; starts as true.
        /// </summary>
        private bool _showPatientBanner = true;

        /// <summary>
        /// Holds the string given to LoadCDAAsync until LoadCDAInternal runs on the UI thread,
        /// where a null or empty value is replaced by an empty CDA.
        /// </summary>
        private string _document = string.Empty;
        #endregion

        #region Constructor
        public FormularEditorLite()
        {
            InitializeComponent();
            AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;

            #region [+] Assembly Resolve (GUID / Version / Public Key)
            // The handler is bound to this instance, and Close removes it again.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            #endregion
        }

        #region [+] CurrentDomain_AssemblyResolve
        /// <summary>
        /// Resolves a requested assembly to an already loaded assembly with the same full name
        /// </summary>
        private System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == args.Name);
        }
        #endregion

        #endregion

        #region Private Methods
        /// <summary>
        /// Closes and disposes the editor hosted before, then hosts a new WPF editor inside an
        /// ElementHost. The banner flag is read only here, so ShowPatientBanner changes show up on
        /// the next load.
        /// </summary>
        private void CreateEditor()
        {
            // A non-null host means an earlier load happened, so the previous editor is closed and
            // its host disposed before they are replaced.
            if (_host != null)
            {
                _editor.Close();
                _host.Dispose();
            }
            // Removes the old host from the control tree and repaints before the new host is
            // added.
            Controls.Clear();
            Update();
            _host = new System.Windows.Forms.Integration.ElementHost();
            _host.Dock = DockStyle.Fill;

            _editor = new MainEditor.FormularEditorLiteWindow();
            _editor.ShowPatientBanner = _showPatientBanner;
            _host.Child = _editor;

            Controls.Add(_host);
        }
        #endregion

        #region IDocumentViewerLite Members

        /// <summary>
        /// Only stores the values; they take effect on the next load.
        /// </summary>
        public void Initialize(DMContext data, ITemplate template)
        {
            _context = data;
            _template = template;
        }

        public void Close()
        {
            // Assumes a load has already created _editor and _host.
            AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
            _editor.Close();
            _host.Dispose();
        }

        public void LoadCDA(string clinicalDocument)
        {
            // A null or empty input gets a new empty document built from the context passed to
            // Initialize.
            if (string.IsNullOrEmpty(clinicalDocument))
            {
                clinicalDocument = CreateEmptyCDA(_context);
            }

            CreateEditor();

            // The editor receives context and template before Edit gets the document.
            _editor.Initialize(_context, _template);
            _editor.Edit(clinicalDocument);
        }

        private string CreateEmptyCDA(DMContext context)
        {
            // Builds a clinical document from the context and serializes it to an XML string.
            return HL7Util.SerializeString(HL7Util.BuildClinicalDocument(context));
        }

        private void LoadCDAInternal()
        {
            // Failures while creating and filling the editor are captured and passed on, so
            // callers see them in LoadCDACompletedArgs rather than as a throw.
            Exception exception = null;

            if (string.IsNullOrEmpty(_document))
            {
                _document = CreateEmptyCDA(_context);
            }

            try
            {
                CreateEditor();

                _editor.Initialize(_context, _template);
                _editor.Edit(_document);
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            LoadCDAFinish(exception);
        }

        public void LoadCDAAsync(string clinicalDocument)
        {
            // Returns at once; the load itself runs later on the UI thread.
            _document = clinicalDocument;

            // With no WPF Application, Control.BeginInvoke posts to this control's message loop,
            // which needs the window handle. Otherwise the load is queued on the WPF dispatcher at
            // Input priority.
            if (Application.Current == null) // Check for WPF environment
                BeginInvoke(new MainEditor.VoidDelegate(LoadCDAInternal));
            else
                Application.Current.Dispatcher.BeginInvoke(new MainEditor.VoidDelegate(LoadCDAInternal), System.Windows.Threading.DispatcherPriority.Input);
        }

        protected void LoadCDAFinish(Exception ex)
        {
            // In the WinForms case this already runs on the UI thread, so the event is raised
            // directly. In the WPF case it is posted again to the dispatcher.
            if (Application.Current == null) // Check for WPF environment
            {
                if (LoadCDACompleted != null)
                    LoadCDACompleted(this, new LoadCDACompletedArgs(ex));
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new DelegateObject(() =>
                                                {
                                                    if (LoadCDACompleted != null)
                                                    {
                                                        LoadCDACompleted(this, new LoadCDACompletedArgs(ex));
                                                    }
                                                }));
            }
        }

        public event EventHandler<LoadCDACompletedArgs> LoadCDACompleted;

        /// <summary>
        /// Posts the save through the same WinForms or WPF route as LoadCDAAsync; the result
        /// arrives through GetCDACompleted.
        /// </summary>
        public void GetCDAAsync()
        {
            if (Application.Current == null) // Check for Windows Form Application
                BeginInvoke(new aFine.MainEditor.VoidDelegate(GetCDAInternal));
            else
                Application.Current.Dispatcher.BeginInvoke(new aFine.MainEditor.VoidDelegate(GetCDAInternal), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// The event is always posted back to the UI queue instead of being raised inline, so
        /// handlers run after GetCDAInternal has returned.
        /// </summary>
        private void GetCDAFinish(string result, Exception exception)
        {
            if (Application.Current == null) // Check for Windows Form Application
                BeginInvoke(new aFine.MainEditor.VoidDelegate(() =>
                {
                    if (GetCDACompleted != null)
                    {
                        GetCDACompleted(this, new GetCDACompletedArgs(result, exception));
                    }
                }));
            else
                Application.Current.Dispatcher.BeginInvoke(new aFine.MainEditor.VoidDelegate(() =>
                {
                    if (GetCDACompleted != null)
                    {
                        GetCDACompleted(this, new GetCDACompletedArgs(result, exception));
                    }
                }));
        }

        private void GetCDAInternal()
        {
            string result = null;
            Exception exception = null;

            try
            {
                // Saving only happens after validation passes. On failure, result stays null and
                // only the first validation message becomes the exception.
                if (_editor.ValidateFormular())
                {
                    _editor.SaveDocument();
                    result = _editor.Document;
                }
                else
                {
                    exception = new Exception(_editor.ValidationResult[0].Message);
                }
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            GetCDAFinish(result, exception);
        }

        /// <summary>
        /// Synchronous counterpart of GetCDAAsync. It throws with the first validation message, and
        /// exceptions from the editor propagate unchanged.
        /// </summary>
        public string GetCDA()
        {
            string cda = null;
            if (_editor.ValidateFormular())
            {
                _editor.SaveDocument();
                cda = _editor.Document;
            }
            else
            {
                throw new Exception(_editor.ValidationResult[0].Message);
            }
            return cda;
        }

        public event EventHandler<GetCDACompletedArgs> GetCDACompleted;

        public bool ShowPatientBanner
        {
            get
            {
                return _showPatientBanner;
            }
            set
            {
                _showPatientBanner = value;
            }
        }

        #endregion

        #region IPlugin Members
        /// <summary>
        /// The host embeds this control itself as the plugin's UI.
        /// </summary>
        public System.Windows.Forms.UserControl Control
        {
            get
            {
                return this;
            }
        }


        public string PluginName
        {
            get
            {
                return FORMAT;
            }
        }

        #endregion

        /// <summary>
        /// Used to post a parameterless lambda to the WPF dispatcher in LoadCDAFinish.
        /// </summary>
        public delegate void DelegateObject();
    }
}
