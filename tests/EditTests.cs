/*
 * Drives FormularEditor's New and Open against the plain.afm sample template while a Dialogs
 * object answers the modal editor dialog from a timer, editing its Document text and clicking its
 * buttons. Each test records the IsDirty flag of every ViewerDiscarded event, so the asserted list
 * checks both how many were raised and whether each was dirty. Disposing the Dialogs fails the
 * test if a queued step never found its form.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using MinoTia.DocumentManagement;
using MinoTia.HL7.ITS;
using Xunit;

namespace MinoTia.aFine.Editors.Tests
{
    public class EditTests
    {
        private readonly List<bool> _discarded = new List<bool>();

        private FormularEditor Viewer(IFile file, DMContext context = null)
        {
            FormularEditor viewer = Host.Viewer("plain.afm", file, context);
            viewer.ViewerDiscarded += (sender, e) => _discarded.Add(e.IsDirty);
            return viewer;
        }

        /// <summary>
        /// Host.Sample finds the samples folder by walking up parent directories from the test's
        /// base directory.
        /// </summary>
        private static DMContext Context()
        {
            using (Stream stream = System.IO.File.OpenRead(Host.Sample("context.xml")))
                return (DMContext)new XmlSerializer(typeof(DMContext)).Deserialize(stream);
        }

        [Fact]
        public void NewBuildsTheDocumentFromTheContextAndTheFileFromTheEdit()
        {
            FormularEditor viewer = Viewer(null, Context());
            string shown = null;
            using (new Dialogs().OnEditor(f => { shown = Host.Text(f, "Document"); Dialogs.Edit(f, "Discharge Summary", "Discharge Letter"); }))
                viewer.New();

            Assert.Contains("extension=\"12345\"", shown);
            Assert.Contains("<given>Ana</given>", shown);
            Assert.Equal(new[] { true }, _discarded);
            IFile file = viewer.GetFile();
            // The name pairs the edited title with the setId extension 1 that
            // BuildClinicalDocument gives a new document; the next test removes setId and gets the
            // title alone.
            Assert.Equal("Discharge Letter 1", file.Name);
            Assert.Equal("plain", file.TemplateId);
            // BuildClinicalDocument leaves the facility code element empty, so HOSP is not that
            // element's built value.
            Assert.Equal("HOSP", ((CV)file.Properties["healthCareFacilityTypeCode"]).code);
            Assert.Equal("D-17", ((II)file.Properties["author"]).extension);
            Assert.Contains("Discharge Letter", Encoding.UTF8.GetString(file.Data));
        }

        [Fact]
        public void NewWithoutEditKeepsTheBuiltDocument()
        {
            FormularEditor viewer = Viewer(null, Context());
            using (new Dialogs().OnEditor(f => Dialogs.Click(f, "OK")))
                viewer.New();

            // OK on unchanged text gives one discard that is not dirty.
            Assert.Equal(new[] { false }, _discarded);
            Assert.Contains("<given>Ana</given>", Encoding.UTF8.GetString(viewer.GetFile().Data));
        }

        [Fact]
        public void NewWithoutSetIdIsNamedByItsTitle()
        {
            FormularEditor viewer = Viewer(null, Context());
            // Renaming the element drops setId from the document.
            using (new Dialogs().OnEditor(f => Dialogs.Edit(f, "<setId ", "<other ")))
                viewer.New();

            Assert.Equal("Discharge Summary", viewer.GetFile().Name);
        }

        [Fact]
        public void OpenSavesTheEdit()
        {
            // Data is read back from this same object, so Open must write the edit into the file
            // it was given.
            IFile file = Host.File(Host.Discharge);
            using (new Dialogs().OnEditor(f => Dialogs.Edit(f, "Community-acquired pneumonia", "Bronchitis")))
                Viewer(file).Open();

            Assert.Equal(new[] { true }, _discarded);
            Assert.Contains("Bronchitis", Encoding.UTF8.GetString(file.Data));
        }

        [Fact]
        public void OpenWithoutEditIsNotDirty()
        {
            IFile file = Host.File(Host.Discharge);
            using (new Dialogs().OnEditor(f => Dialogs.Click(f, "OK")))
                Viewer(file).Open();

            Assert.Equal(new[] { false }, _discarded);
            // An unchanged document must come back with exactly the sample's text.
            Assert.Equal(Host.Discharge, Encoding.UTF8.GetString(file.Data));
        }

        [Fact]
        public void PrintShowsThePreviewAndReopensTheEditorOnTheSavedText()
        {
            IFile file = Host.File(Host.Discharge);
            string reopened = null;
            Dialogs dialogs = new Dialogs()
                .OnEditor(f => Dialogs.Edit(f, "<given>Ana", "<given>Ioana", "Print"))
                .On<CDAWebView>(f => f.Close())
                .OnEditor(f => { reopened = Host.Text(f, "Document"); Dialogs.Click(f, "OK"); });
            using (dialogs)
                Viewer(file).Open();

            Assert.Contains("<given>Ioana</given>", reopened);
            // Only one discard across both rounds, and it is not dirty although the first round
            // changed the name.
            Assert.Equal(new[] { false }, _discarded);
        }

        [Fact]
        public void FailureShowsTheErrorBox()
        {
            Dialogs dialogs = new Dialogs()
                .OnEditor(f => Dialogs.Edit(f, "<id root=\"2.16.840.1.113883.19.5\" extension=\"12345\" />", string.Empty))
                .On<Form>(f => f.Close(), f => f.Text.Contains("patient id"));
            using (dialogs)
                Viewer(null, Context()).New();

            // A failed New raises no discard event.
            Assert.Empty(_discarded);
        }
    }
}
