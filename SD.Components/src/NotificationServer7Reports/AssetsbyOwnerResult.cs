/*
 * Row object filled by AssetsbyOwner.ConvertResult. Each public property receives the report
 * column whose cleaned name matches it exactly, and ToString lists the properties through
 * reflection.
 */
using System;
using System.Text;
using System.Reflection;

namespace SD.Components.NotificationServer7Reports
{
    /// <summary>
	/// Class representing the 'AssetsbyOwnerResult' result object
    /// </summary>
	[Serializable]
	public class AssetsbyOwnerResult
	{
		#region Fields
		private string m_Name;
		private string m_Description;
		/// <summary>
		/// Guid.Empty remains when no column sets this or setting it fails.
		/// </summary>
		private Guid m_Guid;
		private Guid resourceTypeGuid;
		#endregion
		#region Properties
		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}
		public string Description
		{
			get { return m_Description; }
			set { m_Description = value; }
		}
		public Guid Guid
		{
			get { return m_Guid; }
			set { m_Guid = value; }
		}
		public Guid ResourceTypeGuid
		{
			get { return resourceTypeGuid; }
			set { resourceTypeGuid = value; }
		}
		#endregion
		
		/// <summary>
		/// Writes one "Name = value" line per public property after a header line; null values
		/// print as empty.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("AssetsbyOwnerResult : ");
			sb.AppendLine();
			Type t = this.GetType();
			foreach (PropertyInfo info in t.GetProperties())
			{
				sb.AppendFormat("{0} = {1}",info.Name,info.GetValue(this,null));
				sb.AppendLine();
			}
			return sb.ToString();
		}
	}
}
