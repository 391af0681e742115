// Stand-in for the shared utilities library (MinoTia.Utilities): argument guard, CDA helpers,
// the error dialog and the splash screen.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using MinoTia.DocumentManagement;
using MinoTia.HL7.CDA;
using MinoTia.HL7.ITS;

namespace MinoTia.Utilities
{
    public enum Requirement { Mandatory, Optional }

    public static class Guard
    {
        public static void IsNullOrEmpty(string value, string message)
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentException(message);
        }
    }

    public static class HL7Util
    {
        private const string V3 = "urn:hl7-org:v3";

        /// <summary>
        /// A new document of the context's type for its patient, author and institution. The
        /// encounter part always carries a facility code element, left empty for the reader to
        /// default.
        /// </summary>
        public static ClinicalDocument BuildClinicalDocument(DMContext context)
        {
            string root = Guid.NewGuid().ToString();
            return new ClinicalDocument
            {
                id = new II { root = root },
                code = context.DocumentType,
                title = new ST { text = context.DocumentTitle },
                effectiveTime = TS.FromDate(DateTime.Now),
                confidentialityCode = BuildCV("N", "2.16.840.1.113883.5.25"),
                // The first version of a new document set.
                setId = new II { root = root, extension = "1" },
                recordTarget = new RecordTarget
                {
                    patientRole = new PatientRole
                    {
                        id = context.PatientId,
                        patient = new Patient { name = new PN { given = context.PatientGivenName, family = context.PatientFamilyName } }
                    }
                },
                author = new Author
                {
                    assignedAuthor = new AssignedAuthor { id = context.AuthorId, representedOrganization = new Organization { id = context.InstitutionId } }
                },
                componentOf = new Component
                {
                    encompassingEncounter = new EncompassingEncounter
                    {
                        id = context.EncounterId == null ? null : new[] { context.EncounterId },
                        effectiveTime = context.EncounterStart.HasValue ? new IVL_TS { DateStart = context.EncounterStart } : null,
                        location = new Location { healthCareFacility = new HealthCareFacility { code = new CV() } }
                    }
                }
            };
        }

        /// <summary>UTF-8 XML with the HL7 namespace as the default one.</summary>
        public static string SerializeString(object value)
        {
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, V3);
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
                    new XmlSerializer(value.GetType()).Serialize(writer, value, namespaces);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T DeserializeString<T>(string text)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(text));
        }

        public static T XmlClone<T>(T value) where T : class
        {
            return value == null ? null : DeserializeString<T>(SerializeString(value));
        }

        public static CV BuildCV(CV value)
        {
            return value == null ? null : BuildCV(value.code, value.codeSystem);
        }

        public static CV BuildCV(string code, string codeSystem)
        {
            return new CV { code = code, codeSystem = codeSystem };
        }

        public static CV GetCode(Requirement requirement, ClinicalDocument document)
        {
            return Get(requirement, document == null ? null : document.code, "code");
        }

        public static CV GetConfidentialityCode(Requirement requirement, ClinicalDocument document)
        {
            return Get(requirement, document == null ? null : document.confidentialityCode, "confidentialityCode");
        }

        public static CV GetHealthCareFacilityCode(Requirement requirement, ClinicalDocument document)
        {
            Location location = Encounter(document) == null ? null : Encounter(document).location;
            return Get(requirement, location == null || location.healthCareFacility == null ? null : location.healthCareFacility.code, "healthCareFacility code");
        }

        public static IVL_TS GetEncompassingEncounterTime(Requirement requirement, ClinicalDocument document)
        {
            return Get(requirement, Encounter(document) == null ? null : Encounter(document).effectiveTime, "encompassingEncounter effectiveTime");
        }

        public static II GetEncompassingEncounterFirstId(Requirement requirement, ClinicalDocument document)
        {
            return Get(requirement, Encounter(document) == null || Encounter(document).id == null ? null : Encounter(document).id.FirstOrDefault(), "encompassingEncounter id");
        }

        public static II GetPatientId(Requirement requirement, ClinicalDocument document)
        {
            PatientRole role = document == null || document.recordTarget == null ? null : document.recordTarget.patientRole;
            return Get(requirement, role == null ? null : role.id, "patient id");
        }

        public static II GetAuthorId(Requirement requirement, ClinicalDocument document)
        {
            return Get(requirement, AssignedAuthor(document) == null ? null : AssignedAuthor(document).id, "author id");
        }

        public static II GetAuthorInsitutionId(Requirement requirement, ClinicalDocument document)
        {
            Organization organization = AssignedAuthor(document) == null ? null : AssignedAuthor(document).representedOrganization;
            return Get(requirement, organization == null ? null : organization.id, "author institution id");
        }

        /// <summary>An end earlier than the start is dropped.</summary>
        public static void EnsureConsistency(ref IVL_TS interval)
        {
            if (interval == null)
                interval = new IVL_TS();
            if (TS.ToDate(interval.high) < interval.DateStart)
                interval.high = null;
        }

        private static EncompassingEncounter Encounter(ClinicalDocument document)
        {
            return document == null || document.componentOf == null ? null : document.componentOf.encompassingEncounter;
        }

        private static AssignedAuthor AssignedAuthor(ClinicalDocument document)
        {
            return document == null || document.author == null ? null : document.author.assignedAuthor;
        }

        private static T Get<T>(Requirement requirement, T value, string item) where T : class
        {
            if (value == null && requirement == Requirement.Mandatory)
                throw new InvalidOperationException("The " + item + " is missing from the clinical document.");
            return value;
        }
    }

    public static class ErrorMessageBox
    {
        public static void Show(string title, string text, string details)
        {
            MessageBox.Show(text + Environment.NewLine + details, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    public class SplashScreenForm : Form
    {
        public SplashScreenForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            Size = new Size(240, 60);
            Controls.Add(new Label { Text = "Loading...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }

        public void ShowSplashScreen()
        {
            ShowSplashScreen(false);
        }

        public void ShowSplashScreen(bool topMost)
        {
            TopMost = topMost;
            Show();
            Refresh();
        }

        public void CloseSplashScreen()
        {
            Close();
        }
    }
}
