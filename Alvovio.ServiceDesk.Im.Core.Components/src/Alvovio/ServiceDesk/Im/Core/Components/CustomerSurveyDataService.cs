using Alvovio.ServiceDesk.Im.Core.DataTypes;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    /// <summary>Customer surveys, kept as messages on the exchange.</summary>
    public class CustomerSurveyDataService : ExchangeDataService
    {
        /// <summary>A survey without an id gets a new one; one with a known id replaces the stored survey.</summary>
        public void CreateOrUpdateCustomerSurveyTicket(CustomerSurvey survey)
        {
            Require(survey.IncidentTrackingId, typeof(CustomerSurvey), "IncidentTrackingId");
            survey.Id = NewIdIfEmpty(survey.Id);
            Store(survey, "Id", survey.Id);
        }
    }
}
