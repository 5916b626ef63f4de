using System;

namespace Alvovio.ServiceDesk.Im.Core.DataTypes
{
    /// <summary>A customer's answer to the survey about one incident.</summary>
    [Serializable]
    public class CustomerSurvey
    {
        public string Id { get; set; }
        public string IncidentTrackingId { get; set; }
        public string ContactEmail { get; set; }
        /// <summary>1 (poor) to 5 (excellent).</summary>
        public int Rating { get; set; }
        public string Comments { get; set; }

        public override string ToString()
        {
            return IncidentTrackingId + ": " + Rating + " from " + ContactEmail;
        }
    }
}
