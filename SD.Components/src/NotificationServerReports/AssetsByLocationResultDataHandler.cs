/*
 * Lets the workflow data layer handle AssetsByLocationResult values: it accepts only that exact
 * type and creates either a blank instance or an empty array.
 */
using System;
using LogicBase.Core.Data;

namespace SD.Components.NotificationServerReports
{
    public class AssetsByLocationResultDataHandler : AbstractDataHandler, IMultipleValueDataHandler
    {
        #region IDataHandler Members

        protected override bool CanConvertFrom(Type type)
        {
            if (type.Equals(typeof(AssetsByLocationResult))) return true;
            else return false;
        }

        /// <summary>
        /// Returns a zero-length array when array is true, otherwise a new instance with every
        /// property unset.
        /// </summary>
        public override object CreateNew(bool array)
        {
            if (array) return new AssetsByLocationResult[0];
            else return new AssetsByLocationResult();
        }

        public override Type DataType
        {
            get { return typeof(AssetsByLocationResult); }
        }

        #endregion
    }

}
