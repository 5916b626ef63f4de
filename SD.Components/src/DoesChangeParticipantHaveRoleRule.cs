/*
 * Rule component that answers whether a change participant holds a given role. Both inputs are
 * VariableOrValueDataType slots that are resolved against the process data only when Evaluate
 * runs. WriteToStream and ReadFromStream persist the two slots under the keys "_participant" and
 * "_role", which must stay identical on both sides.
 */
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Utilities;
using LogicBase.Framework;
using SD.DataTypesCore.Data.Common;

namespace SD.Components
{
    [ServiceContext("ServiceDesk")]
    public class DoesChangeParticipantHaveRoleRule : AbstractRuleComponent
    {
        /// <summary>
        /// Each slot starts typed to the class Evaluate casts it to, ChangeParticipant or
        /// ParticipantRole. A slot bound to a value of any other type makes Evaluate throw
        /// InvalidCastException.
        /// </summary>
        private VariableOrValueDataType participant = new VariableOrValueDataType(typeof(ChangeParticipant));
        private VariableOrValueDataType role = new VariableOrValueDataType(typeof(ParticipantRole));

        public override void ReadFromStream(ObjectReadStream info)
        {
            base.ReadFromStream(info);
            this.participant = info.GetValue<VariableOrValueDataType>("_participant");
            this.role = info.GetValue<VariableOrValueDataType>("_role");
        }

        public override bool Evaluate(IData data)
        {
            ChangeParticipant participant = (ChangeParticipant) this.participant.GetValue(data);
            ParticipantRole role = (ParticipantRole) this.role.GetValue(data);
            // Scans the participant's Roles linearly, so the resolved participant must be
            // non-null. It returns on the first match found with ==, so duplicate roles change
            // nothing, and an empty Roles collection gives false.
            foreach (ParticipantRole role2 in participant.Roles)
            {
                if (role2 == role)
                {
                    return true;
                }
            }
            return false;
        }

        public override void WriteToStream(ObjectWriteStream info)
        {
            base.WriteToStream(info);
            info.AddValue("_participant", this.participant);
            info.AddValue("_role", this.role);
        }

        [VariableType(typeof(ParticipantRole))]
        public VariableOrValueDataType Role
        {
            get
            {
                return this.role;
            }
            set
            {
                this.role = value;
            }
        }

        [VariableType(typeof(ChangeParticipant))]
        public VariableOrValueDataType Participant
        {
            get
            {
                return this.participant;
            }
            set
            {
                this.participant = value;
            }
        }
    }
}
