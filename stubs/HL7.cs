// Stand-in for the HL7 CDA class library (MinoTia.HL7.CDA, MinoTia.HL7.ITS): XML-serializable
// classes for the parts of the CDA header that this plug-in reads and writes.
using System;
using System.Globalization;
using System.Xml.Serialization;
using MinoTia.HL7.ITS;

namespace MinoTia.HL7.ITS
{
    [XmlType(Namespace = II.V3)]
    public class II
    {
        internal const string V3 = "urn:hl7-org:v3";

        [XmlAttribute] public string root;
        [XmlAttribute] public string extension;
    }

    [XmlType(Namespace = II.V3)]
    public class CV
    {
        [XmlAttribute] public string code;
        [XmlAttribute] public string codeSystem;
    }

    [XmlType(Namespace = II.V3)]
    public class ST
    {
        [XmlText] public string text;
    }

    [XmlType(Namespace = II.V3)]
    public class PN
    {
        public string given;
        public string family;
    }

    /// <summary>A point in time, written as yyyyMMddHHmmss or a shorter prefix of it.</summary>
    [XmlType(Namespace = II.V3)]
    public class TS
    {
        private const string Format = "yyyyMMddHHmmss";

        [XmlAttribute] public string value;

        public static TS FromDate(DateTime? date)
        {
            return date.HasValue ? new TS { value = date.Value.ToString(Format, CultureInfo.InvariantCulture) } : null;
        }

        public static DateTime? ToDate(TS time)
        {
            if (time == null || string.IsNullOrEmpty(time.value))
                return null;
            return DateTime.ParseExact(time.value, Format.Substring(0, Math.Min(time.value.Length, Format.Length)), CultureInfo.InvariantCulture);
        }
    }

    [XmlType(Namespace = II.V3)]
    public class IVL_TS
    {
        public TS low;
        public TS high;

        [XmlIgnore]
        public DateTime? DateStart
        {
            get { return TS.ToDate(low); }
            set { low = TS.FromDate(value); }
        }
    }
}

namespace MinoTia.HL7.CDA
{
    [XmlRoot(Namespace = II.V3)]
    [XmlType(Namespace = II.V3)]
    public class ClinicalDocument
    {
        public II id;
        public CV code;
        public ST title;
        public TS effectiveTime;
        public CV confidentialityCode;
        public II setId;
        public RecordTarget recordTarget;
        public Author author;
        public Component componentOf;
    }

    [XmlType(Namespace = II.V3)]
    public class RecordTarget
    {
        public PatientRole patientRole;
    }

    [XmlType(Namespace = II.V3)]
    public class PatientRole
    {
        public II id;
        public Patient patient;
    }

    [XmlType(Namespace = II.V3)]
    public class Patient
    {
        public PN name;
    }

    [XmlType(Namespace = II.V3)]
    public class Author
    {
        public AssignedAuthor assignedAuthor;
    }

    [XmlType(Namespace = II.V3)]
    public class AssignedAuthor
    {
        public II id;
        public Organization representedOrganization;
    }

    [XmlType(Namespace = II.V3)]
    public class Organization
    {
        public II id;
    }

    [XmlType(Namespace = II.V3)]
    public class Component
    {
        public EncompassingEncounter encompassingEncounter;
    }

    [XmlType(Namespace = II.V3)]
    public class EncompassingEncounter
    {
        [XmlElement("id")] public II[] id;
        public IVL_TS effectiveTime;
        public Location location;
    }

    [XmlType(Namespace = II.V3)]
    public class Location
    {
        public HealthCareFacility healthCareFacility;
    }

    [XmlType(Namespace = II.V3)]
    public class HealthCareFacility
    {
        public CV code;
    }
}
