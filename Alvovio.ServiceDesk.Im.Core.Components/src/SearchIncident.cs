/*
 * Runs an incident search as a process step and stores the result in the process data. The
 * SearchText input is resolved to a string, passed to the incident management data service, and
 * the result is written to the data entry named by IncidentSearchResult. GetAddedData declares
 * that same name with type IncidentTicket, so the output can be used by later steps. Both settings
 * are saved and restored under fixed keys after the base state.
 */
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.Configuration;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.Dx;
using LogicBase.Framework;
using Alvovio.ServiceDesk.Im.Core.DataTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    public class SearchIncident : IncidentProcessComponent
    {
        private VariableOrValueDataType _searchText = new VariableOrValueDataType(typeof(string));
        /// <summary>
        /// Holds the name of the output entry in the data, not the result itself; the default name
        /// is used until it is configured or restored.
        /// </summary>
        private string incidentSearchResult = "IncidentSearchResult";

        [VariableType(typeof(string))]
        [Category("Input")]
        public VariableOrValueDataType SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                _searchText = value;
            }
        }

        [VariableType(typeof(IncidentTicket), true, true)]
        [Category("Output")]
        public string IncidentSearchResult
        {
            get
            {
                return incidentSearchResult;
            }
            set
            {
                incidentSearchResult = value;
            }
        }

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);

            info.AddValue("SearchText", this.SearchText);
            // The output name is stored as a plain string, so ReadFromStream reads it with
            // GetString, while SearchText goes through GetValue.
            info.AddValue("IncidentSearchResult", this.IncidentSearchResult);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);

            this.SearchText = info.GetValue<VariableOrValueDataType>("SearchText");
            this.IncidentSearchResult = info.GetString("IncidentSearchResult");
        }

        public override void DoRun(IncidentManagementDataService imDataService, IData data)
        {
            // The search text is read as a string from the data of this run and passed on as it is
            // to SearchIncident.
            String incidentId = this.SearchText.GetString(data);
            // The result is stored under the current output name; if that name is changed, this
            // entry and the one declared in GetAddedData move together, because both read the same
            // property.
            data[IncidentSearchResult] = imDataService.SearchIncident(incidentId);
        }

        public override LogicBase.Core.Data.DataDefinition[] GetAddedData()
        {
            // Keeps every definition from the base component and adds one for the output name,
            // typed to IncidentTicket as in the property's VariableType attribute.
            return new List<DataDefinition>(base.GetAddedData()) { 
                new DataDefinition(IncidentSearchResult, typeof(IncidentTicket), true),
            }.ToArray();
        }
    }
}
