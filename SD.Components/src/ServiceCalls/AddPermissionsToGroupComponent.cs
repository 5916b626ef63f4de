/*
 * Adds a list of permissions to a named group through the Userman web service proxy supplied by
 * AbstractSinglePathUsermanComponent. Run resolves the group name and the permission array from
 * the process data, then calls AddPermissionsToGroup with the session id from the base class. Any
 * failure is rethrown wrapped in a new exception, with the original kept as the inner exception.
 */
using System;
using System.ComponentModel;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;

using LogicBase.Components.Ensemble;
using LogicBase.Framework;
using System.Text;
using LogicBase.Core.Data.DataTypes.Metadata;
using LogicBase.Core.PropertySheets;

namespace SD.Components.ServiceCalls
{
	[SetupEnsemble()]
	[ComponentCategory("ServiceDesk.PMExtensions")]
    [LogicBase.Core.Licensing.New.Attributes.ServiceContext(LogicBase.Core.Licensing.New.Attributes.ServicesDefinition.ServiceDesk)]
    [PropertyPageOrder("Inputs", "Advanced")]
    [PropertyPageJoin("Advanced", "Session", "others")]
    [PropertyPageJoin("Configuration", "Inputs", "Outputs", "service url", "headers", "parameters")]
	public class AddPermissionsToGroupComponent : AbstractSinglePathUsermanComponent
	{
		private VariableOrValueDataType _targetGroupName = new VariableOrValueDataType(typeof(string));
		private ArrayBuilderDataType _permissionsToAdd = new ArrayBuilderDataType(typeof(string));

		[VariableType(typeof(string))]
		[Category("Inputs")]
		[PropertyIndex(0)]
		public VariableOrValueDataType TargetGroupName
		{
			get { return this._targetGroupName; }
			set { this._targetGroupName = value; }
		}
		
		[Category("Inputs")]
		[PropertyIndex(1)]
		[VariableType(typeof(string), true)]
		public ArrayBuilderDataType PermissionsToAdd
		{
			get { return this._permissionsToAdd; }
			set { this._permissionsToAdd = value; }
		}

		public override void ReadFromStream(ObjectReadStream stream)
		{
			base.ReadFromStream(stream);
			// Both values are assigned through the properties, using the same keys that
			// WriteToStream writes.
			TargetGroupName = stream.GetValue<VariableOrValueDataType>("TargetGroupName");
			PermissionsToAdd = stream.GetValue<ArrayBuilderDataType>("PermissionsToAdd");
		}

		public override void WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			stream.AddValue("TargetGroupName", TargetGroupName);
			stream.AddValue("PermissionsToAdd", PermissionsToAdd);
		}

		public override void Run(IData data)
		{
			// The array builder's value is cast to string[], which matches the string element type
			// it was created with.
			string[] permissionsToAdd = (string[])PermissionsToAdd.GetValue(data);
			string groupName = TargetGroupName.GetString(data);

			try
			{
				// The argument order is session id, then the permission array, then the group name
				// last.
				base.GetProxy(data).AddPermissionsToGroup(base.GetSessionID(data), permissionsToAdd, groupName);
			}
			catch (Exception ex)
			{
				// The original exception stays available as InnerException under this fixed
				// message.
				throw new Exception("Failed invoking Userman web service to add permissions to group", ex);
			}
		}
	}

}
