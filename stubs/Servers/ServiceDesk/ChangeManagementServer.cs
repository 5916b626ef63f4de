// Stands in for the ServiceDesk change management service (/SD.ChangeManagement/ChangeManagement.asmx): submits and clones changes.
using System;
using System.Collections.Generic;
using Brareza.ServiceDesk.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Ensemble.ReportingStorageGateway;
using SD.Components.ServiceDeskChangeManagement;

namespace Servers.ServiceDesk
{
    public class ChangeManagementServer
    {
        public const string ServicePath = "/SD.ChangeManagement/ChangeManagement.asmx";
        public static readonly string Namespace = ServiceDeskStore.Namespace(typeof(ChangeManagement));

        /// <summary>The steps of a change process, in order; a new change stands at the first one not skipped.</summary>
        public static readonly string[] Steps = { "CM Approval", "Planning", "Risk Assessment", "CAB Approval", "Scheduling", "Implementation" };

        private static TrackingIDAndProcessID Start(ChangeRequest change, string stage, ReportProcessReference[] assets)
        {
            if (change == null || string.IsNullOrEmpty(change.Title))
            {
                throw new ArgumentException("A change request needs a title.");
            }
            change.ChangeDone = false;
            ProcessInfo process = ServiceDeskStore.Store(change, "CM", stage);
            process.References = assets;
            return new TrackingIDAndProcessID { WorkflowTrackingID = process.TrackingId, ProcessID = process.ProcessId };
        }

        public TrackingIDAndProcessID SubmitChangeTicketAndReturnPID(ChangeRequest changeRequest, FileDataType[] attachedFiles)
        {
            return Start(changeRequest, Steps[0], null);
        }

        /// <summary>A new change like the given one (its tracking id names the old change whose assets may be copied).</summary>
        public TrackingIDAndProcessID CloneChangeAndReturnPID(bool skipStepScheduling, bool skipStepPlanning, bool skipStepRiskAssessment, ChangeRequest newChangeRequest, FileDataType[] attachedFiles, bool copyAssetsFromOldRFC, ReportProcessReference[] assetsToAddToThisRFC, bool skipStepCMApproval, bool skipStepCABApproval)
        {
            bool[] skip = { skipStepCMApproval, skipStepPlanning, skipStepRiskAssessment, skipStepCABApproval, skipStepScheduling, false };
            var assets = new List<ReportProcessReference>();
            ProcessInfo old = newChangeRequest == null ? null : ServiceDeskStore.Find(newChangeRequest.TrackingId);
            if (copyAssetsFromOldRFC && old != null && old.References != null)
            {
                assets.AddRange(old.References);
            }
            assets.AddRange(assetsToAddToThisRFC ?? new ReportProcessReference[0]);
            return Start(newChangeRequest, Steps[Array.IndexOf(skip, false)], assets.ToArray());
        }
    }
}
