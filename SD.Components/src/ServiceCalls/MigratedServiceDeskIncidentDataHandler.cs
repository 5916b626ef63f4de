/*
 * Tells the data framework how to create values of the migrated service desk incident type and
 * which source types it can convert from.
 */
using System;
using LogicBase.Core.Data;

using Brareza.ServiceDesk.Data;
using SD.Components.DB;

namespace SD.Components.ServiceCalls
{
    public class MigratedServiceDeskIncidentDataHandler : AbstractDataHandler, IMultipleValueDataHandler
    {
        public override Type DataType
        {
            get { return typeof(MigratedServiceDeskIncident); }
        }

        /// <summary>
        /// With array true it returns an empty array of that type; otherwise Activator builds an
        /// instance, which needs a parameterless constructor.
        /// </summary>
        public override object CreateNew(bool array)
        {
            if (array)
            {
                return Array.CreateInstance(this.DataType, 0);
            }
            else
            {
                return Activator.CreateInstance(this.DataType);
            }
        }

        /// <summary>
        /// The type checks use Equals, so only these three exact types are accepted, not their
        /// subclasses.
        /// </summary>
        protected override bool CanConvertFrom(System.Type t)
        {
            if (t.Equals(typeof(SD.DataTypesCore.Data.Incident.BaseMigratedIncident))) return true;
            if (t.Equals(typeof(LogicBase.Core.Messaging.Implementations.AbstractRelationalMappingObject))) return true;
            if (t.Equals(typeof(LogicBase.Framework.AbstractValidationObject))) return true;
            return false;
        }
    }
}
