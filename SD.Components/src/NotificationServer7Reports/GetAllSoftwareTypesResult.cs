/*
 * Holds one row of the software-types report. ConvertResult fills it by reflection, matching
 * cleaned column names to these public property names case-sensitively, so renaming Field_guid or
 * Name stops the matching column from being copied.
 */
#region using

using System;
using System.Text;
using LogicBase.Core.Drawing;
using LogicBase.Core.Utilities;
using LogicBase.Core.Utilities.Encryption;
using System.Reflection;

#endregion

namespace SD.Components.NotificationServer7Reports
{
    [Serializable()]
    public class GetAllSoftwareTypesResult
    {
        #region member variables

        private System.Guid m_Field_guid;
        
        private String m_Name;
        
        #endregion
        #region constructors

        public GetAllSoftwareTypesResult()
        {
        }

        #endregion

        /// <summary>
        /// A column named "_guid" reaches this property because GetDotNetName adds "Field" to names
        /// that do not start with a letter.
        /// </summary>
        public System.Guid Field_guid
        {
            get { return this.m_Field_guid; }
            set { this.m_Field_guid = value; }
        }

        public String Name
        {
            get { return this.m_Name; }
            set { this.m_Name = value; }
        }

        #region methods

        /// <summary>
        /// Writes a header line, then one "Name = value" line for each public property found by
        /// reflection, so new properties appear without changes here. A null value prints as empty
        /// text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("GetAllSoftwareTypesResult : ").AppendLine();

            Type tp = this.GetType();
            
            foreach (PropertyInfo pi in tp.GetProperties())
            {
                sb.AppendFormat("{0} = {1}", pi.Name, pi.GetValue(this, null)).AppendLine();
            }

            return sb.ToString();

        }
    
        #endregion
    }
}
