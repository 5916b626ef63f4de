// Stands in for the engine's data types that the ServiceDesk process services pass: files, process contacts, e-mails, validation objects.
using System;

namespace LogicBase.Core.Data.DataTypes
{
    /// <summary>A file held in a process variable (the components only pass files on, reading none of their members).</summary>
    [Serializable]
    public class FileDataType
    {
    }
}

namespace LogicBase.Core.Ensemble.ReportingStorageGateway
{
    /// <summary>A person related to a reported process (submitter, affected user, ...).</summary>
    [Serializable]
    public class ReportProcessContact
    {
        public string Name { get; set; }
        public string Email { get; set; }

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
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime DateReceived { get; set; }

        public override string ToString()
        {
            return From + ": " + Subject;
        }
    }
}
