// Stand-in for the engine's BusinessTimeSpan: a plain wrapper of a TimeSpan (no business-hours calendar).
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;

namespace LogicBase.Core.Data.DataTypes
{
    /// <summary>A span of time; written as TimeSpan text ("1.02:30:00") in XML and in workflow constants.</summary>
    [Serializable]
    [TypeConverter(typeof(BusinessTimeSpanConverter))]
    public class BusinessTimeSpan
    {
        public BusinessTimeSpan()
        {
        }

        public BusinessTimeSpan(TimeSpan timeSpan)
        {
            TimeSpan = timeSpan;
        }

        [XmlIgnore]
        public TimeSpan TimeSpan { get; set; }

        [XmlText]
        public string Text
        {
            get { return TimeSpan.ToString("c", CultureInfo.InvariantCulture); }
            set { TimeSpan = TimeSpan.Parse(value, CultureInfo.InvariantCulture); }
        }

        public override string ToString()
        {
            return Text;
        }
    }

    public class BusinessTimeSpanConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || sourceType == typeof(TimeSpan) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is TimeSpan)
            {
                return new BusinessTimeSpan((TimeSpan)value);
            }
            return value is string ? new BusinessTimeSpan { Text = (string)value } : base.ConvertFrom(context, culture, value);
        }
    }
}
