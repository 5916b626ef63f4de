/*
 * Looks up incidents submitted between two dates for an exchange queue and stores the result in
 * the data under a configurable variable name. Run reads the queue name and both dates, passes the
 * dates as sortable strings to IncidentDBComponents, and picks an outgoing path from the result.
 * MethodCanReturnNull decides which paths GetConnectionPaths offers and whether a null result
 * leaves by NoResult or throws. The stream methods persist the five settings by key, and
 * GetAddedData declares the result variable on the Done path only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.PropertySheets;
using LogicBase.Framework;
using System.Data;
using System.Globalization;
using SD.Components.DB;

namespace SD.Components.DB
{
    [Serializable, ServiceContext("ServiceDesk"), ComponentCategory("ServiceDesk.Data.Incidents"), PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    public class GetIncidentsCreatedByDate : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        #region Constants

        // Run returns one of these path names, so they must match what GetConnectionPaths lists.
        public const string DonePath = "Done";
        public const string NoResultPath = "NoResult";

        #endregion

        #region Constructors

        public GetIncidentsCreatedByDate()
        {
        }

        #endregion

        #region Fields

        private VariableOrValueDataType _firstDate = new VariableOrValueDataType(typeof(DateTime));

        private VariableOrValueDataType _lastDate = new VariableOrValueDataType(typeof(DateTime));

        private VariableOrValueDataType _exchangeQueueName = new VariableOrValueDataType(typeof(string));

        // Defaults to false, so a new component offers only the Done path and treats a null result
        // as an error.
        private bool _canReturnNull;

        private string _resultName = "IncidentsResults";

        #endregion

        #region Properties

        [Category("input"), VariableType(typeof(DateTime))]
        public VariableOrValueDataType firstDate
        {
            get { return _firstDate; }
            set
            {
                this._firstDate = value;
                IsValid(true);
            }
        }

        [Category("input"), VariableType(typeof(DateTime))]
        public VariableOrValueDataType lastDate
        {
            get { return _lastDate; }
            set
            {
                this._lastDate = value;
                IsValid(true);
            }
        }

        [Category("input"), VariableType(typeof(string))]
        public VariableOrValueDataType exchangeQueueName
        {
            get { return _exchangeQueueName; }
            set
            {
                _exchangeQueueName = value;
                IsValid(true);
            }
        }

        [Category("output")]
        public bool MethodCanReturnNull
        {
            get { return _canReturnNull; }
            set { _canReturnNull = value; }
        }

        /// <summary>
        /// Get/Set variable name
        /// </summary>
        [Category("output"), VariableType(typeof(IncidentSearchResult), true, true), Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string ResultVariableName
        {
            get { return _resultName; }
            set
            {
                _resultName = value;
                IsValid(true);
            }
        }

        #endregion

        #region Method Overrides

        // Only the queue name is required; the two dates are not checked here.
        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList resultList = new InvalidReasonsList();

            if (!exchangeQueueName.IsFilledIn())
            {
                resultList.Add(new InvalidReason(this, "exchangeQueueName must be filled in", BreakLevel.Fatal, "exchangeQueueName"));
            }

            return resultList.GetInvalidReasons();
        }

        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream)
        {
            base.WriteToStream(stream);

            stream.AddValue("_canReturnNull", _canReturnNull);
            stream.AddValue("_firstDate", _firstDate);
            stream.AddValue("_lastDate", _lastDate);
            stream.AddValue("_exchangeQueueName", _exchangeQueueName);
            stream.AddValue("_resultName", _resultName);
        }

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream)
        {
            base.ReadFromStream(stream);

            // Reads back the same keys that WriteToStream writes, after the base state has been
            // read.
            _canReturnNull = stream.GetBoolean("_canReturnNull");
            _firstDate = (VariableOrValueDataType)stream.GetValue("_firstDate", typeof(VariableOrValueDataType));
            _lastDate = (VariableOrValueDataType)stream.GetValue("_lastDate", typeof(VariableOrValueDataType));
            _exchangeQueueName = (VariableOrValueDataType)stream.GetValue("_exchangeQueueName", typeof(VariableOrValueDataType));
            _resultName = stream.GetString("_resultName");
        }

        public override string[] GetConnectionPaths()
        {
            if (MethodCanReturnNull)
                return new string[] { DonePath, NoResultPath };
            else
                return new string[] { DonePath };
        }

        public override string Run(IData data)
        {
            try
            {
                string exchangeQueue = (string)exchangeQueueName.GetValue(data);

                // The dates are passed through as given, with no check that the first date comes
                // before the last.
                DateTime fDate = (DateTime)firstDate.GetValue(data);
                DateTime lDate = (DateTime)lastDate.GetValue(data);

                string resultKey = ResultVariableName;

                // Both dates are passed as strings in the invariant sortable format, so the format
                // does not depend on the current culture of the running thread.
                data[resultKey] = IncidentDBComponents.GetIncidentSubmittedByDateRange(exchangeQueue, fDate.ToString("s", CultureInfo.InvariantCulture), lDate.ToString("s", CultureInfo.InvariantCulture));

                // Only null is tested, so any non-null value goes to Done. A null result goes to
                // NoResult when MethodCanReturnNull is set and raises an exception otherwise.
                if (data[resultKey] == null && MethodCanReturnNull)
                    return NoResultPath;
                else if (data[resultKey] == null && MethodCanReturnNull == false)
                {
                    Exception ex = new Exception("Null return is not allowed");

                    // The error is logged here, and the catch below then logs its message again at
                    // debug level before rethrowing.
                    if (IsErrorEnabled)
                        LogError(data, ex);

                    throw ex;
                }

                return DonePath;
            }
            catch (Exception e)
            {
                // This log is not guarded by IsDebugEnabled, and the bare throw keeps the original
                // stack trace.
                LogDebug(data, e.Message);
                throw;
            }
        }

        public DataDefinition[] GetAddedData(string path)
        {
            List<DataDefinition> list = new List<DataDefinition>();

            // Nothing is declared for NoResult, where the variable holds null. An empty variable
            // name declares nothing on any path.
            if (!string.IsNullOrEmpty(ResultVariableName) && path == DonePath)
                list.Add(new DataDefinition(ResultVariableName, typeof(IncidentSearchResult), true));

            return list.ToArray();
        }

        #endregion

    }
}
