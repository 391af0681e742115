/*
 * Edits, previews and exports CDA clinical documents that are built from form templates, acting as
 * a document viewer plugin. Initialize stores the template, file and context. Open or New then
 * load the document text and run EditDocument, which builds a fresh FormularPackage, runs a
 * FormularEditorHost session and writes changed text back into the file. ShowPrintPreview and
 * ExportPrintPreview each build their own package, expand it and load its dependencies. They
 * render the document through the template's RDLC reports or, when there are none, as HTML. Each
 * of these operations registers an assembly resolver while it runs and disposes the package when
 * it ends, so _templatePackage is set only during one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MinoTia.DocumentManagement;
using MinoTia.aFine.Templates;
using System.Windows;
using System.Windows.Forms;
using MinoTia.aFine.MainEditor;
using System.Drawing;
using MinoTia.Utilities;
using MinoTia.HL7.CDA;
using MinoTia.HL7.ITS;
using Microsoft.Reporting.WinForms;
using MinoTia.DocumentManagement.Common.util;
using MinoTia.DocumentManagement.Common.CDA_Reports.DataSet;
using MinoTia.DocumentManagement.Common.CDA_Reports;
using MinoTia.DocumentManagement.Module.CDA_Reports;
using MinoTia.Plugins;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using MinoTia.aFine.Utils;
using System.Configuration;
using System.Xml.Xsl;
using System.Diagnostics;
using System.Threading;
using MinoTia.aFine.CDATranslator;
using System.Reflection;
using MinoTia.aFine.Editors.ReportForms;
using System.Drawing.Printing;

namespace MinoTia.aFine.Editors
{
    /// <summary>
    /// Document viewer and plugin for form-based CDA documents. One instance holds a single
    /// template, file and context, and reuses them across edit, preview and export calls.
    /// </summary>
    [Serializable]
    public class FormularEditor : IDocumentViewer, IPlugin
    {
        /// <summary>
        /// Class code stamped on files created here and matched by CanHandleFile. PluginName also
        /// returns it.
        /// </summary>
        private const string FORMAT = "AFINEFORMULAR";

        private ITemplate _template = null;
        private IFile _file = null;
        private DMContext _context = null;
        /// <summary>
        /// Document text at the start of the current edit session. EditDocument compares the edited
        /// text against it to decide whether the file data changes and whether the session counts
        /// as dirty.
        /// </summary>
        private string _documentString = string.Empty;
        private string _filterPattern = "*.dfm";
        private string _templateFilterPattern = "*.afm";
        /// <summary>
        /// Copied onto each package just before the package is disposed.
        /// </summary>
        private bool _performCleanUp = true;

        /// <summary>
        /// Holds a package only while an edit, preview or export runs. Each of those operations
        /// creates the package through InternalInitialize and sets the field back to null in its
        /// finally block.
        /// </summary>
        private TemplatePackage _templatePackage = null;
        private CdaHtmlViewer _previewControl = null;
        private RuntimeMode _runtimeMode;
        /// <summary>
        /// Compiled stylesheet cache, filled lazily by the Transform property.
        /// </summary>
        private XslCompiledTransform _transform = null;

        public FormularEditor()
        {
         
        }
        
        /// <summary>
        /// Satisfies a failed assembly load by returning an already loaded assembly whose full name
        /// equals the requested name exactly. It returns null when there is no match, so the
        /// runtime still reports the failure.
        /// </summary>
        Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
           
            return AppDomain.CurrentDomain.GetAssemblies()
                 .FirstOrDefault(a => a.FullName == args.Name);
          
        }


        /// <summary>
        /// Null when no package exists or when the package is not a FormularPackage.
        /// </summary>
        internal FormularPackage TemplatePackage
        {
            get
            {
                return _templatePackage as FormularPackage;
            }
        }

        public ITemplate Template
        {
            get
            {
                return _template;
            }
            set
            {
                _template = value;
            }
        }
        

        public bool AllowAttach
        {
            get
            {
                return false;
            }
        }

        public bool AllowNew
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Raw bytes and a file name are never accepted. Only IFile instances are recognised,
        /// through the overload below.
        /// </summary>
        public bool CanHandleFile(string fileName, byte[] data)
        {
            return false;
        }

        /// <summary>
        /// Accepts files carrying this plugin's class code. It also accepts files with no format
        /// code whose name ends in .dfm in any letter case, e.g. "Report.DFM".
        /// </summary>
        public bool CanHandleFile(IFile file)
        {
            if (file.ClassCode == FORMAT)
            {
                return true;
            }
            else  if (string.IsNullOrEmpty(file.FormatCode) && file.Name.ToLower().EndsWith(".dfm"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the metadata from the decoded text and then overwrites Data, Size and Name. The
        /// name given here therefore replaces any name CreateFile derived from the document title.
        /// </summary>
        public IFile CreateFile(byte[] data, string name)
        {
            IFile file = CreateFile(ConvertUtil.GetString(data));
            file.Data = data;
            file.Size = data.Length;
            file.Name = name;
            return file;
        }

        public string DisplayName
        {
            get
            {
                return Properties.Resources.DocumentViewerDisplayName;
            }
        }

        public string FilterPattern
        {
            get
            {
                return _filterPattern;
            }
            set
            {
                _filterPattern = value;
            }
        }

        public IFile GetFile()
        {
            return _file;
        }


        public Icon GetIcon(IFile file)
        {
            return Icon;
        }

        public Icon Icon
        {
            get
            {
                return Properties.Resources.aFineDocument;
            }
        }

        /// <summary>
        /// Only stores the arguments. No package is built until an edit, preview or export runs.
        /// </summary>
        public void Initialize(ITemplate template, IFile file, DMContext data)
        {
            _template = template;
            _file = file;
            _context = data;
        }

        /// <summary>
        /// Creates a new package on every call, replacing the field. Callers dispose it in their
        /// finally blocks.
        /// </summary>
        private void InternalInitialize(ITemplate template)
        {
            _templatePackage = new FormularPackage();
            _templatePackage.Initialize(template);
        }

        public RuntimeMode Mode
        {
            set
            {
                _runtimeMode = value;
            }
            get
            {
                return _runtimeMode;
            }
        }

        public bool PerformCleanUp
        {
            get
            {
                return _performCleanUp;
            }
            set
            {
                _performCleanUp = value;
            }
        }

        #region Method New, Open, Edit

        /// <summary>
        /// Runs one modal edit session and stores the result in _file. If the user asked to print,
        /// it shows the preview and then calls itself to reopen the editor on the saved text. This
        /// repeats until a session ends without a print request.
        /// </summary>
        private void EditDocument()
        {

            // Removing before adding keeps the resolver registered exactly once, even if an
            // earlier call left it attached.
            AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            bool printable = false;
            string newDocument = null;

            SplashScreenForm splashScreen = new SplashScreenForm();

            try
            {
                splashScreen.ShowSplashScreen();

                // Every session gets a fresh package, because the finally block below disposes it.
                InternalInitialize(_template);


                using (FormularEditorHost editorHost = new FormularEditorHost())
                {
                    editorHost.Mode = Mode;
                    editorHost.TemplatePackage = _templatePackage;
                    // The cleanup flag is set on the package before the host uses it.
                    _templatePackage.PerfomCleanUp = PerformCleanUp;
                    editorHost.Context = _context;
                    editorHost.Document = _documentString;
                    editorHost.Edit();
                    // Both results are read before CleanResources, while the host is still live.
                    printable = editorHost.ShouldPrint;
                    newDocument = editorHost.Document;
                    editorHost.CleanResources();

                }


                // A new document has no file yet, so one is created with metadata taken from the
                // edited CDA text.
                if (_file == null)
                {
                    _file = CreateFile(newDocument);
                }

                bool isDirty = false;

                byte[] newDocumentByteArray = ConvertUtil.GetBytes(newDocument);
                // A file without data (a new document) takes the edited text even when unchanged.
                if (_file.Data == null)
                {
                    _file.Data = newDocumentByteArray;
                }
                // Otherwise data is replaced only when the edited text differs from the text the
                // session started with. isDirty reports exactly that.
                if (!newDocument.Equals(_documentString))
                {
                    isDirty = true;
                    _file.Data = newDocumentByteArray;
                }

                // The discard notification is raised only when the session ended without a print
                // request. A print request leads back into another session below.
                if (!printable && _viewerDiscarded != null)
                {
                    
                    _viewerDiscarded(this, new ViewerDiscardedEventArgs(isDirty));
                                       
                }
            }
            catch (Exception ex)
            {
                // Collects the outer message, each inner exception's message and the outer stack
                // trace. By the time the box is shown, ex refers to the innermost exception, so
                // that exception supplies the first argument.
                StringBuilder b = new StringBuilder();
                string outerStackTrace = ex.StackTrace;
                b.Append(ex.Message);
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    b.AppendLine(ex.Message);
                }
                b.AppendLine(outerStackTrace);
                ErrorMessageBox.Show(ex.Message, b.ToString(), ex.StackTrace);
            }
            finally
            {
                splashScreen.CloseSplashScreen();
              
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
                // Disposal runs even when editing failed. Afterwards _templatePackage is null, so
                // GetReportList returns null until another operation starts.
                _templatePackage.Dispose();
                _templatePackage = null;
            }

            if (printable)
            {

                // The next session starts from the saved data, so an unchanged reopen is not
                // counted as dirty.
                _documentString = ConvertUtil.GetString(_file.Data);
                ShowPrintPreview();
                EditDocument();
            }

        }

        /// <summary>
        /// Writes the host's current text into the file before previewing, so the preview shows
        /// unsaved edits. Requires _file to be set.
        /// </summary>
        private void editorHost_PrintPreviewClicked(FormularEditorHost editorHost)
        {
            string newDocument = editorHost.Document;
            byte[] newDocumentByteArray = ConvertUtil.GetBytes(newDocument);
            _file.Data = newDocumentByteArray;
            ShowPrintPreview();
        }

        /// <summary>
        /// Requires _file with data. Loads its text as the session baseline.
        /// </summary>
        public void Open()
        {
            try
            {
                _documentString = ConvertUtil.GetString(_file.Data);
                EditDocument();  
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Without file data, a new CDA document is built from the context and serialised to become
        /// the starting text. Otherwise the existing file text is used.
        /// </summary>
        public void New()
        {
            try
            {
                ClinicalDocument cdaDocument = null;
                if (_file == null || _file.Data == null)
                {
                    cdaDocument = HL7Util.BuildClinicalDocument(_context);
                    _documentString = HL7Util.SerializeString(cdaDocument);
                }
                else
                {
                    _documentString = ConvertUtil.GetString(_file.Data);
                    cdaDocument = HL7Util.DeserializeString<ClinicalDocument>(_documentString);
                }
                EditDocument();
            }
            catch (Exception ex)
            {
                ErrorMessageBox.Show(ex.Message, ex.Message, ex.StackTrace);
            }
        }

        #endregion

        #region Method Preview, Print, ShowPrintPreview

        /// <summary>
        /// The viewer control is created once and reused. It returns null while there is no file
        /// data, and otherwise reloads the control with the current file text on every read.
        /// </summary>
        public IPreviewControl Preview
        {
            get
            {
                if (_previewControl == null)
                {
                    _previewControl = new CdaHtmlViewer();
                }
                if (_file == null || _file.Data == null)
                {
                    return null;
                }
                _previewControl.LoadContent(ConvertUtil.GetString(_file.Data));
                return _previewControl;
            }
        }

        public void Print(int copies)
        {

           
        }

        #endregion
        

        /// <summary>
        /// Renders the current file for export. With no report in the template, it returns UTF-8
        /// HTML from the stylesheet and sets narativGenerated to true. Otherwise it renders the
        /// named report, or the first one when no name is given, and sets the flag to false.
        /// </summary>
        public byte[] ExportPrintPreview(RenderFormat renderFormat, string reportName, out bool narativGenerated)
        {
           
            try
            {
                #region Time out

                System.Diagnostics.Stopwatch LapBuilding = new System.Diagnostics.Stopwatch();
                LapBuilding.Start();

                #endregion
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

                // A package built here is expanded and its dependencies loaded before its report
                // list and paths are read.
                InternalInitialize(_template);
                TemplatePackage.Expand();
                TemplatePackage.LoadDependencies();
                

                List<string> reportList = GetReportList();
                if (reportList == null || reportList.Count == 0)
                {
                    string documentString = GetHTMLFromDocument(ConvertUtil.GetString(_file.Data));
                    byte[] returnResult = System.Text.Encoding.UTF8.GetBytes(documentString);
                     
                    #region Time out

                    LapBuilding.Stop();

                    #endregion

                    narativGenerated = true;
                    return returnResult;

                }

                if (string.IsNullOrEmpty(reportName))
                {
                    reportName= reportList[0];
                }

                string cdaStr = ConvertUtil.GetString(_file.Data);
                byte[] reportResult = null;
                // Templates whose package cannot render go through the generic LocalReport path.
                // Those that can render are first translated into the template's own object types,
                // and the package renders them.
                if (!TemplatePackage.CanRender)
                {
                    reportResult = GetDataFromDocument(cdaStr, TemplatePackage.ReportPath + System.IO.Path.DirectorySeparatorChar + reportName + ".rdlc", renderFormat.ToString());

                }
                else
                {
                    List<object> simpTypes = TranslatorCDAToSimp.GenerateObjectsList(cdaStr, TemplatePackage.SimpTypes, false);
                    reportResult = TemplatePackage.Render(renderFormat, TemplatePackage.ReportPath + System.IO.Path.DirectorySeparatorChar + reportName + ".rdlc", simpTypes);
                }

                #region Time out

                LapBuilding.Stop();

                #endregion

                narativGenerated = false;
                return reportResult;
            }
            catch (System.Exception)
            {

                throw;
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;             
                // The cleanup flag is applied right before disposal, so the current PerformCleanUp
                // value decides how the package cleans up.
                _templatePackage.PerfomCleanUp = PerformCleanUp;
                _templatePackage.Dispose();
                _templatePackage = null;
            }
        }

        /// <summary>
        /// Returns null for empty CDA text, for a document that fails CDA validation, and for any
        /// exception during rendering. With no report path, it returns UTF-8 HTML from the
        /// stylesheet instead.
        /// </summary>
        private byte[] GetDataFromDocument(string cdaStr, string reportPath, string format)
        {
            if (string.IsNullOrEmpty(cdaStr))
            {
                return null;
            }
             
            if (string.IsNullOrEmpty(reportPath))
            {
                string documentString = GetHTMLFromDocument(cdaStr);
                byte[] returnResult = System.Text.Encoding.UTF8.GetBytes(documentString);
                return returnResult;
            }


            LocalReport report = new LocalReport();

            try
            {
                report.ReportPath = reportPath;
                // The report's own data source names decide which tables of the translated data
                // set are bound.
                IList<string> dataSources = report.GetDataSourceNames();
                IEnumerator<string> enumerator = dataSources.GetEnumerator();

                string messages;
                if (!CDAValidator.ValidateCDA(cdaStr, out messages))
                    return null;

                ClinicalDocument clinicalDocument = null;
                XmlSerializer deserializer = new XmlSerializer(typeof(ClinicalDocument));
                using (MemoryStream stream = new MemoryStream(new UTF8Encoding().GetBytes(cdaStr)))
                    clinicalDocument = (ClinicalDocument)deserializer.Deserialize(stream);

                CdaDs reportDS = new Translator().Translate(clinicalDocument);

                string dataSourceName;
                ReportDataSource dataSource;
                while (enumerator.MoveNext())
                {
                    // A data source name such as "CdaDs_Patient" supplies its second
                    // underscore-separated segment, "Patient", as the name passed to
                    // Util.GetProperty on the translated data set. A name without an underscore
                    // throws, which leads to the null return below.
                    dataSourceName = enumerator.Current.Split('_')[1];
                    dataSource = new ReportDataSource(enumerator.Current, Util.GetProperty(reportDS, dataSourceName));

                    report.DataSources.Add(dataSource);
                }

                string mimeType = string.Empty;
                string encoding = string.Empty;
                string extension = string.Empty;
                Warning[] warnings = null;
                string[] streamIds = null;

                // The format string is upper-cased before it is passed to Render, e.g. "Pdf"
                // becomes "PDF".
                byte[] renderBytes = report.Render(format.ToUpper(), null, out encoding, out mimeType, out extension, out streamIds, out warnings);

                return renderBytes;

            }
            catch (System.Exception)
            {
                
                return null;
            }
            finally
            {
                report.Dispose();
            }
            

        }

        #region Transformation

        /// <summary>
        /// The stylesheet is loaded on first use from the CDAXSLSubPath app setting and, once it
        /// has loaded, cached for the lifetime of this instance.
        /// </summary>
        private XslCompiledTransform Transform
        {
            get
            {
                // When the app setting is missing or the file fails to load, Load throws before
                // the field is set, so the next access tries again.
                if (_transform == null)
                {
                    string transFormPath = ConfigurationManager.AppSettings["CDAXSLSubPath"];
                    XslCompiledTransform transform = new XslCompiledTransform();
                    transform.Load(transFormPath);
                    _transform = transform;
                }
                return _transform;
            }
        }

        /// <summary>
        /// Returns the HTML produced by the stylesheet, or an empty string for empty input.
        /// </summary>
        internal string GetHTMLFromDocument(string document)
        {
            if (string.IsNullOrEmpty(document))
            {
                return string.Empty;
            }
            string result = string.Empty;
            
            // Removes the default HL7 namespace declaration and the utf-16 and utf-8 encoding
            // attributes from the text before parsing.
            string sDocument = document.Replace("xmlns=\"urn:hl7-org:v3\"", "").Replace(" encoding=\"utf-16\"", "").Replace(" encoding=\"utf-8\"", "");

             XmlReader reader = System.Xml.XmlReader.Create(new StringReader(sDocument));
            using (MemoryStream outputStream = new MemoryStream())
            {
                // A failed transform is swallowed. Whatever was written to the stream, possibly
                // nothing, is still returned.
                try
                {
                    Transform.Transform(reader, null, outputStream);
                }
                catch (System.Exception)
                {
                }
                if (outputStream.Length > 0)
                {
                    // Rewinds the stream so the reader starts at the beginning of the output.
                    outputStream.Position = 0;
                }
                using (StreamReader ss = new StreamReader(outputStream))
                {
                    result = ss.ReadToEnd();
                }
            }
                
          
            return result;
        }
        #endregion


       
        /// <summary>
        /// Shows the current file modally, either through report viewers or, when the template has
        /// no reports, as a CDA web view. Errors appear in an error box, and the package is always
        /// disposed afterwards.
        /// </summary>
        public void ShowPrintPreview()
        {
            SplashScreenForm splashScreen = new SplashScreenForm();
           

            try
            {
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                
                splashScreen.ShowSplashScreen(false);
             
                 InternalInitialize(_template);
                TemplatePackage.Expand();
                TemplatePackage.LoadDependencies();


                // Packages that cannot render use the shared CDA report viewers on the
                // deserialised document. A single report opens directly; several are offered in a
                // choice dialog.
                if (!TemplatePackage.CanRender)
                {
                    ClinicalDocument cda = HL7Util.DeserializeString<ClinicalDocument>(ConvertUtil.GetString(_file.Data));

                    List<string> reportList = GetReportList();
                    if (reportList == null || reportList.Count == 0)
                    {
                        CDAWebView web = new CDAWebView(_file.Data);
                        web.ShowDialog();
                    }
                    else
                    {
                        // Builds one path entry per report name, all equal to the package's report
                        // folder.
                        List<string> reportPath = GetReportPathList(reportList.Count);

                        if (reportList.Count == 1)
                        {
                            
                            MinoTia.DocumentManagement.Module.CDA_Reports.RepViewer reportViewer = new MinoTia.DocumentManagement.Module.CDA_Reports.RepViewer(cda, reportList[0], reportPath[0]);
                            reportViewer.ShowDialog();
                        }
                        else
                        {
                            MinoTia.DocumentManagement.Module.CDA_Reports.ReportChoice reportChoice = new MinoTia.DocumentManagement.Module.CDA_Reports.ReportChoice(cda, reportList, reportPath, true);
                            reportChoice.ShowDialog();
                        }
                    }
                }
                else
                {
                    
                   
                    List<string> repNameList = GetReportList();

                    // The return still passes through the finally block, so the package is
                    // disposed.
                    if (repNameList == null || repNameList.Count == 0)
                    {
                        CDAWebView web = new CDAWebView(_file.Data);
                        web.ShowDialog();              
                        return;

                    }

                    string cdaString = ConvertUtil.GetString(_file.Data);
                    // The CDA text is translated into the package's object types once, and every
                    // report choice uses the result.
                    List<object> simpTypes = TranslatorCDAToSimp.GenerateObjectsList(cdaString, TemplatePackage.SimpTypes, false);

                
                    string rdlPath = null;
                    if (repNameList.Count == 1)
                    {
                        rdlPath = TemplatePackage.ReportPath + System.IO.Path.DirectorySeparatorChar
                            + repNameList[0]
                            + ".rdlc";
                    }
                    else
                    {

                        // Each list item shows the report name, and its tag holds the full .rdlc
                        // path that the choice dialog returns.
                        List<ListViewItem> reportList = new List<ListViewItem>();
                        foreach (string rep in repNameList)
                        {
                            ListViewItem item = new ListViewItem();
                            item.Tag = TemplatePackage.ReportPath + System.IO.Path.DirectorySeparatorChar + rep + ".rdlc";
                            item.Text = rep;
                            reportList.Add(item);
                        }
                        ReportForms.ReportChoice choice = new ReportForms.ReportChoice(reportList);
                        choice.ShowDialog();
                        rdlPath = choice.SelectedReportName;

                        // Cancelling the choice leaves no path, so no viewer is opened.
                        if (string.IsNullOrEmpty(rdlPath))
                        {
                           
                            return;
                        }                      
                                
                    }

      
                    ReportForms.RepViewer reportViewer = new ReportForms.RepViewer(Template.Name);
                    // The package fills the viewer's local report and returns the data sources.
                    // The handler below hands the same set to every subreport.
                    ReportDataSourceCollection ds = TemplatePackage.BuildReport(rdlPath, simpTypes, reportViewer.LocalReport);
                    reportViewer.LocalReport.SubreportProcessing += delegate(object sender2, SubreportProcessingEventArgs e)
                    {
                        // Clearing first means each subreport sees only this collection.
                        e.DataSources.Clear();

                        foreach (ReportDataSource rds in ds)
                        {
                            e.DataSources.Add(rds);
                        }
                    };
          
                    reportViewer.ShowDialog();
                }
            }
            catch (Exception e)
            {
                ErrorMessageBox.Show(e.Message, e.Message, e.StackTrace);
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;
                splashScreen.CloseSplashScreen();
                if (_templatePackage != null)
                {
                    _templatePackage.PerfomCleanUp = PerformCleanUp;
                    _templatePackage.Dispose();
                    _templatePackage = null;
                }
            }
        }

        /// <summary>
        /// Returns null before InternalInitialize has run and after an edit, preview or export has
        /// disposed the package.
        /// </summary>
        private List<string> GetReportList(){
            FormularPackage package = _templatePackage as FormularPackage;
            if (package == null)
            {
                return null;
            }
            return package.ReportFiles;
        }
        /// <summary>
        /// Returns a list of the given length in which every entry is the package's report folder,
        /// e.g. length 3 gives three copies of the same path. Returns null when no package exists.
        /// </summary>
        private List<string> GetReportPathList(int length)
        {
            FormularPackage package = _templatePackage as FormularPackage;
            if (package == null)
            {
                return null;
            }
            List<string> result = new List<string>();
            string path = package.ReportPath;
            for (int i = 0; i < length; i++)
            {
                result.Add(path);
            }
            return result;
        }


        #region Sign
        /// <summary>
        /// Signing always reports success without changing anything.
        /// </summary>
        public bool Sign()
        {
            return true;
        }
       #endregion



       
        public string TemplateFilterPattern
        {
            get
            {
                return _templateFilterPattern;
            }
        }

        public IDocumentViewerLite CreateNewDocumentViewerLite()
        {
            return new FormularEditorLite();
        }

        #region Event ViewerDiscarded
        /// <summary>
        /// Backing delegate for ViewerDiscarded. EditDocument invokes it with the session's dirty
        /// flag.
        /// </summary>
        ViewerDiscardedEventHandler _viewerDiscarded = null;
        public event ViewerDiscardedEventHandler ViewerDiscarded
        {
            // Combines the new handler with the current delegate and swaps it in only if the field
            // has not changed meanwhile. Otherwise it retries with the newly seen value, so
            // concurrent subscriptions are not lost.
            add
            {
                ViewerDiscardedEventHandler eventHandler, prevHandler;
                eventHandler = _viewerDiscarded;
                do
                {
                    prevHandler = eventHandler;
                    ViewerDiscardedEventHandler newHandler = (ViewerDiscardedEventHandler)Delegate.Combine(eventHandler, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<ViewerDiscardedEventHandler>(ref _viewerDiscarded, newHandler, eventHandler);
                } while (eventHandler != prevHandler);
            }
            // Same compare-and-swap loop as add, removing the handler instead of combining it.
            remove
            {
                ViewerDiscardedEventHandler eventHandler, prevHandler;
                eventHandler = _viewerDiscarded;
                do
                {
                    prevHandler = eventHandler;
                    ViewerDiscardedEventHandler newHandler = (ViewerDiscardedEventHandler)Delegate.Remove(eventHandler, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<ViewerDiscardedEventHandler>(ref _viewerDiscarded, newHandler, eventHandler);
                } while (eventHandler != prevHandler);
            }
        }
        #endregion
        public string PluginName
        {
            get
            {
                return FORMAT;
            }
        }

        /// <summary>
        /// Builds a new file and fills its sharing metadata from the CDA document: type,
        /// confidentiality, facility, service time, encounter, patient, author and institution.
        /// </summary>
        private IFile CreateFile(string document)
        {
            ClinicalDocument cdaDocument = HL7Util.DeserializeString<ClinicalDocument>(document);
            IFile file = new MinoTia.DocumentManagement.File();
            file.ClassCode = FORMAT;
            if (_template != null)
            {
                file.TemplateId = _template.Id;
            }
            file.MimeType = "text/xml";
            file.ItemType = "CDA";
            file.Properties["typeCode"] = HL7Util.BuildCV(HL7Util.GetCode(Requirement.Mandatory, cdaDocument));
            file.Properties["confidentialityCode"] = HL7Util.BuildCV(HL7Util.GetConfidentialityCode(Requirement.Mandatory, cdaDocument));
            file.Properties["practiceSettingCode"] = HL7Util.BuildCV("HOSP", "2.16.840.1.113883.5.111");

            // When the document has no facility code, a fixed code and code system are used
            // instead.
            CV facilityTypeCode = HL7Util.BuildCV(HL7Util.GetHealthCareFacilityCode(Requirement.Mandatory, cdaDocument));
            if (facilityTypeCode == null)
            {
                facilityTypeCode = new CV();
            }
            if (facilityTypeCode.code == null)
            {
                facilityTypeCode.code = "HOSP";
                facilityTypeCode.codeSystem = "2.16.840.1.113883.5.111";
            }
            file.Properties["healthCareFacilityTypeCode"] = facilityTypeCode;

            // The encounter time is cloned so that filling in defaults does not alter the
            // document. A missing start time becomes the current time before EnsureConsistency
            // runs.
            IVL_TS serviceTime = HL7Util.XmlClone<IVL_TS>(HL7Util.GetEncompassingEncounterTime(Requirement.Optional, cdaDocument));
            if (serviceTime == null)
            {
                serviceTime = new IVL_TS();
            }
            if (!serviceTime.DateStart.HasValue)
            {
                serviceTime.DateStart = DateTime.Now;
            }
            HL7Util.EnsureConsistency(ref serviceTime);
            file.Properties["serviceTime"] = serviceTime;

            file.Properties["serviceId"] = HL7Util.XmlClone<II>(HL7Util.GetEncompassingEncounterFirstId(Requirement.Optional, cdaDocument));
            file.Properties["patient"] = HL7Util.XmlClone<II>(HL7Util.GetPatientId(Requirement.Mandatory, cdaDocument));
            file.Properties["author"] = HL7Util.XmlClone<II>(HL7Util.GetAuthorId(Requirement.Mandatory, cdaDocument));
            file.Properties["authorInstitution"] = HL7Util.XmlClone<II>(HL7Util.GetAuthorInsitutionId(Requirement.Mandatory, cdaDocument));

            if (cdaDocument != null && cdaDocument.title != null)
            {
                // The name is the title text and the set id extension, e.g. "Discharge" and "42"
                // give "Discharge 42"; without a set id, the title alone.
                file.Name = cdaDocument.title.text + (cdaDocument.setId == null ? string.Empty : " " + cdaDocument.setId.extension);
            }
            return file;
        }
    }
}
