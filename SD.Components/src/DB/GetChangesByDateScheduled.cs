using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using LogicBase.Core;
using LogicBase.Framework;
using System.ComponentModel;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Licensing.New.Attributes;

namespace SD.Components.DB
{
    /// <summary>
    /// This component retrieves all Change Requests that were scheduled within a specified date range.
    /// </summary>
    [Serializable]
    [ComponentCategory("ServiceDesk.Data.Changes")]
    [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    [ServiceContext("ServiceDesk")]
    public class GetChangesByDateScheduled : AbstractMultiPathProcessComponent, IStorable, IMultiPathDataAdded
    {
        // The path names are stored in saved workflow connections, so renaming them breaks
        // existing workflows.
        public const string DonePath = "Done";
        public const string NoResultPath = "NoResult";

        #region private member declarations

        // The default is false, so unless this is enabled a null result raises an error instead of
        // taking NoResult.
        private bool _canReturnNull = false;
        private VariableOrValueDataType _firstDate = new VariableOrValueDataType(typeof(DateTime));
        private VariableOrValueDataType _lastDate = new VariableOrValueDataType(typeof(DateTime));
        private VariableOrValueDataType _exchangeQueueName = new VariableOrValueDataType(typeof(string));
        // This default name lets the StringNotEmptyRule pass on a newly dropped component.
        private string _resultName = "ChangeRequestResults";

        #endregion


        #region component properties

        /// <summary>
        /// Tells if the null value will be excepted as output value.
        /// If the value is set to TRUE, then the component is able to return null without an error.
        /// </summary>
        [Category("output")]
        public bool MethodCanReturnNull
        {
            get { return _canReturnNull; }
            // Changing this alters the set of paths but does not re-run validation, unlike the
            // other setters.
            set { _canReturnNull = value; }
        }

        /// <summary>
        ///  This is the beginning date of the range entered by the user
        /// </summary>
        [Category("input")]
        [VariableType(typeof(DateTime))]
        public VariableOrValueDataType firstDate
        {
            get { return _firstDate; }
            set { _firstDate = value; IsValid(true); }
        }


        /// <summary>
        /// This is the last date of the range entered by the user
        /// </summary>
        [Category("input")]
        [VariableType(typeof(DateTime))]
        public VariableOrValueDataType lastDate
        {
            get { return _lastDate; }
            set { _lastDate = value; IsValid(true); }
        }


        /// <summary>
        /// The name of the queue that we are going to put our request on. This queue corresponds to a message exchange that has been configured an is ready for use                
        /// </summary>
        [Category("input")]
        [VariableType(typeof(string))]
        public VariableOrValueDataType exchangeQueueName
        {
            get { return _exchangeQueueName; }
            set { _exchangeQueueName = value; IsValid(true); }
        }




        /// <summary>
        /// The name of the variable to hold the retrieved change request search results
        /// </summary>		
        [Category("output")]
        [VariableType(typeof(ChangeRequestSearchResult), true, true)]
        [Editor(typeof(VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [StringNotEmptyRule("'ResultVariableName' must be supplied")]
        public string ResultVariableName
        {
            get { return _resultName; }
            set { _resultName = value; IsValid(true); }
        }

        #endregion

        #region validation
        /// <summary>
        /// Validation to ensure the necessary inputs are set
        /// </summary>
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList invalidReasons = new InvalidReasonsList();
            //let's make sure our queue name is set that is not null and is also not a whitespace
            if (!exchangeQueueName.IsFilledIn())
            {
                // The Save break level blocks saving the workflow until a queue name is entered.
                invalidReasons.Add(new InvalidReason(this, "exchangeQueueName must be filled in", BreakLevel.Save, "exchangeQueueName"));
            }

            // retrived all the invalidReasons and return
            return invalidReasons.GetInvalidReasons();
        }
        #endregion


        #region AbstractEventTrigger Members

        /// <summary>
        /// Returns all possible output paths
        /// </summary>
        public override string[] GetConnectionPaths()
        {
            // The NoResult path is offered only when a null result is allowed, which matches the
            // branches in Run.
            if (MethodCanReturnNull)
            {
                return new string[] { DonePath, NoResultPath };
            }
            else
            {
                return new string[] { DonePath };
            }
        }

        #endregion

        #region IStorable Members

        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);

            // The keys must match ReadFromStream exactly, because a missing or renamed key breaks
            // loading.
            stream.AddValue("_canReturnNull", _canReturnNull);
            stream.AddValue("_firstDate", _firstDate);
            stream.AddValue("_lastDate", _lastDate);
            stream.AddValue("_exchangeQueueName", _exchangeQueueName);
            stream.AddValue("_resultName", _resultName);
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);

            // The order of reads does not matter, but every key written by WriteToStream has to be
            // read back here.
            _canReturnNull = stream.GetBoolean("_canReturnNull");
            _firstDate = (VariableOrValueDataType)stream.GetValue("_firstDate", typeof(VariableOrValueDataType));
            _lastDate = (VariableOrValueDataType)stream.GetValue("_lastDate", typeof(VariableOrValueDataType));
            _exchangeQueueName = (VariableOrValueDataType)stream.GetValue("_exchangeQueueName", typeof(VariableOrValueDataType));
            _resultName = stream.GetString("_resultName");
        }

        #endregion


        #region Run Method

        // The result variable is assigned before the null checks, so it is set to null even when
        // the run then throws.
        public override string Run(IData data)
        {
            //try a retrieval of the data
            try
            {
                //let's first grab the params we need for this method
                string exchangeQueueName = (string)this.exchangeQueueName.GetValue(data);
                // The cast to DateTime throws if the variable holds another type, and the catch
                // below logs that and rethrows.
                DateTime firstDate = (DateTime)this.firstDate.GetValue(data);
                DateTime lastDate = (DateTime)this.lastDate.GetValue(data);
                string resultName = ResultVariableName;

                //give the retrieaval a shot
                data[resultName] = ChangeRequestDBComponents.GetChangeRequestsByDateScheduled(exchangeQueueName, firstDate.ToString("s", CultureInfo.InvariantCulture), lastDate.ToString("s", CultureInfo.InvariantCulture));

                //let's be sure we get what we expect as well
                if (data[resultName] == null && MethodCanReturnNull)
                {
                    //OK if we get a null and we know that that's fine, let's let 'em know
                    return NoResultPath;
                }

                // A null result with nulls disallowed is logged as an error here, then logged
                // again at debug level by the catch before it is rethrown.
                if (data[resultName] == null && !MethodCanReturnNull)
                {
                    Exception ex = new Exception("Null return is not allowed");
                    if (IsErrorEnabled) LogError(data, ex);
                    throw ex;
                }

                //we don't have errors and not null return, clean and true, let's let 'em know
                return DonePath;
            }
            catch (Exception ex)
            {
                //an error occured, let's bubble that up                
                LogDebug(data, ex.Message);
                // A bare throw keeps the original stack trace.
                throw;
            }
        }
        #endregion


        #region IMultiPathDataAdded Members

        // The output is declared only on Done; NoResult adds nothing because the variable is null
        // on that path.
        public LogicBase.Core.Data.DataDefinition[] GetAddedData(string path)
        {
            //let's see what the added data is
            List<DataDefinition> addedData = new List<DataDefinition>();

            //if we're not null and not whitespace and this is done, let's add to the list
            if (ResultVariableName != null && ResultVariableName != "" && path == DonePath)
                addedData.Add(new DataDefinition(ResultVariableName, typeof(ChangeRequestSearchResult), true));

            return addedData.ToArray();
        }

        #endregion
    }
}
