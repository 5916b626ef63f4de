/*
 * Saves a remediation request as a process step in the ServiceDesk context. When run, it takes the
 * RemediationRequest from the RemediationRequest input, using the current data, and hands it to
 * the remediation data service to create or update it. The input setting is written after the base
 * state and read back in the same order under the "RemediationRequest" key.
 */
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.Configuration;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.Dx;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Framework;
using Alvovio.ServiceDesk.Im.Core.DataTypes;
using System.ComponentModel;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    /// <summary>
    /// SaveRemediationRequestComponent
    /// </summary>
    [ComponentName("Save Remediation Request")]
    [ServiceContext("ServiceDesk")]
    public class SaveRemediationRequestComponent : RemediationProcessComponent
    {
        /// <summary>
        /// The input is typed to RemediationRequest from the start, so it carries that type before
        /// any saved setting replaces it.
        /// </summary>
        private VariableOrValueDataType _remediationRequest = new VariableOrValueDataType(typeof(RemediationRequest));

        [Category("Input")]
        [VariableType(typeof(RemediationRequest))]
        public VariableOrValueDataType RemediationRequest
        {
            get
            {
                return _remediationRequest;
            }
            set
            {
                _remediationRequest = value;
            }
        }

        public override void DoRun(RemediationDataService rDataService, IData data)
        {
            // The request is resolved from the data passed to this run, so each run saves whatever
            // the input points to at that moment.
            RemediationRequest remediationRequest = this.RemediationRequest.GetValue<RemediationRequest>(data);

            rDataService.CreateOrUpdateRemediationRequest(remediationRequest);
        }

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);

            // The key must match the one read in ReadFromStream, and both methods call the base
            // first, or a saved component reloads the wrong value.
            info.AddValue("RemediationRequest", this.RemediationRequest);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);

            this.RemediationRequest = info.GetValue<VariableOrValueDataType>("RemediationRequest");
        }
    }
}
