/*
 * Sends each object of a configured array to a message exchange as its own message. Run resolves
 * the exchange connection string, gets the exchange from MessageExchangeFactory and evaluates
 * ItemsToInsert against the process data. It then puts one Message per element, with the element
 * as PayLoad, and the exchange's handling of each message decides whether it inserts or updates.
 * The component has one outgoing path and declares no output variable, and the stream overrides
 * persist its three fields.
 */
using System;
using System.ComponentModel;
using LogicBase.Core;
using Brareza.ServiceDesk.Data;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Exceptions;
using LogicBase.Core.Licensing;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Logging;
using LogicBase.Core.Messaging;
using LogicBase.Core.Messaging.Implementations;
using LogicBase.Core.PropertySheets;
using LogicBase.Framework;
using LogicBase.Framework.Attributes;
using LogicBase.Core.Utilities.PropertySheets;
using LogicBase.Core.DataPickers;
using System.Xml.Serialization;

namespace SD.Components.DB
{
    /// <summary>
    /// <para>Insert or Update Multiple Incidents in the Database</para>
    /// </summary>
    [ServiceContext("ServiceDesk")]    
    [PropertyPageJoin("Inputs", new string[] { "Definition", "Message ID" })]
    [ComponentCategory("ServiceDesk.Data.Incidents")]
    
    public class InsertOrUpdateIncident : AbstractSinglePathProcessComponent, IStorable
    {
        private VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(typeof (string), "lme://server[:port]/queueName");

        [VariableType(typeof(string)),Category("Inputs"),PropertyIndex(0), ComponentUsage("The message exchange to send this message to.")]
        public VariableOrValueDataType ExchangeConnectionString
        {
            get { return _exchangeConnectionString; }
            set { _exchangeConnectionString = value; IsValid(true); }
        }

        private Type _dataType = typeof( ServiceDeskIncident );
        // Has no initializer, so it is null until set in the designer or loaded by ReadFromStream;
        // the property carries the ArrayBuilderNotEmptyRule attribute.
        private ArrayBuilderDataType _itemsToInsert;


        [ArrayBuilderNotEmptyRule, Category("Inputs"), PropertyIndex( 2 ), VariableType(typeof(ServiceDeskIncident),true)]
        public ArrayBuilderDataType ItemsToInsert
        {
            get { return _itemsToInsert; }
            set { _itemsToInsert = value; IsValid(true); }
        }

        #region Run Implementation


        // The foreach casts each element to AbstractRelationalMappingObject and the exchange is
        // cast to IMessageDeliveryTarget. An element of another type throws mid-loop, after the
        // earlier elements have already been put.
        public override void Run( IData data )
        {
            var exchangeHandler = (string)_exchangeConnectionString.GetValue(data);

            IMessageExchange exchange = MessageExchangeFactory.GetExchange(exchangeHandler);

            //get the array of objects to insert or update
            var insertOrUpdateObjects = ItemsToInsert.GetValue( data );

            //iterate through the array and put each object into the exchange
            foreach (AbstractRelationalMappingObject relObject in insertOrUpdateObjects)
            {
                // One message per object: an array of four items results in four Put calls, in
                // array order.
                var message = new Message { PayLoad = relObject };
                ((IMessageDeliveryTarget)exchange).Put(message);
            }
        }

        #endregion //Run Implementation

        #region IStorable Members

        public override void WriteToStream( ObjectWriteStream info )
        {
            base.WriteToStream(info);
            info.AddValue( "_itemsToInsert", _itemsToInsert );
            info.AddValue( "_exchangeConnectionString", _exchangeConnectionString );
            info.AddValue( "_dataType", _dataType );
        }

        public override void ReadFromStream( ObjectReadStream info )
        {
            base.ReadFromStream( info );           
            // Keys must match those written in WriteToStream; each value is read by name with its
            // expected type and cast back.
            _dataType = (Type)info.GetValue( "_dataType", typeof( Type ) );
            _itemsToInsert = (ArrayBuilderDataType)info.GetValue( "_itemsToInsert", typeof( ArrayBuilderDataType ) );
            _exchangeConnectionString = (VariableOrValueDataType)info.GetValue( "_exchangeConnectionString", typeof( VariableOrValueDataType ) );
        }

        #endregion IStorable Members
    }
}
