/*
 * A workflow component under the name "Create Service Queue Assignment". Its DoRun receives the
 * incident data service prepared by the base class's Run, but the body uses neither it nor the run
 * data, so running it changes nothing.
 */
using System.Collections.Generic;
using LogicBase.Core;
using Alvovio.ServiceDesk.Im.Core.DataTypes;
using LogicBase.Core.Ensemble.Common;
using LogicBase.Core.Data;
using LogicBase.Core.Ensemble.ReportingStorageGateway;
using LogicBase.Framework.Utilities;


namespace Alvovio.ServiceDesk.Im.Core.Components
{
    [ComponentName("Create Service Queue Assignment")]
    public class CreateServiceQueueAssignment : IncidentProcessComponent
    {
        public override void DoRun(IncidentManagementDataService imDataService, IData data)
        {
        }
    }
}
