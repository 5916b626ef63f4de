/*
 * Registers AssetsByLocationResult as a workflow data type. CanConvertFrom accepts only that exact
 * type. CreateNew returns an empty array when asked for an array, and otherwise a new instance
 * with default fields.
 */
#region using

using System;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Data.TypeConverters;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Framework;
using Alvovio.Workflow.Core;
using Alvovio.Workflow.Core.ReportMgmtWS7;
using Constants = Alvovio.Workflow.Core.Constants;

#endregion


namespace SD.Components.NotificationServer7Reports
{
    public class AssetsByLocationResultDataHandler : AbstractDataHandler,IMultipleValueDataHandler
    {
        protected override bool CanConvertFrom(Type type)
        {
            // Type.Equals matches only the exact type, so a subclass of AssetsByLocationResult is
            // not accepted.
            if(type.Equals(typeof(AssetsByLocationResult)))
                    return true;
            return false;
        }

        public override object CreateNew(bool array)
        {
            // The array form has length zero, so callers start from an empty list rather than from
            // one blank element.
            if (array)
                return new AssetsByLocationResult[0];
            return new AssetsByLocationResult();
        }

        public override Type DataType
        {
            get { return typeof(AssetsByLocationResult); }
        }
    }
}
