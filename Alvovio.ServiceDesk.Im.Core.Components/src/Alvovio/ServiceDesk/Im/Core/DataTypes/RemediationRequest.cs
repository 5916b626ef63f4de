using System;
using System.Xml.Serialization;

namespace Alvovio.ServiceDesk.Im.Core.DataTypes
{
    /// <summary>A remediation asked of an outside system for an incident (a row of ServiceDeskRemediationRequest).</summary>
    [Serializable]
    [XmlType("ImCoreRemediationRequest"), XmlRoot("RemediationRequest")]
    public class RemediationRequest : SD.DataTypesCore.Data.Remediation.RemediationRequest
    {
    }
}
