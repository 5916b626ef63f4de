using System;
using LogicBase.Core.Messaging;
using LogicBase.Core.Messaging.Implementations;

namespace Alvovio.ServiceDesk.Im.Core.Components
{
    /// <summary>
    /// A data service over the exchange named ExchangeName: mapped objects are rows of their tables, other items are
    /// messages of their type, each found again by one key attribute.
    /// </summary>
    public abstract class ExchangeDataService
    {
        public string ExchangeName { get; set; }

        protected RelationalMapperExchange Exchange
        {
            get { return (RelationalMapperExchange)MessageExchangeFactory.GetExchange(ExchangeName); }
        }

        /// <summary>The first stored row of the type whose column has the value, or null.</summary>
        protected T FindObject<T>(string column, string value) where T : AbstractRelationalMappingObject
        {
            Array found = Exchange.GetObjectsWhere(typeof(T), new FieldWhereCondition(column, MessageQueryAttributeQueryType.Equals, value));
            return found.Length == 0 ? null : (T)found.GetValue(0);
        }

        /// <summary>Inserts or updates the row; an item without a key replaces the row whose column holds the same value.</summary>
        protected void PutObject<T>(T item, string column, string value) where T : AbstractRelationalMappingObject
        {
            Require(value, typeof(T), column);
            if (string.IsNullOrEmpty(item.PrimaryKeyID))
            {
                T known = FindObject<T>(column, value);
                item.PrimaryKeyID = known == null ? null : known.PrimaryKeyID;
            }
            Exchange.Put(new Message(item));
        }

        /// <summary>The stored message of the type whose attribute has the value, or null.</summary>
        protected Message Find(Type type, string attribute, string value)
        {
            ExchangeAttributeQuery query = new ExchangeAttributeQuery(new ExchangeAttribute(attribute, value), MessageQueryAttributeQueryType.Equals);
            Message[] found = Exchange.Get(type, new[] { query }, MessageQueryType.And);
            return found.Length == 0 ? null : found[0];
        }

        /// <summary>Stores the item, replacing the message of its type with the same key.</summary>
        protected void Store(object item, string attribute, string key)
        {
            Require(key, item.GetType(), attribute);
            Message known = Find(item.GetType(), attribute, key);
            Exchange.Put(new Message(item) { ID = known == null ? null : known.ID });
        }

        protected void Delete(Type type, string attribute, string key)
        {
            Message known = Find(type, attribute, key);
            if (known == null)
            {
                throw new ArgumentException("No " + type.Name + " with " + attribute + " " + key + ".");
            }
            Exchange.Remove(known.ID);
        }

        protected T[] All<T>()
        {
            return Array.ConvertAll(Exchange.Get(typeof(T), 0), m => (T)m.PayLoad);
        }

        protected static string NewIdIfEmpty(string id)
        {
            return string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id;
        }

        protected static void Require(string value, Type type, string name)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException("A " + type.Name + " needs its " + name + ".");
            }
        }
    }
}
