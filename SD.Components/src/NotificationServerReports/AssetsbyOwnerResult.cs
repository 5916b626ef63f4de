/*
 * Holds one row of the owner report as three settable properties, filled by
 * AssetsbyOwner.ConvertResult through reflection by matching cleaned column names.
 */
using System;
using System.Reflection;
using System.Text;
namespace SD.Components.NotificationServerReports
{
	[Serializable]
	public class AssetsbyOwnerResult
	{
		private String m_Name;
		private String m_Description;
		/// <summary>
		/// Set only from a column named exactly 'Guid' whose value is already a Guid, since
		/// SetValue does not convert strings.
		/// </summary>
		private Guid m_Guid;
		public AssetsbyOwnerResult()
		{
		}
		public String Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}
		
		public String Description
		{
			get { return m_Description; }
			set { m_Description = value; }
		}
		
		public Guid Guid
		{
			get { return m_Guid; }
			set { m_Guid = value; }
		}
		/// <summary>
		/// Lists every public property with its value, one per line, by reflection, so new
		/// properties appear without editing this method.
		/// </summary>
		public override String ToString()
		{
			StringBuilder returnValue = new StringBuilder("AssetsbyOwnerResult : ").AppendLine();
			Type thisType = this.GetType();
			foreach(PropertyInfo info in thisType.GetProperties())
			{
				returnValue.AppendFormat("{0} = {1}",info.Name,info.GetValue(this, null)).AppendLine();
			}
			return returnValue.ToString();
		}
	}
}
