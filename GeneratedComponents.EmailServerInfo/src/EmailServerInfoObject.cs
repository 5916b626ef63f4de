/*
 * Holds one row of the EmailServerInfo table as a plain serializable object whose property
 * attributes give the column mapping that the SQL helpers read by reflection. Each property maps
 * to the column of the same name, and MailAccountID carries the KeyField attribute. Nullable types
 * let empty columns stay null when rows are read. ToString lists only the properties marked for
 * inclusion.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using LogicBase.Framework;


namespace GeneratedComponents.EmailServerInfo{
	#region DataObject
	[Serializable]
	[CustomEquals()]
	[CustomToString()]
	[TableDefinitionAttribute("EmailServerInfo","", "")]
	public class EmailServerInfoObject
	{
		#region private fields

		private int _mailAccountID;
		private string _emailServerName;
		private string _emailMonitoredBoxName;
		private string _emailUserName;
		private string _emailPassword;
		private bool? _useSSL;
		private string _emailServerProtocol;
		private int? _emailServerPort;
		
		#endregion
		#region public methods
		/// <summary>
		/// Takes this path only while the class carries CustomToString. Example: 'Type:
		/// EmailServerInfoObject', then one line per marked property such as 'MailAccountID: 7', in
		/// the order GetProperties returns them; a null value prints as nothing after the colon.
		/// </summary>
		public override string ToString()
		{
			Type type=GetType();
			object[] at=type.GetCustomAttributes(typeof(CustomToStringAttribute),true);
			if(at.Length>0)
			{
				string ret="Type: "+type.Name;
				foreach(PropertyInfo pi in type.GetProperties())
				{
					if(pi.GetCustomAttributes(typeof(IncludeInToStringAttribute),true).Length>0)
					{
						ret+=Environment.NewLine+pi.Name+": "+pi.GetValue(this,null);
					}
				}
				return ret;
			}
			return base.ToString();

		}

		#endregion
		/// <summary>
		/// FillDataType creates each row through this parameterless constructor.
		/// </summary>
		public EmailServerInfoObject()
		{
		}
		#region class properties
		
		[DisplayName("MailAccountID")]
		[IncludeInToString()]
		[IncludeInEquals()]
		[ColumnDefinition("MailAccountID",false,true)]
		[KeyField()]
		public int MailAccountID
		{
			get
			{
				return _mailAccountID;
			}
			set
			{
				_mailAccountID= value;
			}
		}
		
		[DisplayName("EmailServerName")]
		[IncludeInToString()]
		[IncludeInEquals()]
		[ColumnDefinition("EmailServerName",false,false)]
		[FieldAllowsNull(true)]
		public string EmailServerName
		{
			get
			{
				return _emailServerName;
			}
			set
			{
				_emailServerName= value;
			}
		}
		
		[DisplayName("EmailMonitoredBoxName")]
		[IncludeInToString()]
		[IncludeInEquals()]
		[ColumnDefinition("EmailMonitoredBoxName",false,false)]
		[FieldAllowsNull(true)]
		public string EmailMonitoredBoxName
		{
			get
			{
				return _emailMonitoredBoxName;
			}
			set
			{
				_emailMonitoredBoxName= value;
			}
		}
		
		[DisplayName("EmailUserName")]
		[IncludeInToString()]
		[IncludeInEquals()]
		[ColumnDefinition("EmailUserName",false,false)]
		[FieldAllowsNull(true)]
		public string EmailUserName
		{
			get
			{
				return _emailUserName;
			}
			set
			{
				_emailUserName= value;
			}
		}
		
		/// <summary>
		/// Unlike the other properties, this one has no IncludeInToString attribute, so ToString
		/// leaves it out, though it still takes part in equality.
		/// </summary>
		[DisplayName("EmailPassword")]
		[IncludeInEquals()]
		[ColumnDefinition("EmailPassword",false,false)]
		[FieldAllowsNull(true)]
		public string EmailPassword
		{
			get
			{
				return _emailPassword;
			}
			set
			{
				_emailPassword= value;
			}
		}
		
		/// <summary>
		/// FillDataType skips DBNull, so this stays null when the column is empty.
		/// </summary>
		[DisplayName("UseSSL")]
		[IncludeInToString()]
		[IncludeInEquals()]
		[ColumnDefinition("UseSSL",false,false)]
		[FieldAllowsNull(true)]
		public bool? UseSSL
		{
			get
			{
				return _useSSL;
			}
			set
			{
				_useSSL= value;
			}
		}
		
		[DisplayName("EmailServerProtocol")]
		[IncludeInToString()]
		[IncludeInEquals()]
		[ColumnDefinition("EmailServerProtocol",false,false)]
		[FieldAllowsNull(true)]
		public string EmailServerProtocol
		{
			get
			{
				return _emailServerProtocol;
			}
			set
			{
				_emailServerProtocol= value;
			}
		}
		
		[DisplayName("EmailServerPort")]
		[IncludeInToString()]
		[IncludeInEquals()]
		[ColumnDefinition("EmailServerPort",false,false)]
		[FieldAllowsNull(true)]
		public int? EmailServerPort
		{
			get
			{
				return _emailServerPort;
			}
			set
			{
				_emailServerPort= value;
			}
		}
		
		#endregion
	}	
	#endregion

}
