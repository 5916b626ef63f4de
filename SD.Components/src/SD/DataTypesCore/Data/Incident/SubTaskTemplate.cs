using System;

namespace SD.DataTypesCore.Data.Incident
{
    /// <summary>A subtask that can be added to incidents: what to do and who does it.</summary>
    [Serializable]
    public class SubTaskTemplate
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Assignee { get; set; }

        public override string ToString()
        {
            return Name + " (" + Assignee + ")";
        }
    }
}
