/*
 * Loads every change request that is not completed into a process variable and chooses an outgoing
 * path from whether anything came back. Run resolves the queue name and hands it to
 * ChangeRequestDBComponents.GetChangeRequestsNotCompleted. It stores the result under
 * ResultVariableName, then inspects that stored value. MethodCanReturnNull decides both which
 * paths GetConnectionPaths offers and whether a null result leads to the NoResult path or to an
 * exception. GetAddedData declares the result variable only on the Done path, the one path where
 * Run treats the result as present.
 */
using System;
using System.Collections.Generic;
using System.Text;

using LogicBase.Core;
using LogicBase.Framework;

using System.ComponentModel;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using System.Drawing.Design;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.PropertySheets;

using Brareza.ServiceDesk.Lib;
using Brareza.ServiceDesk.Data;

using System.Security.Principal;

using SD.Data;
using Brareza.ServiceDesk.SDK.Legacy.NET.Security;
using LogicBase.Core.Licensing.New.Attributes;
using System.Data;
using Brareza.ServiceDesk.Legacy.Common.Security;

namespace SD.Components.DB
{
    [Serializable]
    [ComponentCategory("ServiceDesk.Data.Changes")]
    [ServiceContext("ServiceDesk")]
    [PropertyPageJoin("Params Usage", "input params", "output params")]
    public class GetAllChangesNotComplete : AbstractMultiPathProcessComponent, IMultiPathDataAdded
    {

        #region Members
        /// <summary>
        /// Shared by Run, GetConnectionPaths and GetAddedData. Run returns NoResultPath only when
        /// MethodCanReturnNull is true, which is also the only case where that path is offered.
        /// </summary>
        public const string DonePath = "Done";
        public const string NoResultPath = "NoResult";

        private bool _canReturnNull = false;

        private VariableOrValueDataType _exchangeQueueName = new VariableOrValueDataType(typeof(String));

        


        #endregion
        #region Properties

        [Category("output")]
        public bool MethodCanReturnNull
        {
            get { return _canReturnNull; }
            set { _canReturnNull = value;}
        }
        [Category("input")]
        [VariableType(typeof(string))]
        public VariableOrValueDataType exchangeQueueName
        {
            get
            {
                return _exchangeQueueName;
            }
            set
            {
                _exchangeQueueName = value;
                IsValid(true);
            }
        }
        private string _resultName = "ChangeRequestResults";

        [Category("output"),Editor(typeof(VariableTypeEditor), typeof(UITypeEditor))]
        [VariableType(typeof(ChangeRequestSearchResult), true, true)]
        [StringNotEmptyRule("'ResultVariableName' must be supplied")]
        public string ResultVariableName
        {
            get
            {
                return _resultName;
            }
            set
            {
                _resultName = value;
                IsValid(true);
            }
        }



        #endregion

        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList reasons = new InvalidReasonsList();
            // Only the queue name is checked here; an unfilled queue name yields one reason that
            // names the exchangeQueueName property.
            if (!exchangeQueueName.IsFilledIn())
                reasons.Add(new InvalidReason(this, "exchangeQueueName must be filled in", BreakLevel.Any, "exchangeQueueName"));
            return reasons.GetInvalidReasons();
        }
        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("_canReturnNull", _canReturnNull);
            stream.AddValue("_exchangeQueueName", _exchangeQueueName);
            stream.AddValue("_resultName", _resultName);
        }

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _canReturnNull = stream.GetBoolean("_canReturnNull");
            _exchangeQueueName = (VariableOrValueDataType)stream.GetValue("_exchangeQueueName",typeof(VariableOrValueDataType));
            _resultName = stream.GetString("_resultName");
        }

        /// <summary>
        /// With MethodCanReturnNull true the component offers Done and NoResult. With it false it
        /// offers only Done, because a null result then throws instead of taking a path.
        /// </summary>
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


                string myQueueName = (string)exchangeQueueName.GetValue(data);
                String searchResultsName = ResultVariableName;

                // The null checks below read the value back from data under the same name rather
                // than keeping it in a local.
                data[searchResultsName] = ChangeRequestDBComponents.GetChangeRequestsNotCompleted(myQueueName);

                if (data[searchResultsName] == null && MethodCanReturnNull)
                {
                    //Everything worked fine... however nothing was returned...
                    return NoResultPath;
                }
                else if (data[searchResultsName] == null && !MethodCanReturnNull)
                {
                    // When null is not allowed, this error is logged if error logging is on and
                    // then thrown. The catch below also logs its message at debug level before
                    // rethrowing it.
                    Exception err = new Exception("Null return is not allowed");
                    if (IsErrorEnabled)
                        LogError(data, err);
                    throw err;
                }
                else
                {
                    return DonePath;
                }
            }
            catch(Exception err)
            {
                // A bare throw rethrows the caught exception with its original stack trace.
                // Callers therefore see lookup failures as well as the null-return error.
                LogDebug(data, err.Message);
                throw;
            }
        }


        /// <summary>
        /// Declares the result variable for later steps only on the Done path and only when a name
        /// is set. For NoResult, or for an empty name, the returned array is empty.
        /// </summary>
        public DataDefinition[] GetAddedData(string path)
        {
            List<DataDefinition> retVal = new List<DataDefinition>();

            if (ResultVariableName != null && ResultVariableName != "" && path == DonePath)
                retVal.Add(new DataDefinition(ResultVariableName, typeof(ChangeRequestSearchResult), true));

            return retVal.ToArray();
        }
    }
}
