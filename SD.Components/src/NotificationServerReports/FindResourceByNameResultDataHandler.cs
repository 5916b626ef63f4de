/*
 * Lets the LogicBase data layer handle FindResourceByNameResult values: it accepts that exact type
 * for conversion, creates either a zero-length array or a blank instance on request, and reports
 * FindResourceByNameResult as its data type.
 */
using System;
using LogicBase.Core.Data;

namespace SD.Components.NotificationServerReports
{
    /// <summary>
    /// Handles conversions on the default data type 
    /// </summary>
    public class FindResourceByNameResultDataHandler : AbstractDataHandler,IMultipleValueDataHandler
    {
        protected override bool CanConvertFrom(Type type)
        {
            // Type.Equals is an exact match, so a subclass of FindResourceByNameResult is not
            // accepted.
            if(type.Equals(typeof(FindResourceByNameResult)))
                return true;
            else
                return false;
        }

        public override object CreateNew(bool array)
        {
            // A zero-length array gives an array variable an empty starting value rather than
            // null.
            if(array)
                return new FindResourceByNameResult[0];
            else
                return new FindResourceByNameResult();
        }

        public override Type DataType
        {
            get 
            {
                return typeof(FindResourceByNameResult); ;
            }
        }
    }
}
