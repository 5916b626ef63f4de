// Stand-in for the workflow engine's SDK: merge text ([name] fields filled from process variables or merge-field plug-ins) and the merge-field base.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using LogicBase.Framework;

namespace LogicBase.Core.Data.DataTypes
{
    /// <summary>Text whose [name] fields are replaced by the merge field of that name, else by the process variable.</summary>
    public class AsciiMergeDataType
    {
        private List<MergeFieldEntry> fields = new List<MergeFieldEntry>();

        public AsciiMergeDataType() : this("")
        {
        }

        public AsciiMergeDataType(string text)
        {
            PreMergedData = text;
        }

        [XmlAttribute("Text")]
        public string PreMergedData { get; set; }

        [XmlElement("Field")]
        public List<MergeFieldEntry> Fields
        {
            get { return fields; }
            set { fields = value; }
        }

        /// <summary>A field naming neither a merge field nor a variable stays as written.</summary>
        public string GetMergedData(IData data)
        {
            return Regex.Replace(PreMergedData ?? "", @"\[([^\[\]]+)\]", match =>
            {
                string name = match.Groups[1].Value;
                MergeFieldEntry entry = fields.Find(f => f.Name == name);
                if (entry != null)
                {
                    return Encode(entry.CreateField().GetResult(data));
                }
                return data.ContainsKey(name) ? Encode(Convert.ToString(data[name], CultureInfo.InvariantCulture)) : match.Value;
            });
        }

        protected virtual string Encode(string value)
        {
            return value;
        }

        public override string ToString()
        {
            return PreMergedData;
        }
    }

    /// <summary>Merge text for HTML: merged values are HTML-encoded.</summary>
    public class HTMLMergeDataType : AsciiMergeDataType
    {
        public void CopyFrom(AsciiMergeDataType other)
        {
            PreMergedData = other.PreMergedData;
            Fields = other.Fields;
        }

        protected override string Encode(string value)
        {
            return WebUtility.HtmlEncode(value);
        }
    }

    /// <summary>A merge-field plug-in in merge text: its type and the values it stores (its saved state).</summary>
    public class MergeFieldEntry
    {
        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public string Type;

        [XmlElement("Value")]
        public List<MergeFieldValue> Values = new List<MergeFieldValue>();

        public IMergeField CreateField()
        {
            IStorable field = (IStorable)Activator.CreateInstance(System.Type.GetType(Type, true));
            ObjectWriteStream stored = new ObjectWriteStream();
            foreach (MergeFieldValue value in Values)
            {
                stored.AddValue(value.Name, value.Text);
            }
            field.ReadFromStream(new ObjectReadStream(stored));
            return (IMergeField)field;
        }
    }

    public class MergeFieldValue
    {
        [XmlAttribute]
        public string Name;

        [XmlText]
        public string Text;
    }

    public interface IMergeField
    {
        string GetName();
        string GetResult(IData data);
    }

    public class MergeSearchSpecs
    {
        public Type DataType;
        public bool IsArray;
        public bool IncludeConvertableTypes;
        public bool IncludeOptionalData;
    }

    /// <summary>A merge field formatting one process variable (variableName, saved as "variableName").</summary>
    public abstract class AbstractVariableMergeField : IMergeField, IStorable
    {
        protected string variableName;

        public abstract void SetUp(string variableData, Type variableType, bool isArray);
        public abstract string GetResult(IData data);
        public abstract bool CanConvertFrom(IMergeField field);
        public abstract void ConvertFrom(IMergeField field);
        public abstract MergeSearchSpecs GetMergeSearchSpecs();
        public abstract void WriteAdditionalToStream(ObjectWriteStream stream);
        public abstract void ReadAdditionalFromStream(ObjectReadStream stream);
        public abstract string GetName();
        public abstract Type GetVariableType();

        protected virtual InvalidReason[] RunValidation()
        {
            return new InvalidReason[0];
        }

        public void WriteToStream(ObjectWriteStream stream)
        {
            stream.AddValue("variableName", variableName);
            WriteAdditionalToStream(stream);
        }

        public void ReadFromStream(ObjectReadStream stream)
        {
            variableName = stream.GetString("variableName");
            ReadAdditionalFromStream(stream);
        }
    }
}
