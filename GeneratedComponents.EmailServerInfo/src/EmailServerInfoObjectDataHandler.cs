/*
 * Registers EmailServerInfoObject as a framework data type: it creates one new object or an empty
 * array of them, and refuses conversion from any other type.
 */
using LogicBase.Core.Data;

namespace GeneratedComponents.EmailServerInfo
{
	 public class EmailServerInfoObjectDataHandler:AbstractDataHandler,IMultipleValueDataHandler
	{
		#region AbstractDataHandler methods
		public override System.Type DataType
		{
			get
			{
				return typeof(EmailServerInfoObject);
			}
		}
		public override object CreateNew(bool array)
		{
			if(array)
			{
				return System.Array.CreateInstance(DataType,0);
			}
			return System.Activator.CreateInstance(DataType);
		}

		protected override bool CanConvertFrom(System.Type t)
		{
			return false;
		}

		#endregion
	}
}
