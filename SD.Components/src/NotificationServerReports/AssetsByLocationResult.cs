/*
 * Holds one row of the assets-by-location report. ConvertResult fills its public properties by
 * reflection from report columns whose cleaned names match a property name exactly, and ToString
 * lists every public property with its value.
 */
using System;
using System.Text;
using System.Reflection;

namespace SD.Components.NotificationServerReports {
	[Serializable]
	public class AssetsByLocationResult {
		private string m_AssetName;
		/// <summary>
		/// Carries the Field prefix that GetDotNetName adds to column names not starting with a
		/// letter, such as "_ResourceGuid"; string or DBNull values cannot be assigned here, so it
		/// then stays Guid.Empty.
		/// </summary>
		private Guid m_Field_ResourceGuid;
		private string m_AssetType;
		private string m_AssetTag;
		private string m_Location;
		private string m_SerialNumber;
		private string m_SystemNumber;
		
		public string AssetName {
			get {
				return m_AssetName;
			}
			set {
				m_AssetName = value;
			}
		}
		
		public Guid Field_ResourceGuid {
			get {
				return m_Field_ResourceGuid;
			}
			set {
				m_Field_ResourceGuid = value;
			}
		}
		
		public string AssetType {
			get {
				return m_AssetType;
			}
			set {
				m_AssetType = value;
			}
		}
		
		public string AssetTag {
			get {
				return m_AssetTag;
			}
			set {
				m_AssetTag = value;
			}
		}
		
		public string Location {
			get {
				return m_Location;
			}
			set {
				m_Location = value;
			}
		}
		
		public string SerialNumber {
			get {
				return m_SerialNumber;
			}
			set {
				m_SerialNumber = value;
			}
		}
		
		public string SystemNumber {
			get {
				return m_SystemNumber;
			}
			set {
				m_SystemNumber = value;
			}
		}

        /// <summary>
        /// Writes a header line, then one "Name = value" line per public property, found by
        /// reflection so that added properties appear without changes here.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("AssetsByLocationResult : ").AppendLine();
            Type currType = this.GetType();
            PropertyInfo pi = null;
            foreach (PropertyInfo currPi in currType.GetProperties())
            {
                pi = currPi;
                sb.AppendFormat("{0} = {1}", pi.Name, pi.GetValue(this, null)).AppendLine();
            }
            return sb.ToString();
        }
	}
}
