/*
 * Registers GroupWithUSNChanged as a workflow data type: CreateNew returns an empty array or a
 * blank instance, and CanConvertFrom refuses conversion from any other type.
 */
using System;
using LogicBase.Core.Data;

namespace SD.Components.ExchangeComponents.PMSync
{
    public class GroupWithUSNChangedDataHandler : AbstractDataHandler, IMultipleValueDataHandler
    {
        public override object CreateNew(bool array)
        {
            // The array flag chooses a zero-length array over a single object.
            if (array)
                return new GroupWithUSNChanged[0];
            return new GroupWithUSNChanged();
        }

        protected override bool CanConvertFrom(Type type)
        {
            return false;
        }

        public override Type DataType
        {
            get { return typeof(GroupWithUSNChanged); }
        }
    }
}
