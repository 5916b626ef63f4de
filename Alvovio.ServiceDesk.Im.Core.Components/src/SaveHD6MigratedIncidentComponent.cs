/*
 * Saves one HD6 migrated incident as a process step. When run, it reads the Hd6MigratedIncident
 * held by the MigratedIncident input out of the current data and passes it to the migration data
 * service, which creates or updates the matching ticket. WriteToStream stores the input setting
 * and ReadFromStream restores it under the same key.
 */
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.Configuration;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.Dx;
using LogicBase.Framework;
using Alvovio.ServiceDesk.Im.Core.DataTypes;
using System.ComponentModel;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    /// <summary>
    /// SaveHd6MigratedIncidentComponent
    /// </summary>
    [ComponentName("Save HD6 Migrated Incident")]
    public class SaveHd6MigratedIncidentComponent : Hd6MigrationProcessComponent
    {
        /// <summary>
        /// The input is typed to Hd6MigratedIncident from the start, so it has that type before any
        /// saved configuration is read.
        /// </summary>
        private VariableOrValueDataType _migratedIncident = new VariableOrValueDataType(typeof(Hd6MigratedIncident));

        [Category("Input")]
        [VariableType(typeof(Hd6MigratedIncident))]
        public VariableOrValueDataType MigratedIncident
        {
            get
            {
                return _migratedIncident;
            }

            set
            {
                _migratedIncident = value;
            }
        }

        public override void DoRun(Hd6MigratedIncidentDataService migrationDataService, IData data)
        {
            // The value is taken from the data passed to this run, not stored on the component, so
            // each run saves whatever the input resolves to at that moment.
            Hd6MigratedIncident migratedIncident = this.MigratedIncident.GetValue<Hd6MigratedIncident>(data);

            migrationDataService.CreateOrUpdateHelpdesk6IncidentTicket(migratedIncident);
        }

        public override void WriteToStream(ObjectWriteStream info)
        {
            // The base state goes first here and is read first in ReadFromStream, and both methods
            // use the "MigratedIncident" key; changing either order or key breaks restoring saved
            // components.
            base.WriteToStream(info);

            info.AddValue("MigratedIncident", this.MigratedIncident);
        }

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);

            this.MigratedIncident = info.GetValue<VariableOrValueDataType>("MigratedIncident");
        }
    }
}
