/*
 * Checks the plain-template viewer that Host.Viewer builds: the identity values it reports, which
 * files it accepts, and how CreateFile turns an XML document's header into typed metadata
 * properties. The import tests use either the sample file or the shared Host.Discharge text with
 * parts removed by string replacement. Each edit must match the sample's markup exactly, or the
 * test runs against the unchanged document.
 */
using System;
using System.Resources;
using MinoTia.DocumentManagement;
using MinoTia.HL7.ITS;
using Xunit;

namespace MinoTia.aFine.Editors.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test case, so every test gets a fresh
        /// viewer. No file is attached because these tests only call CreateFile and CanHandleFile.
        /// </summary>
        private readonly IDocumentViewer _viewer = Host.Viewer("plain.afm", null);

        [Fact]
        public void IdentityComesFromTheResources()
        {
            Assert.Equal("AFINEFORMULAR", _viewer.PluginName);
            ResourceManager resources = new ResourceManager("MinoTia.aFine.Editors.Properties.Resources", typeof(FormularEditor).Assembly);
            Assert.Equal(resources.GetString("DocumentViewerDisplayName"), _viewer.DisplayName);
            Assert.Equal(16, _viewer.Icon.Width);
            Assert.Equal("*.dfm", _viewer.FilterPattern);
            Assert.Equal("*.afm", _viewer.TemplateFilterPattern);
            Assert.True(_viewer.AllowNew);
            Assert.False(_viewer.AllowAttach);
        }

        /// <summary>
        /// The class code alone is enough, whatever the name. Without it, a .dfm name is accepted
        /// in any letter case, but only when no format code is set.
        /// </summary>
        [Theory]
        [InlineData("AFINEFORMULAR", "PDF", "a.pdf", true)]
        [InlineData(null, null, "NOTE.DFM", true)]
        [InlineData(null, "PDF", "note.dfm", false)]
        [InlineData(null, null, "note.xml", false)]
        public void RecognisesItsFiles(string classCode, string formatCode, string name, bool handled)
        {
            Assert.Equal(handled, _viewer.CanHandleFile(new File { ClassCode = classCode, FormatCode = formatCode, Name = name }));
        }

        [Fact]
        public void ImportBuildsTheMetadataFromTheHeader()
        {
            byte[] data = System.IO.File.ReadAllBytes(Host.Sample("discharge.xml"));
            // The name passed here becomes file.Name, and Size is the length of the byte array.
            IFile file = _viewer.CreateFile(data, "discharge.dfm");

            Assert.Equal("AFINEFORMULAR", file.ClassCode);
            Assert.Equal("plain", file.TemplateId);
            Assert.Equal("discharge.dfm", file.Name);
            Assert.Equal(data.Length, file.Size);
            // Each header item is stored in Properties under its own key as the HL7 type cast
            // here. A wrong cast throws InvalidCastException instead of failing the assertion.
            Assert.Equal("11490-0", ((CV)file.Properties["typeCode"]).code);
            Assert.Equal("N", ((CV)file.Properties["confidentialityCode"]).code);
            Assert.Equal("GIM", ((CV)file.Properties["healthCareFacilityTypeCode"]).code);
            Assert.Equal(new DateTime(2026, 12, 1, 9, 30, 0), ((IVL_TS)file.Properties["serviceTime"]).DateStart);
            Assert.Equal("E-204", ((II)file.Properties["serviceId"]).extension);
            Assert.Equal("12345", ((II)file.Properties["patient"]).extension);
            Assert.Equal("D-17", ((II)file.Properties["author"]).extension);
            Assert.Equal("H-3", ((II)file.Properties["authorInstitution"]).extension);
        }

        [Fact]
        public void MissingFacilityCodeAndEncounterStartAreFilled()
        {
            // Both replacements must match the sample text character for character. If either
            // misses, the header keeps its value and the asserts below no longer test the fill-in.
            string text = Host.Discharge.Replace("<code code=\"GIM\" codeSystem=\"2.16.840.1.113883.5.10588\" />", "<code />")
                .Replace("<low value=\"20261201093000\" />", string.Empty);

            IFile file = _viewer.CreateFile(System.Text.Encoding.UTF8.GetBytes(text), "discharge.dfm");

            // An emptied facility code falls back to HOSP. A missing encounter start is filled
            // with the current time, which is checked against a one-minute window ending now.
            Assert.Equal("HOSP", ((CV)file.Properties["healthCareFacilityTypeCode"]).code);
            DateTime? start = ((IVL_TS)file.Properties["serviceTime"]).DateStart;
            Assert.InRange(start.Value, DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        [Fact]
        public void MissingMandatoryItemIsNamed()
        {
            // Removing the patient id element makes import fail. Any exception type is accepted,
            // but its message has to name the missing item.
            string text = Host.Discharge.Replace("<id root=\"2.16.840.1.113883.19.5\" extension=\"12345\" />", string.Empty);

            Exception error = Assert.ThrowsAny<Exception>(() => _viewer.CreateFile(System.Text.Encoding.UTF8.GetBytes(text), "discharge.dfm"));

            Assert.Contains("patient id", error.Message);
        }
    }
}
