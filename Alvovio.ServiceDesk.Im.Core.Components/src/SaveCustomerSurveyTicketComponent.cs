/*
 * Saves a customer survey ticket: DoRun resolves the SurveyTicket input from the current data as a
 * CustomerSurvey and hands it to the survey data service, which creates or updates the stored
 * ticket. The input is persisted under the SurveyTicket key by WriteToStream and ReadFromStream.
 */
using System.ComponentModel;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Framework;
using Alvovio.ServiceDesk.Im.Core.DataTypes;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    [ComponentName("Save Customer Survey Ticket")]
    public class SaveCustomerSurveyTicketComponent : CustomerSurveyProcessComponent
    {
        private VariableOrValueDataType _surveyTicket = new VariableOrValueDataType(typeof(CustomerSurvey));

        [VariableType(typeof(CustomerSurvey))]
        [Category("Input")]
        public VariableOrValueDataType SurveyTicket
        {
            get { return _surveyTicket; }
            set { _surveyTicket = value; }
        }

        #region Abstract Class Implementation

        public override void DoRun(CustomerSurveyDataService surveyDataService, IData data)
        {
            var surveyTicket = SurveyTicket.GetValue<CustomerSurvey>(data);

            // This component sets no output variable, so nothing from the save is passed back into
            // the workflow data.
            surveyDataService.CreateOrUpdateCustomerSurveyTicket(surveyTicket);
        }

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);

            info.AddValue("SurveyTicket", SurveyTicket);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);

            SurveyTicket = info.GetValue<VariableOrValueDataType>("SurveyTicket");
        }

        #endregion
    }
}
