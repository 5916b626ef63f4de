/*
 * A queue stored as a message by IncidentManagementDataService. The service finds it by Id and
 * fills in a new GUID when Id is empty. ToString shows only Name.
 */
using System;

namespace Alvovio.ServiceDesk.Im.Core.DataTypes
{
    /// <summary>A queue incidents are routed to.</summary>
    [Serializable]
    public class ServiceQueue
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
