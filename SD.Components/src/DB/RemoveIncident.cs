/*
 * Removes one relational object from a message exchange by its primary key and reports whether it
 * was there. Run resolves the exchange connection string and the object to remove from the process
 * data, and throws if the object is new or has no primary key. Otherwise it checks Contains before
 * calling Remove, returning "Found" after a removal and "Not Found" when the key is absent. The
 * exchange setting and the object setting are persisted through the stream overrides.
 */
using System;
using LogicBase.Core;
using Brareza.ServiceDesk.Data;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Exceptions;
using LogicBase.Core.Licensing;
using LogicBase.Core.Licensing.New.Attributes;
using LogicBase.Core.Logging;
using LogicBase.Core.Messaging;
using LogicBase.Core.PropertySheets;
using LogicBase.Framework;
using LogicBase.Framework.Attributes;
using System.Xml.Serialization;
using LogicBase.Core.Messaging.Implementations;
using LogicBase.Core.Utilities.PropertySheets;
using System.ComponentModel;
using LogicBase.Core.DataPickers;

namespace SD.Components.DB
{
    /// <summary>
    /// <para>Remove a ServiceDesk Incident from the Database</para>
    /// </summary>
    [ServiceContext("ServiceDesk")]    
    [PropertyPageJoin("Inputs", new[] { "Definition", "Message ID" })]
    [ComponentCategory("ServiceDesk.Data.Incidents")]
    public class RemoveIncident : AbstractMultiPathProcessComponent, IStorable
    {
        // Returned by Run and listed by GetConnectionPaths; no data is declared for either path.
        private const string OBJECT_EXISTS_PATH = "Found";
        private const string OBJECT_DOES_NOT_EXISTS_PATH = "Not Found";

        #region Configuration Properties

        private VariableOrValueDataType _exchangeConnectionString = new VariableOrValueDataType(typeof(string), "lme://server[:port]/queueName");

        [PropertyIndex(0), VariableType(typeof(string)), Category("Inputs"),  ComponentUsage("The message exchange to send this message to.")]
        public VariableOrValueDataType ExchangeConnectionString
        {
            get { return _exchangeConnectionString; }
            set { _exchangeConnectionString = value; IsValid(true); }
        }

        private Type _dataType = typeof(ServiceDeskIncident);

        // Has no default; the property carries VariableOrValueNotEmptyRule, and Run casts the
        // resolved value to AbstractRelationalMappingObject.
        private VariableOrValueDataType _objectToRemove;

        [VariableOrValueNotEmptyRule, Category("Inputs"), PropertyIndex(2), VariableType(typeof(ServiceDeskIncident),false)]
        public VariableOrValueDataType ObjectToRemove
        {
            get { return _objectToRemove; }
            set { _objectToRemove = value; IsValid(true); }
        }


        #endregion

        #region Run Implementation


        public override string Run(IData data)
        {
            var exchangeHandler = (string)_exchangeConnectionString.GetValue(data);

            // The exchange is fetched on every run, and both Contains and Remove are called on it
            // with the object's PrimaryKeyID.
            IMessageExchange exchange = MessageExchangeFactory.GetExchange(exchangeHandler);
          
            //get the object to remove from the local memory context
            var removeObject = (AbstractRelationalMappingObject)ObjectToRemove.GetValue( data );

            //the object must already exist and have a primary key
            if (removeObject.NewObject) throw new Exception("Object to remove cannot be a New Object");
            // Both checks run before the exchange is touched, new-object check first: an object
            // with NewObject false but an empty PrimaryKeyID fails here and the exchange is left
            // unchanged.
            if (string.IsNullOrEmpty(removeObject.PrimaryKeyID)) throw new Exception("Object to remove must have a PrimaryKey ID");

            //if the object exists, remove it!
            if (exchange.Contains(removeObject.PrimaryKeyID))
            {
                //remove the object from the exchange
                exchange.Remove(removeObject.PrimaryKeyID);

                //call the object was found path
                return OBJECT_EXISTS_PATH;
            }
            // A key absent from the exchange is not an error; nothing is removed and this path is
            // taken.
            return OBJECT_DOES_NOT_EXISTS_PATH;
        }

        #endregion //Run Implementation

        #region Overrides

        public override string[] GetConnectionPaths()
        {
            return new[] { OBJECT_EXISTS_PATH, OBJECT_DOES_NOT_EXISTS_PATH };
        }

      

        #endregion //Overrides

        #region IStorable Members

        // Key names must match those read in ReadFromStream, which restores them after the base
        // state.
        public override void WriteToStream( ObjectWriteStream info )
        {
            base.WriteToStream(info);
            info.AddValue( "_exchangeConnectionString", _exchangeConnectionString );
            info.AddValue( "_dataType", _dataType );
            info.AddValue( "_objectToRemove", _objectToRemove );
        }

        public override void ReadFromStream( ObjectReadStream info )
        {
            base.ReadFromStream( info );           
            _dataType = (Type)info.GetValue( "_dataType", typeof( Type ) );
            _exchangeConnectionString = (VariableOrValueDataType)info.GetValue( "_exchangeConnectionString", typeof( VariableOrValueDataType ) );
            _objectToRemove = (VariableOrValueDataType)info.GetValue( "_objectToRemove", typeof( VariableOrValueDataType ) );
        }

        #endregion IStorable Members
    }
}
