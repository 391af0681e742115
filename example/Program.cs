// The host's part, and no more: each command loads the template and document named on the command
// line, builds the context, calls the plug-in as a document-management host does, and prints what
// comes back.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using MinoTia.aFine.Editors;
using MinoTia.DocumentManagement;

namespace MinoTia.aFine.Example
{
    /// <summary>A template as the host stores it: the package file's name and bytes.</summary>
    public class Template : ITemplate
    {
        /// <summary>
        /// Reads the whole package when the template is built, so a missing or unreadable file
        /// throws here and not later in the plug-in. For "forms/visit.zip", Id is "visit" and Name
        /// is "visit.zip".
        /// </summary>
        public Template(string path)
        {
            Id = Path.GetFileNameWithoutExtension(path);
            Name = Path.GetFileName(path);
            Data = System.IO.File.ReadAllBytes(path);
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public byte[] Data { get; private set; }
    }

    public static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment for the windows, dialogs and print
        /// previews the plug-in may open.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            IDocumentViewer viewer = new FormularEditor();
            // This handler stays attached for every command, so any discard the plug-in raises is
            // printed. The "open" command adds a second handler after it.
            viewer.ViewerDiscarded += (sender, e) => Console.WriteLine("isDirty=" + e.IsDirty);
            string command = args.Length > 0 ? args[0] : string.Empty;
            // The key joins the command and the full argument count, so a known command with the
            // wrong number of arguments falls through to the usage text. "open a.zip b.xml" gives
            // "open 3", and no arguments at all gives " 0".
            switch (command + " " + args.Length)
            {
                case "info 1":
                    Console.WriteLine("PluginName: " + viewer.PluginName);
                    Console.WriteLine("DisplayName: " + viewer.DisplayName);
                    Console.WriteLine("Icon: " + viewer.Icon.Size);
                    Console.WriteLine("FilterPattern: " + viewer.FilterPattern + ", TemplateFilterPattern: " + viewer.TemplateFilterPattern);
                    Console.WriteLine("AllowNew: " + viewer.AllowNew + ", AllowAttach: " + viewer.AllowAttach);
                    return 0;
                case "import 2":
                    // The plug-in builds the IFile itself from the raw bytes and the file name.
                    // This command checks it with CanHandleFile(IFile) and passes no template or
                    // context.
                    IFile imported = viewer.CreateFile(System.IO.File.ReadAllBytes(args[1]), Path.GetFileName(args[1]));
                    Console.WriteLine("CanHandleFile: " + viewer.CanHandleFile(imported));
                    Print(imported);
                    return 0;
                case "new 4":
                    DMContext context;
                    // The context comes from an XML file that XmlSerializer can read into
                    // DMContext. A "new" document has no stored file, so Initialize gets null for
                    // it.
                    using (Stream stream = System.IO.File.OpenRead(args[2]))
                        context = (DMContext)new XmlSerializer(typeof(DMContext)).Deserialize(stream);
                    viewer.Initialize(new Template(args[1]), null, context);
                    viewer.New();
                    // The file is written only when the plug-in returns a file that has data.
                    // Print still runs, and does nothing when GetFile gives null.
                    if (viewer.GetFile() != null && viewer.GetFile().Data != null)
                    {
                        System.IO.File.WriteAllBytes(args[3], viewer.GetFile().Data);
                        Console.WriteLine("Wrote " + viewer.GetFile().Data.Length + " bytes to " + args[3]);
                    }
                    Print(viewer.GetFile());
                    return 0;
                case "open 3":
                    IFile opened = Load(viewer, args);
                    // This runs after the first handler. It writes back the Data of the same IFile
                    // object that Load passed to Initialize, so the bytes saved are whatever that
                    // object holds when the event fires.
                    viewer.ViewerDiscarded += (sender, e) =>
                    {
                        if (e.IsDirty)
                            System.IO.File.WriteAllBytes(args[2], opened.Data);
                    };
                    viewer.Open();
                    return 0;
                case "preview 3":
                    Load(viewer, args);
                    IPreviewControl preview = viewer.Preview;
                    // A plug-in without a preview ends with exit code 1. Code 2 is kept for usage
                    // errors.
                    if (preview == null)
                    {
                        Console.WriteLine("There is no preview.");
                        return 1;
                    }
                    Form window = new Form { Text = Path.GetFileName(args[2]), Width = 800, Height = 600 };
                    preview.Control.Dock = DockStyle.Fill;
                    window.Controls.Add(preview.Control);
                    // Application.Run returns only when the window is closed, so the process exits
                    // after the preview is dismissed.
                    Application.Run(window);
                    return 0;
                case "printpreview 3":
                    Load(viewer, args);
                    viewer.ShowPrintPreview();
                    return 0;
                case "export 5":
                case "export 6":
                    Load(viewer, args);
                    bool narrative;
                    // The format name is matched case-insensitively, so "pdf" gives
                    // RenderFormat.Pdf. A name that is not in the enum throws.
                    RenderFormat format = (RenderFormat)Enum.Parse(typeof(RenderFormat), args[3], true);
                    // With six arguments, args[4] names the report and args[5] is the output path.
                    // With five, no report is named. For example, "export t.zip d.xml word Letter
                    // out.doc" asks for the report "Letter" and writes out.doc.
                    byte[] exported = viewer.ExportPrintPreview(format, args.Length == 6 ? args[4] : null, out narrative);
                    if (exported == null)
                    {
                        Console.WriteLine("The document could not be exported.");
                        return 1;
                    }
                    System.IO.File.WriteAllBytes(args.Last(), exported);
                    Console.WriteLine("Wrote " + exported.Length + " bytes to " + args.Last() + ", narrative=" + narrative);
                    return 0;
                case "lite 3":
                    return Lite(viewer, args);
                default:
                    Console.WriteLine("Commands: info | import DOC | new TEMPLATE CONTEXT OUT | open TEMPLATE DOC | preview TEMPLATE DOC"
                        + " | printpreview TEMPLATE DOC | export TEMPLATE DOC FORMAT [REPORT] OUT | lite TEMPLATE DOC");
                    return 2;
            }
        }

        /// <summary>Initializes the viewer with the template and the stored document.</summary>
        private static IFile Load(IDocumentViewer viewer, string[] args)
        {
            // The template is args[1] and the stored document is args[2], the same positions for
            // open, preview, printpreview and export.
            byte[] data = System.IO.File.ReadAllBytes(args[2]);
            // The host keeps no data for an empty file.
            IFile file = new MinoTia.DocumentManagement.File { Name = Path.GetFileName(args[2]), Data = data.Length == 0 ? null : data, Size = data.Length };
            // Load always passes an empty context, unlike "new", which reads one from a file.
            viewer.Initialize(new Template(args[1]), file, new DMContext());
            return file;
        }

        private static int Lite(IDocumentViewer viewer, string[] args)
        {
            IDocumentViewerLite lite;
            try
            {
                // Only a failure to load a type or an assembly is reported as a missing runtime
                // part. Any other exception from the plug-in propagates.
                lite = viewer.CreateNewDocumentViewerLite();
            }
            catch (Exception ex) when (ex is TypeLoadException || ex is FileNotFoundException)
            {
                Console.WriteLine("The lite editor needs WPF (WindowsFormsIntegration), which this runtime does not have: " + ex.Message);
                return 1;
            }
            Form window = new Form { Text = Path.GetFileName(args[2]), Width = 800, Height = 600 };
            // The control is docked into the form before Initialize and LoadCDA run, so it is
            // already parented when the document is loaded.
            lite.Control.Dock = DockStyle.Fill;
            window.Controls.Add(lite.Control);
            lite.Initialize(new DMContext(), new Template(args[1]));
            // The document is read as text, not bytes. ReadAllText detects the encoding from a
            // byte order mark and otherwise reads UTF-8.
            lite.LoadCDA(System.IO.File.ReadAllText(args[2]));
            // Closing the window always overwrites the input file with GetCDA, even when nothing
            // was changed. lite.Close is called only after Run returns, that is after this write.
            window.FormClosing += (sender, e) => System.IO.File.WriteAllText(args[2], lite.GetCDA());
            Application.Run(window);
            lite.Close();
            return 0;
        }

        private static void Print(IFile file)
        {
            if (file == null)
                return;
            Console.WriteLine("Name: " + file.Name + ", ClassCode: " + file.ClassCode + ", TemplateId: " + file.TemplateId
                + ", MimeType: " + file.MimeType + ", ItemType: " + file.ItemType);
            // Each property value is flattened by Describe, so a data type object prints as its
            // field values on one line.
            foreach (var property in file.Properties)
                Console.WriteLine("  " + property.Key + ": " + Describe(property.Value));
        }

        /// <summary>The non-empty values of an HL7 data type's fields, e.g. "2.16.840.1.113883.19.5 12345" for an id.</summary>
        private static string Describe(object value)
        {
            if (value == null || value is string)
                return (string)value;
            // Describe recurses through the public fields, keeping strings and dropping nulls and
            // empty results. A CV whose code is "11488-4" and whose codeSystem is null prints as
            // "11488-4". Nested objects flatten into the same space-separated line.
            return string.Join(" ", value.GetType().GetFields().Select(f => Describe(f.GetValue(value))).Where(s => !string.IsNullOrEmpty(s)));
        }
    }
}
