/*
 * Formats a merge field by reading a process variable as text and replacing every occurrence of
 * FindText with ReplaceWith. GetResult converts the variable's value to a string and substitutes
 * an empty replacement when ReplaceWith is null. It returns an empty string when no variable is
 * named or its text is empty. RunValidation requires FindText and flags an empty ReplaceWith
 * separately. Both settings are saved and loaded by the additional stream methods under matching
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Text;

using LB = LogicBase.Core;
using LI = LogicBase.Framework;
using LM = LogicBase.Core.Messaging;
using LC = LogicBase.Core;
using LD = LogicBase.Core.Data;
using LCDT = LogicBase.Core.Data.DataTypes;

namespace SD.Components.MergeFieldFormatters
{
    /// <summary>
    /// The resulting text has every occurrence of the specified 'Find Text' replaced with the 'Replace With' text.
    /// </summary>
    public class TextReplacerFormatter : LCDT.AbstractVariableMergeField
    {
        private string findText;
        /// <summary>
        /// The text used to search for and replace with resulting text when formatting occurs.
        /// </summary>
        public string FindText
        {
            get
            {
                return findText;
            }
            set
            {
                findText = value;
            }
        }

        private string replaceWith;
        /// <summary>
        /// The text to replace the 'Find Text' with when the result is used.
        /// </summary>
        public string ReplaceWith
        {
            get
            {
                return replaceWith;
            }
            set
            {
                replaceWith = value;
            }
        }
        
        /// <summary>
        /// Does nothing, so the variable data, type and array flag passed in are ignored.
        /// </summary>
        public override void SetUp(string variableData, Type variableType, bool isArray)
        {
        }

        public override string GetResult(LB.Data.IData data)
        {
            if (!string.IsNullOrEmpty(variableName))
            {
                // A variable holding a non-string value is converted to its text form.
                string unFormattedResult = Convert.ToString(data[variableName]);
                if (!string.IsNullOrEmpty(unFormattedResult))
                {
                    // A null replacement is written back into the field as an empty string, so
                    // later calls and a later save see empty text.
                    if (replaceWith == null)
                    {
                        replaceWith = string.Empty;
                    }
                    // String.Replace throws on a null or empty find text, which RunValidation
                    // reports at Run level. Example: value "a-b-c" with find "-" and replace "+"
                    // gives "a+b+c"; with ReplaceWith null it gives "abc".
                    string result = unFormattedResult.Replace(findText, replaceWith);
                    return result;
                }
            }
            return string.Empty;
        }
        public override bool  CanConvertFrom(LCDT.IMergeField field)
        {
            // Returns false for every field, so this formatter never takes over another merge
            // field, and ConvertFrom does nothing.
            return false;
        }

        public override void ConvertFrom(LCDT.IMergeField field)
        {
        }

        public override LCDT.MergeSearchSpecs GetMergeSearchSpecs()
        {
            // Asks for single string variables, also offering types convertible to string and
            // optional data.
            LCDT.MergeSearchSpecs specs = new LCDT.MergeSearchSpecs();
            specs.DataType = typeof(string);
            specs.IsArray = false;
            specs.IncludeConvertableTypes = true;
            specs.IncludeOptionalData = true;

            return specs;
        }

        public override void WriteAdditionalToStream(LI.ObjectWriteStream stream)
        {
            stream.AddValue("_findText", findText);
            stream.AddValue("_replaceWith", replaceWith);
        }

        public override void ReadAdditionalFromStream(LI.ObjectReadStream stream)
        {
            // The keys must match those in WriteAdditionalToStream; a missing key goes straight
            // into the field.
            findText = stream.GetString("_findText");
            replaceWith = stream.GetString("_replaceWith");
        }

        public override string GetName()
        {
            return "Text Replacer";
        }

        protected override LI.InvalidReason[] RunValidation()
        {
            List<LI.InvalidReason> reasons = new List<LogicBase.Framework.InvalidReason>();
            if (string.IsNullOrEmpty(findText))
            {
                reasons.Add(new LI.InvalidReason(this, "You must specify the text to find if using the text replacer merge formatter.", LogicBase.Framework.BreakLevel.Run));
            }
            if (string.IsNullOrEmpty(replaceWith))
            {
                reasons.Add(new LI.InvalidReason(this, "If you do not provide 'replace with' text, the 'find text' strings will be removed.", LogicBase.Framework.BreakLevel.Design));
            }
            return reasons.ToArray();
        }

        public override Type GetVariableType()
        {
            return typeof(string);
        }
    }
}
