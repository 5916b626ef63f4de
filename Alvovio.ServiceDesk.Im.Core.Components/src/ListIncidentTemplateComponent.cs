/*
 * Fetches the incident template list from the incident data service and stores the result in the
 * workflow variable named by TemplateListVariable, which defaults to TemplateList. GetAddedData
 * appends that variable, typed IncidentTemplate, to the base class definitions so later components
 * can bind to it, and the variable name is persisted under the TemplateListVariable key.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Framework;
using Alvovio.ServiceDesk.Im.Core.DataTypes;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    [ComponentName("List Incident Templates")]
    public class ListIncidentTemplateComponent : IncidentProcessComponent
    {

        private string _templateListVariable = "TemplateList";

        [Category("Output")]
        [VariableType(typeof(IncidentTemplate), true, true)]
        public string TemplateListVariable
        {
            get { return _templateListVariable; }
            set { _templateListVariable = value; }
        }

        public override void DoRun(IncidentManagementDataService imDataService, IData data)
        {
            // Replaces any existing value in the variable with the service's result; no filtering
            // happens here.
            data[TemplateListVariable] = imDataService.ListIncidentTemplates();
        }

        public override DataDefinition[] GetAddedData()
        {
            return (new List<DataDefinition>(base.GetAddedData()) { 
                    new DataDefinition(TemplateListVariable, typeof (IncidentTemplate), true)
                }).ToArray();
        }

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("TemplateListVariable", TemplateListVariable);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);
            TemplateListVariable = info.GetString("TemplateListVariable");
        }
    }
}
