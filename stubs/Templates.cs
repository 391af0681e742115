// Stand-in for the template engine (MinoTia.aFine.Templates): a template package is a zip archive
// holding the report layouts (Reports/*.rdlc) and, for renderable templates, assemblies of simple
// types that the reports are bound to.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Microsoft.Reporting.WinForms;
using MinoTia.DocumentManagement;

namespace MinoTia.aFine.Templates
{
    public class TemplatePackage : IDisposable
    {
        private bool _perfomCleanUp = true;

        protected ITemplate Template { get; private set; }

        public bool PerfomCleanUp
        {
            get { return _perfomCleanUp; }
            set { _perfomCleanUp = value; }
        }

        public virtual void Initialize(ITemplate template)
        {
            Template = template;
        }

        public virtual void Dispose()
        {
        }
    }

    public class FormularPackage : TemplatePackage
    {
        private readonly List<Type> _simpTypes = new List<Type>();
        private string _folder;

        public List<Type> SimpTypes { get { return _simpTypes; } }

        public string ReportPath { get { return Path.Combine(_folder, "Reports"); } }

        public List<string> ReportFiles
        {
            get
            {
                if (!Directory.Exists(ReportPath))
                    return new List<string>();
                return Directory.GetFiles(ReportPath, "*.rdlc").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToList();
            }
        }

        public bool CanRender { get { return _simpTypes.Count > 0; } }

        /// <summary>Unzips the template into a new temporary folder.</summary>
        public void Expand()
        {
            _folder = Path.Combine(Path.GetTempPath(), "aFine." + Path.GetRandomFileName());
            using (ZipArchive archive = new ZipArchive(new MemoryStream(Template.Data)))
                archive.ExtractToDirectory(_folder);
        }

        public void LoadDependencies()
        {
            foreach (string assembly in Directory.GetFiles(_folder, "*.dll"))
                _simpTypes.AddRange(Assembly.LoadFrom(assembly).GetExportedTypes());
        }

        /// <summary>Binds each data source of the report to the objects of the type it names.</summary>
        public ReportDataSourceCollection BuildReport(string rdlcPath, List<object> objects, LocalReport report)
        {
            report.ReportPath = rdlcPath;
            foreach (string name in report.GetDataSourceNames())
                report.DataSources.Add(new ReportDataSource(name, objects.Where(o => o.GetType().Name == name).ToList()));
            return report.DataSources;
        }

        public byte[] Render(RenderFormat format, string rdlcPath, List<object> objects)
        {
            string mimeType, encoding, extension;
            string[] streams;
            Warning[] warnings;
            using (LocalReport report = new LocalReport())
            {
                ReportDataSourceCollection sources = BuildReport(rdlcPath, objects, report);
                // Subreports are bound to the report's own data sources.
                report.SubreportProcessing += delegate(object sender, SubreportProcessingEventArgs e)
                {
                    foreach (ReportDataSource source in sources)
                        e.DataSources.Add(source);
                };
                return report.Render(format.ToString().ToUpper(), null, out mimeType, out encoding, out extension, out streams, out warnings);
            }
        }

        public override void Dispose()
        {
            if (PerfomCleanUp && _folder != null && Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }
    }
}
