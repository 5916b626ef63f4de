/*
 * Reads all incident grouping names from the incident data service and writes them into the run
 * data under the variable named by ResultObjectVariable, storing null instead when there are none.
 * GetAddedData declares that variable with type string so later workflow steps can bind to it. The
 * variable name is persisted under the key "_resultObjectVariable".
 */
using System;
using System.Text;
using LogicBase.Core;
using LogicBase.Core.Ensemble.Common;
using LogicBase.Core.Data;
using LogicBase.Core.PropertySheets;
using System.ComponentModel;
using System.Linq;
using LogicBase.Core.Ensemble.ReportingStorageGateway;
using LogicBase.Core.Licensing.New.Attributes;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    [ServiceContext("ServiceDesk")]
    [PropertyPageJoin("Inputs", "Definition", "Message ID")]
    public class GetAllIncidentGroupings : IncidentProcessComponent
    {
        private string _resultObjectVariable;

        [Editor(typeof(LogicBase.Core.Data.TypeEditors.VariableTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Category("Outputs")]
        [VariableType(typeof(string), true, true)]
        public string ResultObjectVariable
        {
            get { return _resultObjectVariable; }
            set { _resultObjectVariable = value; IsValid(true); }
        }
        
        public override void DoRun(IncidentManagementDataService imDataService, IData data)
        {
            string[] allGroups = imDataService.GetAllIncidentGroupings();
            // The query only enumerates allGroups, so count equals the array length. A null result
            // from the service would throw ArgumentNullException at the query.
            var groups = from s in allGroups select s;
            int count = groups.Count();

            if (count > 0)
            {
                // Later steps therefore see either a non-empty array or null, never an empty
                // array.
                data[_resultObjectVariable] = allGroups;
            }
            else
            data[_resultObjectVariable] = null;
        }

        #region Persistable Members
        public override void WriteToStream(LogicBase.Framework.ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("_resultObjectVariable", _resultObjectVariable);
        }

        public override void ReadFromStream(LogicBase.Framework.ObjectReadStream info)
        {
            base.ReadFromStream(info);
            // The key read here must match the one WriteToStream writes, after the base class has
            // read its own values.
            _resultObjectVariable=info.GetString("_resultObjectVariable") ;
        }
        #endregion

        public override DataDefinition[] GetAddedData()
        {
            return new[]{
				new DataDefinition(ResultObjectVariable, typeof (string), true)
			};
        }
    }
}
