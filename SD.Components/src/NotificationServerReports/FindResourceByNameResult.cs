/*
 * Holds one row of the resource-by-name report as settable properties that
 * FindResourceByName.ConvertResult fills through reflection. Each property name must equal a
 * report column name after GetDotNetName cleans it, or that column is skipped. ToString lists
 * every public property with its value.
 */
using System;
using System.Reflection;
using System.Text;
namespace SD.Components.NotificationServerReports
{
	[Serializable]
	public class FindResourceByNameResult
	{
		/// <summary>
		/// The Field_ prefix matches what GetDotNetName produces for a column beginning with an
		/// underscore, so '_ResourceGuid' maps here.
		/// </summary>
		private Guid m_Field_ResourceGuid;
		private Guid m_Field_ResourceTypeGuid;
		private Guid m_Field_AssetStatusGuid;
		private String m_AssetType;
		private String m_Status;
		private String m_Manufacturer;
		private String m_Model;
		private String m_SerialNumber;
		private String m_SystemNumber;
		private String m_Barcode;
		/// <summary>
		/// Like the Guid fields, this is assigned by reflection with no conversion, so it is set
		/// only when the table supplies a DateTime and otherwise stays DateTime.MinValue.
		/// </summary>
		private DateTime m_LastBarcodeScan;
		private String m_AssetTag;
		private String m_Name;
		public FindResourceByNameResult()
		{
		}
		public Guid Field_ResourceGuid
		{
			get { return m_Field_ResourceGuid; }
			set { m_Field_ResourceGuid = value; }
		}
		
		public Guid Field_ResourceTypeGuid
		{
			get { return m_Field_ResourceTypeGuid; }
			set { m_Field_ResourceTypeGuid = value; }
		}
		
		public Guid Field_AssetStatusGuid
		{
			get { return m_Field_AssetStatusGuid; }
			set { m_Field_AssetStatusGuid = value; }
		}
		
		public String AssetType
		{
			get { return m_AssetType; }
			set { m_AssetType = value; }
		}
		
		public String Status
		{
			get { return m_Status; }
			set { m_Status = value; }
		}
		
		public String Manufacturer
		{
			get { return m_Manufacturer; }
			set { m_Manufacturer = value; }
		}
		
		public String Model
		{
			get { return m_Model; }
			set { m_Model = value; }
		}
		
		public String SerialNumber
		{
			get { return m_SerialNumber; }
			set { m_SerialNumber = value; }
		}
		
		public String SystemNumber
		{
			get { return m_SystemNumber; }
			set { m_SystemNumber = value; }
		}
		
		public String Barcode
		{
			get { return m_Barcode; }
			set { m_Barcode = value; }
		}
		
		public DateTime LastBarcodeScan
		{
			get { return m_LastBarcodeScan; }
			set { m_LastBarcodeScan = value; }
		}
		
		public String AssetTag
		{
			get { return m_AssetTag; }
			set { m_AssetTag = value; }
		}
		
		public String Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}
		/// <summary>
		/// Lists every public property with its value, one per line, by reflection, so new
		/// properties appear without editing this method.
		/// </summary>
		public override String ToString()
		{
			StringBuilder returnValue = new StringBuilder("FindResourceByNameResult : ").AppendLine();
			Type thisType = this.GetType();
			foreach(PropertyInfo info in thisType.GetProperties())
			{
				returnValue.AppendFormat("{0} = {1}",info.Name,info.GetValue(this, null)).AppendLine();
			}
			return returnValue.ToString();
		}
	}
}
