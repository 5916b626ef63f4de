using System;
using System.Xml.Serialization;

namespace SD.DataTypesCore.Data.Common
{
    /// <summary>Whom a ticket is assigned or escalated to: a user, a group or a queue.</summary>
    [Serializable]
    public class AssignmentTarget
    {
        [XmlAttribute] public string TargetType { get; set; }
        [XmlAttribute] public string TargetID { get; set; }
        [XmlAttribute] public string TargetName { get; set; }

        public override string ToString()
        {
            return TargetType + " " + TargetName + " (" + TargetID + ")";
        }
    }
}
