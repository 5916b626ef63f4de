using System;
using LogicBase.Core.Messaging.Implementations;

namespace SD.DataTypesCore.Data.Remediation
{
    /// <summary>A remediation asked of an outside system for an incident, known there by its external reference; one row of ServiceDeskRemediationRequest.</summary>
    [Serializable]
    [RelationalTable("ServiceDeskRemediationRequest", "ServiceDeskRemediationRequest_id")]
    public class RemediationRequest : AbstractRelationalMappingObject
    {
        [RelationalColumn("ExternalReferenceId")]
        public string ExternalReferenceId { get; set; }

        [RelationalColumn("IncidentTrackingId")]
        public string IncidentTrackingId { get; set; }

        [RelationalColumn("Description")]
        public string Description { get; set; }

        public override string ToString()
        {
            return ExternalReferenceId + " for " + IncidentTrackingId + ": " + Description;
        }
    }
}
