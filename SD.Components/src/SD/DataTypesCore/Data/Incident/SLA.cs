/*
 * Tracks an SLA's timing. AbstractSLAData holds a warn span and a late span counted from
 * WorkStartedDate, and it derives the compliance state from the current time or from the time it
 * was satisfied. SLAData is one named level with a Pending, Current or Met status.
 * AbstractSLADataWithSLALevels keeps a list of such levels beside its own overall spans, and its
 * methods find levels by exact name, add them, move the current mark and satisfy them. These
 * methods set IsDirty on what they change and on the owning SLA; IsDirty is left out of XML, and
 * plain property setters don't set it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using LogicBase.Core.Data.DataTypes;

namespace SD.DataTypesCore.Data.Incident
{
    /// <summary>Where an SLA or level stands; the names are the paths of the compliance-rule steps.</summary>
    public enum SLACompliance
    {
        OnTime,
        AtWarning,
        Late,
        SatisfiedOnTime,
        SatisfiedLate
    }

    public enum SLALevelStatus
    {
        Pending,
        Current,
        Met
    }

    /// <summary>Warn and late spans counted from the work-start date, and when it was satisfied.</summary>
    [Serializable]
    public abstract class AbstractSLAData
    {
        protected AbstractSLAData()
        {
            // A new object's clock starts at construction. Levels added through
            // SetTimeSpansForLevel copy the owner's start instead, and SetLevelAsCurrent restarts
            // the clock.
            WorkStartedDate = DateTime.Now;
        }

        public BusinessTimeSpan WarnTimeSpan { get; set; }
        public BusinessTimeSpan LateTimeSpan { get; set; }
        public DateTime WorkStartedDate { get; set; }
        public bool Satisfied { get; set; }
        public DateTime SatisfiedDate { get; set; }

        [XmlIgnore]
        public bool IsDirty { get; set; }

        public DateTime GetWarnDate()
        {
            // A null span puts the warn date at the start itself. Otherwise the span's TimeSpan is
            // added as plain clock time: a start of 09:00 plus 2 h gives 11:00.
            return WarnTimeSpan == null ? WorkStartedDate : WorkStartedDate + WarnTimeSpan.TimeSpan;
        }

        public DateTime GetLateDate()
        {
            return LateTimeSpan == null ? WorkStartedDate : WorkStartedDate + LateTimeSpan.TimeSpan;
        }

        /// <summary>Now, or the satisfied time, against the warn and late dates.</summary>
        public SLACompliance Compliance
        {
            get
            {
                if (Satisfied)
                {
                    // Reaching the late date exactly counts as late: with a late date of 13:00,
                    // satisfying at 13:00 gives SatisfiedLate and at 12:59 gives SatisfiedOnTime.
                    return SatisfiedDate >= GetLateDate() ? SLACompliance.SatisfiedLate : SLACompliance.SatisfiedOnTime;
                }
                DateTime now = DateTime.Now;
                // Late is checked before warn. With warn 11:00 and late 13:00, a time of 10:30 is
                // OnTime, 11:00 is AtWarning and 13:00 is Late; a warn span longer than the late
                // span never shows AtWarning.
                if (now >= GetLateDate())
                {
                    return SLACompliance.Late;
                }
                return now >= GetWarnDate() ? SLACompliance.AtWarning : SLACompliance.OnTime;
            }
        }

        /// <summary>Marks it satisfied now; a second call keeps the first time.</summary>
        public virtual void Satisfy()
        {
            if (!Satisfied)
            {
                Satisfied = true;
                SatisfiedDate = DateTime.Now;
            }
            // Dirty is set even on a repeat call.
            MarkDirty();
        }

        public void SetTimeSpans(BusinessTimeSpan warn, BusinessTimeSpan late)
        {
            WarnTimeSpan = warn;
            LateTimeSpan = late;
            MarkDirty();
        }

        public void MarkDirty()
        {
            IsDirty = true;
        }
    }

    /// <summary>One level of an SLA; its clock starts when it becomes current.</summary>
    [Serializable]
    public class SLAData : AbstractSLAData
    {
        public string LevelName { get; set; }
        public string ExternalId { get; set; }
        public SLALevelStatus Status { get; set; }

        public override void Satisfy()
        {
            base.Satisfy();
            // A satisfied level is also moved to Met, whatever its status was before.
            Status = SLALevelStatus.Met;
        }

        public override string ToString()
        {
            return LevelName + " " + Status + " " + Compliance;
        }
    }

    /// <summary>An SLA with named levels, at most one of them current.</summary>
    [Serializable]
    public abstract class AbstractSLADataWithSLALevels : AbstractSLAData
    {
        private readonly List<SLAData> levels = new List<SLAData>();

        /// <summary>
        /// Serialized as a Levels element holding one Level element per entry; XmlSerializer fills
        /// this getter-only list by adding to it.
        /// </summary>
        [XmlArray("Levels"), XmlArrayItem("Level")]
        public List<SLAData> internalSlaData
        {
            get { return levels; }
        }

        /// <summary>The current level, or null when none is current.</summary>
        public static SLAData GetCurrentSLA(AbstractSLADataWithSLALevels sla)
        {
            // Find returns the first match, so if several levels were set current by hand, only
            // the earliest in the list counts.
            return sla.levels.Find(l => l.Status == SLALevelStatus.Current);
        }

        public SLAData GetLevel(string levelName)
        {
            // Names match exactly, case included, and an unknown name throws rather than returning
            // null.
            SLAData level = levels.Find(l => l.LevelName == levelName);
            if (level == null)
            {
                throw new ArgumentException("The SLA has no level named '" + levelName + "'");
            }
            return level;
        }

        public void SetTimeSpansForLevel(string levelName, BusinessTimeSpan warn, BusinessTimeSpan late)
        {
            SetTimeSpansForLevel(levelName, warn, late, null);
        }

        /// <summary>Sets a level's spans, adding the level (pending, started with the SLA) if it is new.</summary>
        public void SetTimeSpansForLevel(string levelName, BusinessTimeSpan warn, BusinessTimeSpan late, string externalId)
        {
            SLAData level = levels.Find(l => l.LevelName == levelName);
            if (level == null)
            {
                level = new SLAData();
                level.LevelName = levelName;
                // A new level starts its clock at the SLA's start, not now, and its status stays
                // at the default, Pending.
                level.WorkStartedDate = WorkStartedDate;
                levels.Add(level);
            }
            level.SetTimeSpans(warn, late);
            // A null externalId leaves an existing level's id unchanged.
            if (externalId != null)
            {
                level.ExternalId = externalId;
            }
            MarkDirty();
        }

        public DateTime GetWarnDateForLevel(string levelName)
        {
            return GetLevel(levelName).GetWarnDate();
        }

        public DateTime GetLateDateForLevel(string levelName)
        {
            return GetLevel(levelName).GetLateDate();
        }

        public SLACompliance GetComplianceForLevel(string levelName)
        {
            return GetLevel(levelName).Compliance;
        }

        public void SatisfyLevel(string levelName)
        {
            GetLevel(levelName).Satisfy();
            MarkDirty();
        }

        /// <summary>Makes the level current from now; the previous current level is satisfied or put back to pending.</summary>
        public void SetLevelAsCurrent(string levelName, bool satisfyPrevious)
        {
            // The lookup comes first, so an unknown name throws before any other level is touched.
            SLAData level = GetLevel(levelName);
            foreach (SLAData other in levels)
            {
                if (other != level && other.Status == SLALevelStatus.Current)
                {
                    if (satisfyPrevious)
                    {
                        other.Satisfy();
                    }
                    else
                    {
                        // The level is put back without being satisfied; its Satisfied flag and
                        // start date are left as they were.
                        other.Status = SLALevelStatus.Pending;
                        other.MarkDirty();
                    }
                }
            }
            // A level that is already current keeps its start time, so calling this twice doesn't
            // restart its clock.
            if (level.Status != SLALevelStatus.Current)
            {
                level.Status = SLALevelStatus.Current;
                level.WorkStartedDate = DateTime.Now;
                level.MarkDirty();
            }
            MarkDirty();
        }

        public void MarkLevelsDirty()
        {
            foreach (SLAData level in levels)
            {
                level.MarkDirty();
            }
        }
    }

    /// <summary>The SLA of a ticket: overall spans, name and external id, and its levels.</summary>
    [Serializable]
    public class SLA : AbstractSLADataWithSLALevels
    {
        public string SlaName { get; set; }
        public string SlaExternalId { get; set; }

        public void SetOverallTimeSpans(BusinessTimeSpan warn, BusinessTimeSpan late)
        {
            // The overall spans live in the SLA's own inherited fields, separate from every
            // level's spans.
            SetTimeSpans(warn, late);
        }

        public override string ToString()
        {
            SLAData current = GetCurrentSLA(this);
            return SlaName + " " + Compliance + (current == null ? "" : ", current level " + current);
        }
    }
}
