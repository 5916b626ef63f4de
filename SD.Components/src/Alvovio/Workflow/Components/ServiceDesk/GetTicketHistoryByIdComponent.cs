/*
 * Fetches a ticket's comments through the helpdesk web service and stores them, joined into one
 * string, in a workflow output variable. Run resolves the ticket ID against the workflow data,
 * checks that it is numeric, queries the comments and concatenates every returned row. Any
 * exception is logged and leaves an empty string in the output. ReadFromStream and WriteToStream
 * persist the same three settings under matching keys. GetAddedData declares the output variable
 * as a string so later steps can see it.
 */
namespace Alvovio.Workflow.Components.ServiceDesk
{
    using LogicBase.Core;
    using LogicBase.Core.Data.DataTypes;
    using LogicBase.Core.Data.TypeEditors;
    using LogicBase.Core.PropertySheets;
    using LogicBase.Framework;
    using Alvovio.Workflow.Core;
    using Alvovio.Workflow.Data.Facade;
    using Alvovio.Workflow.Data.QueryBuilder.Grammar.Constructs;
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Globalization;
    using System.Text;


    [PropertyPageJoin("Configuration", new string[] { "Inputs", "Outputs" })]
    [HideIfNSVersionNotRegistered(Core.Version.Any)]
    public class GetTicketHistoryByIdComponent : AbstractBrarezaComponent, ISinglePathDataAdded, ISinglePathComponent, IOrchestrationComponent, IValidWithNofication
    {
        private VariableOrValueDataType ticketID = new VariableOrValueDataType(typeof(string));
        private VariableOrValueDataType delimiter = new VariableOrValueDataType(typeof(string));
        // Default name of the output variable; the StringNotEmptyRule on Result keeps it from
        // being blank at design time.
        private string result = "ticket_by_id";


        [Category("Inputs"), VariableTypeAttribute(typeof(string)), VariableOrValueNotEmptyRule]
        public VariableOrValueDataType TicketID
        {
            get { return this.ticketID; }
            set { this.ticketID = value; }
        }
        [Category("Inputs"), VariableTypeAttribute(typeof(string))]
        public VariableOrValueDataType Delimiter
        {
            get { return this.delimiter; }
            set { this.delimiter = value; }
        }

        [Category("Outputs"), Editor(typeof(VariableTypeEditor), typeof(string)), StringNotEmptyRule, VariableType(typeof(string), false, New = true)]
        public string Result
        {
            get { return this.result; }
            set { this.result = value; }
        }

        public override void Run(LogicBase.Core.Data.IData data)
        {
            try
            {

                Core.HelpdeskWS.WebService proxy = (Core.HelpdeskWS.WebService)base.GetWebService(Alvovio.Workflow.Core.Constants.HelpdeskWS, data);

                string ticketID = (string)this.ticketID.GetValue(data);
                StringBuilder ticketHistory = new StringBuilder();

                long ticketNumber;
                // Parsing to a long before building the query means only an integer reaches the
                // query text: "1042" yields 1042, while "1042 or 1=1" throws a FormatException,
                // which the catch below turns into an empty output.
                if (!long.TryParse(ticketID, NumberStyles.Integer, CultureInfo.InvariantCulture, out ticketNumber))
                {
                    throw new FormatException("Ticket ID is not a valid number.");
                }

                // Descending version order puts the most recent comment first in the joined
                // result.
                string query = string.Format(CultureInfo.InvariantCulture, "select comment from workitem where number = {0} order by version desc", ticketNumber);
                                                                               
                if (IsDebugEnabled)
                {
                    LogDebug(data, "executing query: " + query);
                }

                DataSet ds = proxy.ExecuteQuery(query, 1000000);

                // Rows from every returned table are appended in order; if no rows come back, the
                // output is an empty string rather than an error.
                foreach (DataTable dt in ds.Tables)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        //delimiter provided, if no delimiter then normal AppendLine method
                        if (this.Delimiter != null && Delimiter.IsFilledIn())
                        {
                            ticketHistory.Append((string)dr["comment"]);
                            ticketHistory.Append((string)Delimiter.GetValue(data));
                        }
                        else
                        {
                            ticketHistory.AppendLine((string)dr["comment"]);
                        }
                    }
                }

                data[this.result] = ticketHistory.ToString();

            }
            catch (Exception ex)
            {
                if (IsErrorEnabled)
                {
                    LogError(data, "Exception at Run method with message :" + ex.Message);
                }

                // On failure the output variable holds an empty string, matching the declared
                // string type.
                data[this.result] = string.Empty;
            }
        }
        

        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList reasons = new InvalidReasonsList();
            InvalidReason[] baseReason = base.RunValidation();

            // The component adds no checks of its own here; the reasons come from the base class
            // and from the rule attributes on the properties.
            if (baseReason != null && baseReason.Length > 0)
            {
                reasons.AddRange(baseReason);
            }

            return reasons.GetInvalidReasons();            
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            this.ticketID = (VariableOrValueDataType)stream.GetValue("_ticketID", typeof(VariableOrValueDataType));

            // The key is optional on read, so a stream without it keeps the delimiter created by
            // the field initializer.
            if (stream.ContainsValue("_delimiter"))
                this.delimiter = (VariableOrValueDataType)stream.GetValue("_delimiter", typeof(VariableOrValueDataType));

            // Keys read here must match those written in WriteToStream, including "result" having
            // no leading underscore.
            this.result = stream.GetString("result");
        }

        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_ticketID", this.ticketID);
            stream.AddValue("_delimiter", this.delimiter);
            stream.AddValue("result", this.result);
            
        }
        public LogicBase.Core.Data.DataDefinition[] GetAddedData()
        {
            
            // The output is declared under whatever name Result currently holds, so renaming it
            // changes the variable that later workflow steps receive.
            return new LogicBase.Core.Data.DataDefinition[] { new LogicBase.Core.Data.DataDefinition(this.Result, typeof(string), false) };
        }
    }
}
