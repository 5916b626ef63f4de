/*
 * Defines a ServiceDesk data-upgrade process component whose only setting is a connection string,
 * held as a variable-or-value and shown first under Input. The setting is saved under the key
 * "exchangeConnectionString" after the base class's state and read back in the same base-first
 * order, so both stream methods must keep that key and order in step.
 */
using LogicBase.Core;
using LogicBase.Core.PropertySheets;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Framework;
using LogicBase.Core.Data.TypeEditors;
using LogicBase.Core.Licensing.New.Attributes;
using System.ComponentModel;

namespace SD.Components.ExchangeComponents
{
    [ServiceContext("ServiceDesk")]
    [ComponentCategory("ServiceDesk.Data.Upgrade")]
    public class FixMappedAdGroupsComponent : AbstractSinglePathProcessComponent
    {

        public FixMappedAdGroupsComponent()
            : base()
        {

        }

        /// <summary>
        /// Starts as a string-typed variable-or-value that holds a literal default text until a
        /// designer replaces it.
        /// </summary>
        private VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");
        [VariableType(typeof(string))]
        [Category("Input")]
        [PropertyIndex(0)]
        public VariableOrValueDataType ExchangeConnectionString
        {
            get { return _exchangeConnectionString; }
            set
            {
                _exchangeConnectionString = value;
                IsValid(true);
            }
        }

        public override void Run(IData data)
        {
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            _exchangeConnectionString = stream.GetValue<VariableOrValueDataType>("exchangeConnectionString");
        }

        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("exchangeConnectionString", (object)_exchangeConnectionString);
        }
    }
}
