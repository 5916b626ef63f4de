// Stands in for the engine's reference to an item (asset, location, ...) that a reported process relates to.
using System;

namespace LogicBase.Core.Ensemble.ReportingStorageGateway
{
    [Serializable]
    public class ReportProcessReference
    {
        public string ReferenceID { get; set; }
        public string Name { get; set; }
        public string ReferenceType { get; set; }

        public override string ToString()
        {
            return ReferenceType + " " + Name + " (" + ReferenceID + ")";
        }
    }
}
