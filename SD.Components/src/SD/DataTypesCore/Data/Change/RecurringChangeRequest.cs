using System;
using LogicBase.Core.Messaging.Implementations;

namespace SD.DataTypesCore.Data.Change
{
    /// <summary>A change that recurs: which change it repeats, and how often; one row of ServiceDeskRecurringChange.</summary>
    [Serializable]
    [RelationalTable("ServiceDeskRecurringChange", "ServiceDeskRecurringChange_id")]
    public class RecurringChangeRequest : AbstractRelationalMappingObject
    {
        [RelationalColumn("name")]
        public string Name { get; set; }

        [RelationalColumn("change_tracking_id")]
        public string ChangeTrackingId { get; set; }

        [RelationalColumn("recurrence")]
        public string Recurrence { get; set; }

        public override string ToString()
        {
            return Name + " (" + Recurrence + ")";
        }
    }
}
