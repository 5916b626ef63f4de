/*
 * Workflow step that writes a change task id onto the change-management record tied to a change
 * request workflow. Run resolves each of the three variable-or-value inputs against the run's
 * data. It then hands them to ChangeRequestDBComponents.AddChangeTaskIdToChange, which issues the
 * update through the named exchange. On success the step leaves by the Done path, and it adds no
 * variables to the data; any failure is logged at debug level and rethrown. The inputs are saved
 * and restored by WriteToStream and ReadFromStream under matching keys.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LogicBase.Components.Default.Security;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Messaging;
using LogicBase.Core.Messaging.Implementations;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Security;
using LogicBase.Framework;
using SD.Components.DB;
using SD.DataTypesCore.Data.Change;

namespace SD.Components.DB
{
    /// <summary>
    /// implementation of AddChangeTaskIdToChangeComponent
    /// </summary>
    [Serializable]
    [ComponentCategory("ServiceDesk.Data.Changes")]
    [ServiceContext("ServiceDesk")]
    [PropertyPageJoin("Params Usage", new string[] { "input params", "output params" })]
    public class AddChangeTaskIdToChangeComponent : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {
        #region Properties

        // Name of the exchange queue that ChangeRequestDBComponents looks up; it is resolved on
        // each run, so it can come from a variable or a fixed value.
        private VariableOrValueDataType _exchangeQueueName = new VariableOrValueDataType(typeof(string));
        [Category("input")]
        [VariableType(typeof(string))]
        [PropertyIndex(0)]
        public VariableOrValueDataType exchangeQueueName
        {
            get { return _exchangeQueueName; }
            set
            {
                _exchangeQueueName = value;
                // Each setter calls IsValid(true), so the component's validation state is
                // refreshed whenever an input is replaced.
                IsValid(true);
            }
        }

        private VariableOrValueDataType _changeTaskId = new VariableOrValueDataType(typeof(string));
        [VariableType(typeof(string))]
        [Category("input")]
        [PropertyIndex(1)]
        public VariableOrValueDataType changeTaskId
        {
            get { return _changeTaskId; }
            set
            {
                _changeTaskId = value;
                IsValid(true);
            }
        }

        // Matched against the tracking_id column to choose which rows receive the task id.
        private VariableOrValueDataType _changeRequestWorkflowId = new VariableOrValueDataType(typeof(string));
        [VariableType(typeof(string))]
        [Category("input")]
        [PropertyIndex(2)]
        public VariableOrValueDataType changeRequestWorkflowId
        {
            get { return _changeRequestWorkflowId; }
            set
            {
                _changeRequestWorkflowId = value;
                IsValid(true);
            }
        }

        #endregion

        #region Overriden methods

        /// <summary>
        /// Basic validation
        /// </summary>
        /// <returns></returns>
        protected override InvalidReason[] RunValidation()
        {
            return base.RunValidation();
        }

        /// <summary>
        /// Writes to stream
        /// </summary>
        /// <param name="stream"></param>
        public override void WriteToStream(ObjectWriteStream stream)
        {
            // The key strings written here must match those read back in ReadFromStream, or saved
            // values will not return to the same fields.
            base.WriteToStream(stream);
            stream.AddValue("_exchangeQueueName", _exchangeQueueName);
            stream.AddValue("_changeTaskId", _changeTaskId);
            stream.AddValue("_changeRequestWorkflowId", _changeRequestWorkflowId);
        }

        /// <summary>
        /// Reads from stream
        /// </summary>
        /// <param name="stream"></param>
        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _exchangeQueueName = (VariableOrValueDataType)stream.GetValue("_exchangeQueueName", typeof(VariableOrValueDataType));
            _changeTaskId = (VariableOrValueDataType)stream.GetValue("_changeTaskId", typeof(VariableOrValueDataType));
            _changeRequestWorkflowId = (VariableOrValueDataType)stream.GetValue("_changeRequestWorkflowId", typeof(VariableOrValueDataType));
        }

        public const string DonePath = "Done";
        public const string NoResultPath = "NoResult";

        // Only Done is exposed as an outgoing connection, matching the path Run returns on
        // success.
        public override string[] GetConnectionPaths()
        {
            return new string[] { DonePath };
        }

        public override string Run(IData data)
        {
            try
            {

                // GetValue resolves each input against this run's data. The string casts throw if
                // a resolved value is not a string, and a null value passes through as null.
                string exchangeName = (string)this.exchangeQueueName.GetValue(data);
                string taskId = (string)this.changeTaskId.GetValue(data);
                string trackId = (string)this.changeRequestWorkflowId.GetValue(data);

                ChangeRequestDBComponents.AddChangeTaskIdToChange(exchangeName, taskId, trackId);
                return DonePath;

            }
            catch (Exception ex)
            {
                // Only the message text is logged, at debug level; throw; rethrows the original
                // exception, so the workflow sees the failure with its stack intact.
                base.LogDebug(data, ex.Message);
                throw;
            }

        }

        // Returns an empty array for every path, so downstream steps see no new variables from
        // this component.
        public LogicBase.Core.Data.DataDefinition[] GetAddedData(string path)
        {
            List<LogicBase.Core.Data.DataDefinition> list = new List<LogicBase.Core.Data.DataDefinition>();
            return list.ToArray();
        }

        #endregion
    }
}
