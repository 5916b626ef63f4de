/*
 * Row object for the manufacturers report. ConvertResult sets CompanyName from the column whose
 * cleaned name is exactly CompanyName, and ToString prints it through reflection.
 */
using System;
using System.Text;
using System.Reflection;

namespace SD.Components.NotificationServer7Reports
{
    /// <summary>
	/// Class representing the 'GetAllSoftwareManufacturersResult' result object
    /// </summary>
	[Serializable]
	public class GetAllSoftwareManufacturersResult
	{
		#region Fields
		private string m_CompanyName;
		#endregion
		#region Properties
		public string CompanyName
		{
			get { return m_CompanyName; }
			set { m_CompanyName = value; }
		}
		#endregion
		
		/// <summary>
		/// Reflects over public properties, so any new public property is printed without changing
		/// this method.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("GetAllSoftwareManufacturersResult : ");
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
