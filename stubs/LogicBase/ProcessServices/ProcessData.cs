// Stands in for the engine's data types that the ServiceDesk process services pass: files, process contacts, e-mails, validation objects.
using System;

namespace LogicBase.Core.Data.DataTypes
{
    /// <summary>A file held in a process variable.</summary>
    [Serializable]
    public class FileDataType
    {
        public string FileName { get; set; }
        public string MimeType { get; set; }
        public byte[] FileData { get; set; }

        public override string ToString()
        {
            return FileName + " (" + (FileData == null ? 0 : FileData.Length) + " bytes)";
        }
    }
}

namespace LogicBase.Core.Ensemble.ReportingStorageGateway
{
    /// <summary>A person related to a reported process (submitter, affected user, ...).</summary>
    [Serializable]
    public class ReportProcessContact
    {
        public string ContactID { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string ContactType { get; set; }

        public override string ToString()
        {
            return Name + " <" + Email + ">";
        }
    }
}

namespace LogicBase.Framework
{
    /// <summary>The base of the engine's data objects that validate themselves.</summary>
    [Serializable]
    public abstract class AbstractValidationObject
    {
    }
}

namespace LogicBase.Components.Email
{
    /// <summary>An e-mail message as the engine's mail components hand it over.</summary>
    [Serializable]
    public class EmailDataType
    {
        public string From { get; set; }
        public string[] To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime DateReceived { get; set; }
        public LogicBase.Core.Data.DataTypes.FileDataType[] Attachments { get; set; }

        public override string ToString()
        {
            return From + ": " + Subject;
        }
    }
}
