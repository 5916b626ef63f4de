/*
 * Plain input for building an SLA: a name, an external id, overall warn and late spans, an array
 * of levels each with its own spans and id, and the name of the level to begin at.
 */
using System;
using LogicBase.Core.Data.DataTypes;

namespace SD.DataTypesCore.Data.Incident
{
    /// <summary>The SLA the data service chooses for an incident: overall spans, levels and the level to start at.</summary>
    [Serializable]
    public class SLARequirements
    {
        public string Name { get; set; }
        public string SlaExternalId { get; set; }
        public BusinessTimeSpan WarnTimeSpan { get; set; }
        public BusinessTimeSpan LateTimeSpan { get; set; }
        public SLALevelRequirement[] Levels { get; set; }
        public string StartingLevel { get; set; }

        public override string ToString()
        {
            // A null Levels array counts as 0. For example, Name "Gold" with three levels and
            // StartingLevel "L1" prints "Gold (3 levels, starting at L1)".
            return Name + " (" + (Levels == null ? 0 : Levels.Length) + " levels, starting at " + StartingLevel + ")";
        }
    }

    [Serializable]
    public class SLALevelRequirement
    {
        public string LevelName { get; set; }
        public BusinessTimeSpan WarnTimeSpan { get; set; }
        public BusinessTimeSpan LateTimeSpan { get; set; }
        public string ExernalID { get; set; }
    }
}
