using System;
using System.Collections.Generic;

namespace SD.DataTypesCore.Data.Common
{
    /// <summary>A person taking part in a change, with the roles they hold in it.</summary>
    [Serializable]
    public class ChangeParticipant
    {
        private List<ParticipantRole> roles = new List<ParticipantRole>();

        public List<ParticipantRole> Roles
        {
            get { return roles; }
            set { roles = value; }
        }
    }

    /// <summary>A role in a change, named; two roles with the same name (any case) are the same role.</summary>
    [Serializable]
    public class ParticipantRole
    {
        public string Name { get; set; }

        public static bool operator ==(ParticipantRole a, ParticipantRole b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(ParticipantRole a, ParticipantRole b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            ParticipantRole other = obj as ParticipantRole;
            return !ReferenceEquals(other, null) && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Name);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
