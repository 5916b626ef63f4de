/*
 * Holds a currency's code, name and symbol as XML attributes; Code "USD", Name "Dollar" and Symbol
 * "$" print as "USD Dollar ($)".
 */
using System;
using System.Xml.Serialization;

namespace SD.DataTypesCore.Data.Change
{
    [Serializable]
    public class Currency
    {
        [XmlAttribute] public string Code { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Symbol { get; set; }

        public override string ToString()
        {
            return Code + " " + Name + " (" + Symbol + ")";
        }
    }
}
