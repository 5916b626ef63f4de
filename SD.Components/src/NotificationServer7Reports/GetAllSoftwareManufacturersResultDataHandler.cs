/*
 * Data handler for GetAllSoftwareManufacturersResult. CanConvertFrom accepts only that exact type
 * and DataType reports it. CreateNew(true) returns an empty array and CreateNew(false) returns a
 * blank object.
 */
using System;
using LogicBase.Core.Data;

namespace SD.Components.NotificationServer7Reports
{
	public class GetAllSoftwareManufacturersResultDataHandler : AbstractDataHandler, IMultipleValueDataHandler, IDataHandler
	{
		protected override bool CanConvertFrom(Type type)
		{
			if (type.Equals(typeof(GetAllSoftwareManufacturersResult))) return true;
			return false;
		}
		#region IDataHandler Members
		public override object CreateNew(bool array)
		{
			if (array) return new GetAllSoftwareManufacturersResult[0];
			return new GetAllSoftwareManufacturersResult();
		}
		public override Type DataType
		{
			get
			{
				return typeof(GetAllSoftwareManufacturersResult);
			}
		}
		#endregion
	}
}
