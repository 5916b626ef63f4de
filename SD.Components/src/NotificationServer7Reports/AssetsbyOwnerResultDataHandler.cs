/*
 * Data handler for AssetsbyOwnerResult. It accepts only that exact type, and CreateNew returns an
 * empty array or a new blank object.
 */
using System;
using LogicBase.Core.Data;

namespace SD.Components.NotificationServer7Reports
{
	public class AssetsbyOwnerResultDataHandler : AbstractDataHandler, IMultipleValueDataHandler, IDataHandler
	{
		protected override bool CanConvertFrom(Type type)
		{
			if (type.Equals(typeof(AssetsbyOwnerResult))) return true;
			return false;
		}
		#region IDataHandler Members
		public override object CreateNew(bool array)
		{
			if (array) return new AssetsbyOwnerResult[0];
			return new AssetsbyOwnerResult();
		}
		public override Type DataType
		{
			get
			{
				return typeof(AssetsbyOwnerResult);
			}
		}
		#endregion
	}
}
