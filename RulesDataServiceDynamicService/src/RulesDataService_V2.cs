#pragma warning disable 1591

namespace RulesDataServiceDynamicService 
{
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Reflection;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using LogicBase.Core.Data;
    using LogicBase.Core;
    using LogicBase.Core.Channel;
    using LogicBase.Core.Transaction;
    using LogicBase.Core.Transaction.Data;
    using LogicBase.Core.Transaction.Logger;
    using LogicBase.Framework;
    

	#region Data

	[System.CodeDom.Compiler.GeneratedCodeAttribute("LogicBase.Tool.Generator", "7.5.2001.0")]
	[System.Diagnostics.DebuggerStepThrough()]
	[System.ComponentModel.DesignerCategory("code")]
	[System.Xml.Serialization.XmlInclude(typeof(RuleConstraintValueMap))]
	[System.Xml.Serialization.XmlInclude(typeof(RulesetData))]
	[System.Xml.Serialization.XmlInclude(typeof(AuditEntity))]
	[System.Xml.Serialization.XmlInclude(typeof(EmailTemplate))]
	[System.Xml.Serialization.XmlInclude(typeof(RuleActionMapping))]
	[System.Xml.Serialization.XmlInclude(typeof(RuleActionMappingValues))]
	[Serializable(), XmlType(Namespace="http://transparentlogic.com/ensemble"), CustomToString(), CustomEquals()]
	public abstract class EntityBase
	{
		public override string ToString()
		{
			Type t = base.GetType();
			object[] oa = t.GetCustomAttributes(typeof(CustomToStringAttribute), true);
			if(oa.Length > 0 )
			{
				PropertyInfo[] pia = t.GetProperties();
				string s = "Type: " + t.Name;
				foreach(PropertyInfo pi in pia)
				{
					object[] ona = pi.GetCustomAttributes(typeof(IncludeInToStringAttribute), true);
					if(ona.Length > 0 )
					{
						s = s + System.Environment.NewLine + pi.Name + ": " + pi.GetValue(this, null);
					}
				}
				return s;
			}
			return base.ToString();
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("LogicBase.Tool.Generator", "7.5.2001.0")]
	[System.Diagnostics.DebuggerStepThrough()]
	[System.ComponentModel.DesignerCategory("code")]
	[Serializable(), XmlType(Namespace="http://transparentlogic.com/ensemble"), CustomToString(), CustomEquals()]
	public class RulesetData : EntityBase
	{		
		private string _rulesetId;
		private string _rulesetName;
		private string _serviceId;
		private bool _isActive;
		private string _rulesetDefinition;
		private string _description;
		private DataEventType _rulesetDataEventType;
		private bool _logOnlyWithActions;
		private bool _isImmutable;

		public override string ToString()
		{
			Type t = base.GetType();
			object[] oa = t.GetCustomAttributes(typeof(CustomToStringAttribute), true);
			if(oa.Length > 0 )
			{
				PropertyInfo[] pia = t.GetProperties();
				string s = "Type: " + t.Name;
				foreach(PropertyInfo pi in pia)
				{
					object[] ona = pi.GetCustomAttributes(typeof(IncludeInToStringAttribute), true);
					if(ona.Length > 0 )
					{
						s = s + System.Environment.NewLine + pi.Name + ": " + pi.GetValue(this, null);
					}
				}
				return s;
			}
			return base.ToString();
		}

		[IncludeInEquals(), IncludeInToString()]
		public string RulesetId
		{
			get
			{
				return this._rulesetId;
			}
			set
			{
				this._rulesetId = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public string RulesetName
		{
			get
			{
				return this._rulesetName;
			}
			set
			{
				this._rulesetName = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public string ServiceId
		{
			get
			{
				return this._serviceId;
			}
			set
			{
				this._serviceId = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public bool IsActive
		{
			get
			{
				return this._isActive;
			}
			set
			{
				this._isActive = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public string RulesetDefinition
		{
			get
			{
				return this._rulesetDefinition;
			}
			set
			{
				this._rulesetDefinition = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public string Description
		{
			get
			{
				return this._description;
			}
			set
			{
				this._description = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public DataEventType RulesetDataEventType
		{
			get
			{
				return this._rulesetDataEventType;
			}
			set
			{
				this._rulesetDataEventType = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public bool LogOnlyWithActions
		{
			get
			{
				return this._logOnlyWithActions;
			}
			set
			{
				this._logOnlyWithActions = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public bool IsImmutable
		{
			get
			{
				return this._isImmutable;
			}
			set
			{
				this._isImmutable = value;
			}
		}
	}
	
	public class RulesetDataDataHandler : AbstractDataHandler, IDataHandler, IMultipleValueDataHandler
	{
		public override Type DataType
		{
			get
			{
				return typeof(RulesetData);
			}
		}
		
		public override object CreateNew(bool array)
		{
			if(array)
			{
				return Array.CreateInstance(DataType, 0);
			}
			else
			{
				return Activator.CreateInstance(DataType);
			}
		}

		protected override bool CanConvertFrom(Type t)
		{
			if(t.Equals(typeof(EntityBase)))
			{
				return true;
			}
			
			return false;
		}
	}
	
	public class DataEventTypeDataHandler : AbstractSimpleDataHandler, IDataHandler, ISingleValueDataHandler
	{
		public override Type DataType
		{
			get
			{
				return typeof(DataEventType);
			}
		}
		
		public override object CreateNew(bool array)
		{
			if(array)
			{
				return Array.CreateInstance(DataType, 0);
			}
			else
			{
				return Enum.GetValues(DataType).GetValue(0);
			}
		}

		public override Type[] ConvertFromTypes()
		{
			Type[] ta = new Type[2];
			ta[0] = typeof(string);
			ta[1] = typeof(DataEventType);
			return ta;
		}

		public override object Convert(object o)
		{
			if(o.GetType().IsEnum)
			{
				return o;
			}
			else
			{
				return Enum.Parse(DataType, o.ToString());
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("LogicBase.Tool.Generator", "7.5.2001.0")]
	[System.Diagnostics.DebuggerStepThrough()]
	[System.ComponentModel.DesignerCategory("code")]
	[Serializable(), XmlType(Namespace="http://transparentlogic.com/ensemble"), CustomToString(), CustomEquals()]
	public class RuleConstraintValueMap : EntityBase
	{		
		private string _ruleConstraintValueMapId;
		private string _valueMapName;
		private string _valueMapDescription;
		private string _serviceId;
		private string _valueMapData;

		public override string ToString()
		{
			Type t = base.GetType();
			object[] oa = t.GetCustomAttributes(typeof(CustomToStringAttribute), true);
			if(oa.Length > 0 )
			{
				PropertyInfo[] pia = t.GetProperties();
				string s = "Type: " + t.Name;
				foreach(PropertyInfo pi in pia)
				{
					object[] ona = pi.GetCustomAttributes(typeof(IncludeInToStringAttribute), true);
					if(ona.Length > 0 )
					{
						s = s + System.Environment.NewLine + pi.Name + ": " + pi.GetValue(this, null);
					}
				}
				return s;
			}
			return base.ToString();
		}

		[IncludeInEquals(), IncludeInToString()]
		public string RuleConstraintValueMapId
		{
			get
			{
				return this._ruleConstraintValueMapId;
			}
			set
			{
				this._ruleConstraintValueMapId = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public string ValueMapName
		{
			get
			{
				return this._valueMapName;
			}
			set
			{
				this._valueMapName = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public string ValueMapDescription
		{
			get
			{
				return this._valueMapDescription;
			}
			set
			{
				this._valueMapDescription = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public string ServiceId
		{
			get
			{
				return this._serviceId;
			}
			set
			{
				this._serviceId = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public string ValueMapData
		{
			get
			{
				return this._valueMapData;
			}
			set
			{
				this._valueMapData = value;
			}
		}
	}
	
	public class RuleConstraintValueMapDataHandler : LogicBase.Core.Data.AbstractDataHandler, LogicBase.Core.Data.IDataHandler, LogicBase.Core.Data.IMultipleValueDataHandler
	{
		public override Type DataType
		{
			get
			{
				return typeof(RuleConstraintValueMap);
			}
		}
		
		public override object CreateNew(bool array)
		{
			if(array)
			{
				return Array.CreateInstance(DataType, 0);
			}
			else
			{
				return Activator.CreateInstance(DataType);
			}
		}

		protected override bool CanConvertFrom(Type t)
		{
			if(t.Equals(typeof(EntityBase)))
			{
				return true;
			}
			
			return false;
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("LogicBase.Tool.Generator", "7.5.2001.0")]
	[System.Diagnostics.DebuggerStepThrough()]
	[System.ComponentModel.DesignerCategory("code")]
	[Serializable(), XmlType(Namespace="http://transparentlogic.com/ensemble"), CustomToString(), CustomEquals()]
	public class EmailTemplate : EntityBase
	{		
        private string _emailTemplateID;
        private string _serviceID;
        private string _templateName;
        private string _templateDescription;
        private string _fromAddress;
        private string _subject;
        private string _body;
        private DataEventType _rulesetDataEventType;

        public override string ToString()
		{
			Type t = base.GetType();
			object[] oa = t.GetCustomAttributes(typeof(CustomToStringAttribute), true);
			if(oa.Length > 0 )
			{
				PropertyInfo[] pia = t.GetProperties();
				string s = "Type: " + t.Name;
				foreach(PropertyInfo pi in pia)
				{
					object[] ona = pi.GetCustomAttributes(typeof(IncludeInToStringAttribute), true);
					if(ona.Length > 0 )
					{
						s = s + System.Environment.NewLine + pi.Name + ": " + pi.GetValue(this, null);
					}
				}
				return s;
			}
			return base.ToString();
		}

		[IncludeInEquals(), IncludeInToString()]
		public string EmailTemplateID
		{
			get
			{
				return this._emailTemplateID;
			}
			set
			{
				this._emailTemplateID = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public string ServiceID
		{
			get
			{
				return this._serviceID;
			}
			set
			{
				this._serviceID = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public string TemplateName
		{
			get
			{
				return this._templateName;
			}
			set
			{
				this._templateName = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public string TemplateDescription
		{
			get
			{
				return this._templateDescription;
			}
			set
			{
				this._templateDescription = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public string FromAddress
		{
			get
			{
				return this._fromAddress;
			}
			set
			{
				this._fromAddress = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public string Subject
		{
			get
			{
				return this._subject;
			}
			set
			{
				this._subject = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public string Body
		{
			get
			{
				return this._body;
			}
			set
			{
				this._body = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public DataEventType RulesetDataEventType
		{
			get
			{
				return this._rulesetDataEventType;
			}
			set
			{
				this._rulesetDataEventType = value;
			}
		}
	}
	
	public class EmailTemplateDataHandler : LogicBase.Core.Data.AbstractDataHandler, LogicBase.Core.Data.IDataHandler, LogicBase.Core.Data.IMultipleValueDataHandler
	{
		public override Type DataType
		{
			get
			{
				return typeof(EmailTemplate);
			}
		}
		
		public override object CreateNew(bool array)
		{
			if(array)
			{
				return Array.CreateInstance(DataType, 0);
			}
			else
			{
				return Activator.CreateInstance(DataType);
			}
		}

		protected override bool CanConvertFrom(Type t)
		{
			if(t.Equals(typeof(EntityBase)))
			{
				return true;
			}
			
			return false;
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("LogicBase.Tool.Generator", "7.5.2001.0")]
	[System.Diagnostics.DebuggerStepThrough()]
	[System.ComponentModel.DesignerCategory("code")]
	[System.Xml.Serialization.XmlInclude(typeof(RuleActionMapping))]
	[System.Xml.Serialization.XmlInclude(typeof(RuleActionMappingValues))]
	[Serializable(), XmlType(Namespace="http://transparentlogic.com/ensemble"), CustomToString(), CustomEquals()]
	public abstract class AuditEntity : EntityBase
	{		
		private System.DateTime _createdOn;
		private System.DateTime _modifiedOn;
		private string _createdBy;
		private string _modifiedBy;

		public override string ToString()
		{
			Type t = base.GetType();
			object[] oa = t.GetCustomAttributes(typeof(CustomToStringAttribute), true);
			if(oa.Length > 0 )
			{
				PropertyInfo[] pia = t.GetProperties();
				string s = "Type: " + t.Name;
				foreach(PropertyInfo pi in pia)
				{
					object[] ona = pi.GetCustomAttributes(typeof(IncludeInToStringAttribute), true);
					if(ona.Length > 0 )
					{
						s = s + System.Environment.NewLine + pi.Name + ": " + pi.GetValue(this, null);
					}
				}
				return s;
			}
			return base.ToString();
		}

		[IncludeInEquals(), IncludeInToString()]
		public System.DateTime CreatedOn
		{
			get
			{
				return this._createdOn;
			}
			set
			{
				this._createdOn = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public System.DateTime ModifiedOn
		{
			get
			{
				return this._modifiedOn;
			}
			set
			{
				this._modifiedOn = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public string CreatedBy
		{
			get
			{
				return this._createdBy;
			}
			set
			{
				this._createdBy = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public string ModifiedBy
		{
			get
			{
				return this._modifiedBy;
			}
			set
			{
				this._modifiedBy = value;
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("LogicBase.Tool.Generator", "7.5.2001.0")]
	[System.Diagnostics.DebuggerStepThrough()]
	[System.ComponentModel.DesignerCategory("code")]
	[Serializable(), XmlType(Namespace="http://transparentlogic.com/ensemble"), CustomToString(), CustomEquals()]
	public class RuleActionMapping : AuditEntity
	{		
		private string _mappingID;
		private string _serviceID;
		private string _dataMappingName;

		public override string ToString()
		{
			Type t = base.GetType();
			object[] oa = t.GetCustomAttributes(typeof(CustomToStringAttribute), true);
			if(oa.Length > 0 )
			{
				PropertyInfo[] pia = t.GetProperties();
				string s = "Type: " + t.Name;
				foreach(PropertyInfo pi in pia)
				{
					object[] ona = pi.GetCustomAttributes(typeof(IncludeInToStringAttribute), true);
					if(ona.Length > 0 )
					{
						s = s + System.Environment.NewLine + pi.Name + ": " + pi.GetValue(this, null);
					}
				}
				return s;
			}
			return base.ToString();
		}

		[IncludeInEquals(), IncludeInToString()]
		public string MappingID
		{
			get
			{
				return this._mappingID;
			}
			set
			{
				this._mappingID = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public string ServiceID
		{
			get
			{
				return this._serviceID;
			}
			set
			{
				this._serviceID = value;
			}
		}

		[IncludeInEquals(), IncludeInToString()]
		public string DataMappingName
		{
			get
			{
				return this._dataMappingName;
			}
			set
			{
				this._dataMappingName = value;
			}
		}
	}
	
	public class RuleActionMappingDataHandler : LogicBase.Core.Data.AbstractDataHandler, LogicBase.Core.Data.IDataHandler, LogicBase.Core.Data.IMultipleValueDataHandler
	{
		public override Type DataType
		{
			get
			{
				return typeof(RuleActionMapping);
			}
		}
		
		public override object CreateNew(bool array)
		{
			if(array)
			{
				return Array.CreateInstance(DataType, 0);
			}
			else
			{
				return Activator.CreateInstance(DataType);
			}
		}

		protected override bool CanConvertFrom(Type t)
		{
			if(t.Equals(typeof(AuditEntity)))
			{
				return true;
			}
			if(t.Equals(typeof(EntityBase)))
			{
				return true;
			}
			
			return false;
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("LogicBase.Tool.Generator", "7.5.2001.0")]
	[System.Diagnostics.DebuggerStepThrough()]
	[System.ComponentModel.DesignerCategory("code")]
	[Serializable(), XmlType(Namespace="http://transparentlogic.com/ensemble"), CustomToString(), CustomEquals()]
	public class RuleActionMappingValues : AuditEntity
	{		
        private string _mappingID;
        private string _mappingValueID;
        private string _key1;
        private string _key2;
        private string _value;

        public override string ToString()
        {
            Type t = base.GetType();
            object[] oa = t.GetCustomAttributes(typeof(CustomToStringAttribute), true);
            if(oa.Length > 0 )
            {
                PropertyInfo[] pia = t.GetProperties();
                string s = "Type: " + t.Name;
                foreach(PropertyInfo pi in pia)
                {
                    object[] ona = pi.GetCustomAttributes(typeof(IncludeInToStringAttribute), true);
                    if(ona.Length > 0 )
                    {
                        s = s + System.Environment.NewLine + pi.Name + ": " + pi.GetValue(this, null);
                    }
                }
                return s;
            }
            return base.ToString();
        }

        [IncludeInEquals(), IncludeInToString()]
        public string MappingID
        {
            get
            {
                return this._mappingID;
            }
            set
            {
                this._mappingID = value;
            }
        }

        [IncludeInEquals(), IncludeInToString()]
        public string MappingValueID
        {
            get
            {
                return this._mappingValueID;
            }
            set
            {
                this._mappingValueID = value;
            }
        }

        [IncludeInEquals(), IncludeInToString()]
        public string Key1
        {
            get
            {
                return this._key1;
            }
            set
            {
                this._key1 = value;
            }
        }

        [IncludeInEquals(), IncludeInToString()]
        public string Key2
        {
            get
            {
                return this._key2;
            }
            set
            {
                this._key2 = value;
            }
        }

        [IncludeInEquals(), IncludeInToString()]
        public string Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value;
            }
        }
	}
	
	public class RuleActionMappingValuesDataHandler : LogicBase.Core.Data.AbstractDataHandler, LogicBase.Core.Data.IDataHandler, LogicBase.Core.Data.IMultipleValueDataHandler
	{
		public override Type DataType
		{
			get
			{
				return typeof(RuleActionMappingValues);
			}
		}
		
		public override object CreateNew(bool array)
		{
			if(array)
			{
				return Array.CreateInstance(DataType, 0);
			}
			else
			{
				return Activator.CreateInstance(DataType);
			}
		}

		protected override bool CanConvertFrom(Type t)
		{
			if(t.Equals(typeof(AuditEntity)))
			{
				return true;
			}
			if(t.Equals(typeof(EntityBase)))
			{
				return true;
			}
			
			return false;
		}
	}
	#endregion
}

#pragma warning restore 1591
