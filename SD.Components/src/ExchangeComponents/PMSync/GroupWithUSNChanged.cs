/*
 * A serializable pair of a group name and its USNChanged number, used as the element type that
 * GetGroupsWithUSNChanged stores in arrays. Two instances are equal when both fields match; a
 * comparison with any other object falls back to reference equality.
 */
using System;

namespace SD.Components.ExchangeComponents.PMSync
{
    [Serializable]
    public class GroupWithUSNChanged 
    {
        /// <summary>
        /// The data handler's CreateNew uses this constructor to produce a blank instance.
        /// </summary>
        public GroupWithUSNChanged()
        {
        }

        public GroupWithUSNChanged(string g, long u)
        {
            group = g;
            usnchanged = u;
        }

        public string Group
        {
            get
            {
                return group;
            }
            set
            {
                group = value;
            }
        }

        public long USNChanged
        {
            get
            {
                return usnchanged;
            }
            set
            {
                usnchanged = value;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is GroupWithUSNChanged)
            {
                GroupWithUSNChanged gt = obj as GroupWithUSNChanged;

                if (gt == null)
                    return base.Equals(obj);

                // Calls Equals on this instance's Group, so Group must be non-null here.
                return (Group.Equals(gt.Group) && USNChanged.Equals(gt.USNChanged));
            }
            else
                return base.Equals(obj);
        }

        private string group;
        private long usnchanged;
    }
}
