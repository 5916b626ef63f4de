using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Text;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.PropertySheets;
using LogicBase.Framework;
using Alvovio.Workflow.Components.ServiceDesk.Data;
using Alvovio.Workflow.Core;
using Alvovio.Workflow.Core.HelpdeskWS;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    /// <summary>
    /// Reads every saved comment of one ticket from the old help desk web service and joins them
    /// into a single string.
    /// </summary>
    [PropertyPageJoin("Configuration", "Inputs", "Outputs")]
    [ComponentName("Get HD6 Ticket History")]
    [ComponentCategory("Alvovio.ServiceDesk.HD6 Migration")]
    public class GetTicketHistoryFromHd6Component : AbstractBrarezaComponent, ISinglePathDataAdded
    {
        #region Properties

        private VariableOrValueDataType ticketID = new VariableOrValueDataType(typeof(string));
        private VariableOrValueDataType delimiter = new VariableOrValueDataType(typeof(string));
        private string result = "ticket_by_id";
        
        [Category("Inputs")]
        [VariableType(typeof(string))]
        [VariableOrValueNotEmptyRule]
        public VariableOrValueDataType TicketID
        {
            get { return ticketID; }
            set { ticketID = value; }
        }

        [Category("Inputs")]
        [VariableType(typeof(string))]
        public VariableOrValueDataType Delimiter
        {
            get { return delimiter; }
            set { delimiter = value; }
        }

        [Category("Outputs")]
        [VariableType(typeof(string), false, New = true)]
        [Editor(typeof(VariableTypeEditor), typeof(string))]
        [StringNotEmptyRule]
        public string Result
        {
            get { return result; }
            set { result = value; }
        }
        #endregion 

        #region Overrides

        /// <summary>
        /// This is the core logic used to carry out the comonent operation.
        /// </summary>
        /// <param name="data"></param>
        public override void Run(LogicBase.Core.Data.IData data)
        {
            try
            {

                //Get helpdesk webservice using protected method of the parent class.
                var client = (WebService)GetWebService(Constants.HelpdeskWS, data);
                //Get Ticket number
                var ticketNumber = (string)ticketID.GetValue(data);
                // Parsing the id as a long before it goes into the query means only an integer
                // text reaches the SQL; any other text throws and falls into the catch below.
                var ticketNumberValue = long.Parse(ticketNumber, NumberStyles.Integer, CultureInfo.InvariantCulture);
                //Will hold the value of history
                var strHost = new StringBuilder();
                //Formulate sql query.
                var query = String.Format("select comment from workitem where number = {0} order by version desc",
                    ticketNumberValue.ToString(CultureInfo.InvariantCulture));
                //log query
                if(IsDebugEnabled)
                    LogDebug(data, "executing query: " + query);
                //Execute the query via helpdesk webservice
                var result = client.ExecuteQuery(query, 1000000);
                //Loop through the returned tables
                foreach (DataTable table in result.Tables)
                {
                    //Loop through the row in the table.
                    foreach (DataRow row in table.Rows)
                    {
                        //Check if there is a specified delimiter
                        if (Delimiter != null && Delimiter.IsFilledIn())
                        {
                            //Append the comment and the seperator.
                            strHost.Append((string)row["comment"]);
                            // The delimiter is appended after every comment, including the last,
                            // so the result ends with one delimiter. For example, comments "a" and
                            // "b" with ";" give "a;b;".
                            strHost.Append((string)Delimiter.GetValue(data));

                        }
                        else
                            strHost.AppendLine((string)row["comment"]); //Append a line break instead.

                    }

                }
                //return the string result
                data[this.result] = strHost.ToString();
            }
            catch (System.Exception e)
            {
                //Check if error info is enabled
                if (IsErrorEnabled)
                {
                    //Log the exception if possible.
                    LogError(data, "Exception at Run method with message :" + e.Message);
                }
                // On failure the output variable gets an empty string, as it is declared as a
                // string.
                data[this.result] = string.Empty;
            }
        }

        /// <summary>
        /// Adds no checks of its own; it only passes on the base class reasons.
        /// </summary>
        protected override InvalidReason[] RunValidation()
        {
            //Get invalid reasons
            var invalidReasons = new InvalidReasonsList();
            var baseValidationReasons = base.RunValidation();
            //add base validation reasons
            if (baseValidationReasons != null && baseValidationReasons.Length > 0)
                invalidReasons.AddRange(baseValidationReasons);


            //return the reasons
            return invalidReasons.GetInvalidReasons();

        }

        #region ISinglePathComponent implementation

        /// <summary>
        /// Reads the object's properties from storage
        /// </summary>
        /// <param name="stream">The source to read from</param>
        public override void ReadFromStream(ObjectReadStream stream)
        {
            // You must call the base class implementation
            base.ReadFromStream(stream);

            // Read the custom properties from storage
            ticketID = (VariableOrValueDataType)stream.GetValue("_ticketID", typeof(VariableOrValueDataType));
            // Older saved components may lack this key, so the delimiter keeps its empty default
            // when it is absent.
            if (stream.ContainsValue("_delimiter")) delimiter = (VariableOrValueDataType)stream.GetValue("_delimiter", typeof(VariableOrValueDataType));
            result = stream.GetString("result");
        }

        /// <summary>
        /// Writes the object's properties to storage
        /// </summary>
        /// <param name="stream">The destination to write to</param>
        public override void WriteToStream(ObjectWriteStream stream)
        {
            // You must call the base class implementation
            base.WriteToStream(stream);

            // Write the custom properties to storage
            stream.AddValue("_ticketID", ticketID);
            stream.AddValue("_delimiter", delimiter);
            stream.AddValue("result", result);
        }

        #endregion


        #region ISinglePathDataAdded Members

        /// <summary>
        /// Declares the output variable as a single string, not a list.
        /// </summary>
        public DataDefinition[] GetAddedData()
        {
            return new DataDefinition[] {new DataDefinition(Result, typeof (string),false )};
        }


        #endregion

        #endregion
    }
}
