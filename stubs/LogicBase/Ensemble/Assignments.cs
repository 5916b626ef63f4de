// Stand-in for the workflow engine's SDK: task assignment settings (who a portal task goes to), their editors and the task source.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Globalization;
using System.Xml.Serialization;
using LogicBase.Components.Default.TaskSources;
using LogicBase.Core.Data;

namespace LogicBase.Components.Ensemble
{
    public interface IAssignmentEditor
    {
        ITaskSource GetTaskSource();
    }

    /// <summary>The people (e-mail), groups, permissions or org units (path) a task goes to.</summary>
    public class AssignmentStructure
    {
        private readonly Dictionary<string, Assignment> resolved = new Dictionary<string, Assignment>(StringComparer.OrdinalIgnoreCase);
        private List<Assignment> assignments = new List<Assignment>();

        [XmlElement("Assignment")]
        public List<Assignment> Assignments
        {
            get { return assignments; }
            set { assignments = value; }
        }

        /// <summary>Each entry's name, or the value(s) of its variable.</summary>
        public string[] GetAssignments(IData data)
        {
            List<string> names = new List<string>();
            resolved.Clear();
            foreach (Assignment assignment in assignments)
            {
                object value = assignment.Variable != null ? data[assignment.Variable] : assignment.Name;
                IEnumerable values = value is string || value == null ? new object[] { value } : (IEnumerable)value;
                foreach (object item in values)
                {
                    string name = Convert.ToString(item, CultureInfo.InvariantCulture);
                    if (!string.IsNullOrEmpty(name))
                    {
                        names.Add(name);
                        resolved[name] = assignment;
                    }
                }
            }
            return names.ToArray();
        }

        /// <summary>The relationship through which the name's related users get the task, or null for the name itself.</summary>
        public string GetRelationship(string name)
        {
            Assignment assignment = Find(name);
            return assignment == null || string.IsNullOrEmpty(assignment.Relationship) ? null : assignment.Relationship;
        }

        public AssignmentDate GetStartDate(string name)
        {
            Assignment assignment = Find(name);
            return assignment == null ? null : assignment.StartDate;
        }

        public AssignmentDate GetEndDate(string name)
        {
            Assignment assignment = Find(name);
            return assignment == null ? null : assignment.EndDate;
        }

        private Assignment Find(string name)
        {
            Assignment assignment;
            return name != null && resolved.TryGetValue(name, out assignment) ? assignment : null;
        }
    }

    /// <summary>One entry: a constant Name or a Variable holding one name or several.</summary>
    public class Assignment
    {
        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public string Variable;

        [XmlAttribute]
        public string Relationship;

        public AssignmentDate StartDate;

        public AssignmentDate EndDate;
    }

    /// <summary>A date given as a constant Value or by a Variable.</summary>
    public class AssignmentDate
    {
        [XmlAttribute]
        public string Variable;

        [XmlAttribute]
        public DateTime Value;

        public DateTime ComputeDateTime(IData data)
        {
            return Variable != null ? Convert.ToDateTime(data[Variable], CultureInfo.InvariantCulture) : Value;
        }
    }

    public class PersonAssignmentEditor : UITypeEditor
    {
    }

    public class GroupAssignmentEditor : UITypeEditor
    {
    }

    public class OrgUnitAssignmentEditor : UITypeEditor
    {
    }

    public class PermissionAssignmentEditor : UITypeEditor
    {
    }
}

namespace LogicBase.Components.Default.TaskSources
{
    /// <summary>Where the assignment editors list their choices from.</summary>
    public interface ITaskSource
    {
    }

    public class ProcessManagerTaskSource : ITaskSource
    {
    }
}
