// Stand-in for the document-management host's contract (MinoTia.DocumentManagement, MinoTia.Plugins):
// the interfaces and data classes the host hands to its document viewers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using MinoTia.HL7.ITS;

namespace MinoTia.Plugins
{
    public interface IPlugin
    {
        string PluginName { get; }
    }
}

namespace MinoTia.DocumentManagement
{
    public enum RuntimeMode { Normal, ReadOnly }

    public enum RenderFormat { Pdf, Excel, Word, Image }

    public interface IFile
    {
        string ClassCode { get; set; }
        string FormatCode { get; set; }
        string Name { get; set; }
        byte[] Data { get; set; }
        int Size { get; set; }
        string TemplateId { get; set; }
        string MimeType { get; set; }
        string ItemType { get; set; }
        IDictionary<string, object> Properties { get; }
    }

    public class File : IFile
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public string ClassCode { get; set; }
        public string FormatCode { get; set; }
        public string Name { get; set; }
        public byte[] Data { get; set; }
        public int Size { get; set; }
        public string TemplateId { get; set; }
        public string MimeType { get; set; }
        public string ItemType { get; set; }
        public IDictionary<string, object> Properties { get { return _properties; } }
    }

    public interface ITemplate
    {
        string Id { get; }
        string Name { get; }
        /// <summary>The template package: a zip archive.</summary>
        byte[] Data { get; }
    }

    /// <summary>
    /// What the host knows when a document is created: who it is for, who writes it, and the
    /// encounter, if any.
    /// </summary>
    public class DMContext
    {
        public II PatientId;
        public string PatientGivenName;
        public string PatientFamilyName;
        public II AuthorId;
        public II InstitutionId;
        public CV DocumentType;
        public string DocumentTitle;
        public II EncounterId;
        public DateTime? EncounterStart;
    }

    public class ViewerDiscardedEventArgs : EventArgs
    {
        public ViewerDiscardedEventArgs(bool isDirty) { IsDirty = isDirty; }
        public bool IsDirty { get; private set; }
    }

    public delegate void ViewerDiscardedEventHandler(object sender, ViewerDiscardedEventArgs e);

    public class LoadCDACompletedArgs : EventArgs
    {
        public LoadCDACompletedArgs(Exception error) { Error = error; }
        public Exception Error { get; private set; }
    }

    public class GetCDACompletedArgs : EventArgs
    {
        public GetCDACompletedArgs(string result, Exception error) { Result = result; Error = error; }
        public string Result { get; private set; }
        public Exception Error { get; private set; }
    }

    public interface IPreviewControl
    {
        void LoadContent(string doc);
        Control Control { get; }
        object Menu { get; }
        void Reload(string formName, System.Xml.Schema.XmlSchema schema, XmlDocument data, byte[] layout, byte[] document);
        Control Toolbar { get; }
    }

    public interface IDocumentViewer : Plugins.IPlugin
    {
        ITemplate Template { get; set; }
        bool AllowAttach { get; }
        bool AllowNew { get; }
        bool CanHandleFile(string fileName, byte[] data);
        bool CanHandleFile(IFile file);
        IFile CreateFile(byte[] data, string name);
        string DisplayName { get; }
        string FilterPattern { get; set; }
        string TemplateFilterPattern { get; }
        IFile GetFile();
        Icon GetIcon(IFile file);
        Icon Icon { get; }
        void Initialize(ITemplate template, IFile file, DMContext data);
        RuntimeMode Mode { get; set; }
        bool PerformCleanUp { get; set; }
        void Open();
        void New();
        IPreviewControl Preview { get; }
        void Print(int copies);
        byte[] ExportPrintPreview(RenderFormat renderFormat, string reportName, out bool narativGenerated);
        void ShowPrintPreview();
        bool Sign();
        IDocumentViewerLite CreateNewDocumentViewerLite();
        event ViewerDiscardedEventHandler ViewerDiscarded;
    }

    public interface IDocumentViewerLite
    {
        void Initialize(DMContext data, ITemplate template);
        void Close();
        void LoadCDA(string clinicalDocument);
        void LoadCDAAsync(string clinicalDocument);
        event EventHandler<LoadCDACompletedArgs> LoadCDACompleted;
        string GetCDA();
        void GetCDAAsync();
        event EventHandler<GetCDACompletedArgs> GetCDACompleted;
        bool ShowPatientBanner { get; set; }
        UserControl Control { get; }
    }
}
