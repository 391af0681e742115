// Stand-in for the document-management common library (MinoTia.DocumentManagement.Common):
// text conversion and the CDA report data set, its translator and its validator.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using MinoTia.DocumentManagement.Common.CDA_Reports.DataSet;
using MinoTia.HL7.CDA;
using MinoTia.HL7.ITS;
using MinoTia.Utilities;

namespace MinoTia.DocumentManagement.Common.util
{
    public static class ConvertUtil
    {
        public static string GetString(byte[] data)
        {
            return Encoding.UTF8.GetString(data);
        }

        public static byte[] GetBytes(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }
    }
}

namespace MinoTia.DocumentManagement.Common.CDA_Reports.DataSet
{
    /// <summary>The CDA header as tables, one per report data source.</summary>
    public class CdaDs : System.Data.DataSet
    {
        public CdaDs()
        {
            DataSetName = "CdaDs";
            Document = AddTable("Document", "Id", "Title", "Code", "EffectiveTime");
            Patient = AddTable("Patient", "Id", "GivenName", "FamilyName");
            Author = AddTable("Author", "Id", "InstitutionId");
        }

        public DataTable Document { get; private set; }
        public DataTable Patient { get; private set; }
        public DataTable Author { get; private set; }

        private DataTable AddTable(string name, params string[] columns)
        {
            DataTable table = Tables.Add(name);
            foreach (string column in columns)
                table.Columns.Add(column);
            return table;
        }
    }
}

namespace MinoTia.DocumentManagement.Common.CDA_Reports
{
    public class Translator
    {
        public CdaDs Translate(ClinicalDocument cda)
        {
            CdaDs ds = new CdaDs();
            ds.Document.Rows.Add(Id(cda.id), cda.title == null ? null : cda.title.text, cda.code == null ? null : cda.code.code, cda.effectiveTime == null ? null : cda.effectiveTime.value);
            PatientRole role = cda.recordTarget == null ? null : cda.recordTarget.patientRole;
            PN name = role == null || role.patient == null ? null : role.patient.name;
            ds.Patient.Rows.Add(Id(HL7Util.GetPatientId(Requirement.Optional, cda)), name == null ? null : name.given, name == null ? null : name.family);
            ds.Author.Rows.Add(Id(HL7Util.GetAuthorId(Requirement.Optional, cda)), Id(HL7Util.GetAuthorInsitutionId(Requirement.Optional, cda)));
            return ds;
        }

        private static string Id(II id)
        {
            return id == null ? null : id.extension ?? id.root;
        }
    }

    public static class CDAValidator
    {
        /// <summary>True when the text is a clinical document with the header items the reports show.</summary>
        public static bool ValidateCDA(string text, out string messages)
        {
            List<string> missing = new List<string>();
            try
            {
                ClinicalDocument cda = HL7Util.DeserializeString<ClinicalDocument>(text);
                if (cda.title == null)
                    missing.Add("The title is missing from the clinical document.");
                foreach (Func<Requirement, ClinicalDocument, object> read in new Func<Requirement, ClinicalDocument, object>[] { HL7Util.GetCode, HL7Util.GetPatientId, HL7Util.GetAuthorId })
                {
                    try
                    {
                        read(Requirement.Mandatory, cda);
                    }
                    catch (InvalidOperationException ex)
                    {
                        missing.Add(ex.Message);
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                missing.Add(ex.Message);
            }
            messages = string.Join(Environment.NewLine, missing);
            return missing.Count == 0;
        }
    }
}
