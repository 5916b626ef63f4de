// Stand-in for the workflow engine's message exchanges: the factory, the exchange interfaces, messages and attribute queries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LogicBase.Core.Messaging.Implementations;

namespace LogicBase.Core.Messaging
{
    /// <summary>Hands out one exchange per name, kept in a SQLite file under the ExchangeDataDirectory setting.</summary>
    public static class MessageExchangeFactory
    {
        private static readonly Dictionary<string, RelationalMapperExchange> exchanges = new Dictionary<string, RelationalMapperExchange>();

        /// <summary>The store is placed under the directory set when the name is first used in this process.</summary>
        public static IMessageExchange GetExchange(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("An exchange name is required");
            }
            lock (exchanges)
            {
                RelationalMapperExchange exchange;
                if (!exchanges.TryGetValue(name, out exchange))
                {
                    string directory = EngineSettings.Get("ExchangeDataDirectory");
                    directory = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "exchange-data" : directory);
                    Directory.CreateDirectory(directory);
                    StringBuilder file = new StringBuilder();
                    foreach (char c in name)
                    {
                        file.Append(char.IsLetterOrDigit(c) || c == '.' || c == '-' ? c : '_');
                    }
                    exchange = new RelationalMapperExchange(name, Path.Combine(directory, file + ".sqlite"));
                    ExchangeConfiguration.AddDefaults(exchange);
                    exchanges[name] = exchange;
                }
                return exchange;
            }
        }
    }

    public interface IMessageDeliveryTarget
    {
        /// <summary>Stores the message (an ORM payload is inserted or updated); returns its ID.</summary>
        string Put(Message message);
    }

    public interface IMessageExchange : IMessageDeliveryTarget
    {
        Message Get(string id);

        Message[] Get(Type payloadType, int maxCount);

        Message[] Get(Type payloadType, ExchangeAttributeQuery[] queries, MessageQueryType queryType);

        Message[] Get(ExchangeAttributeQuery[] queries, MessageQueryType queryType);

        long GetCount(Type payloadType);

        bool Contains(string id);

        bool Remove(string id);
    }

    /// <summary>A custom query an exchange answers (SimpleSelectStatementQuery).</summary>
    public interface IExchangeCustomQuery
    {
    }

    public class Message
    {
        public Message()
        {
        }

        public Message(object payload)
        {
            PayLoad = payload;
        }

        public string ID { get; set; }

        public object PayLoad { get; set; }
    }

    public class ExchangeAttribute
    {
        public ExchangeAttribute(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public object Value { get; set; }
    }

    public class ExchangeAttributeQuery
    {
        public ExchangeAttributeQuery()
        {
        }

        public ExchangeAttributeQuery(ExchangeAttribute attribute, MessageQueryAttributeQueryType queryType)
        {
            Attribute = attribute;
            QueryType = queryType;
        }

        public ExchangeAttribute Attribute { get; set; }

        public MessageQueryAttributeQueryType QueryType { get; set; }
    }

    /// <summary>How attribute queries combine: OR matches any query, every other name matches all.</summary>
    public enum MessageQueryType
    {
        And,
        AND,
        All,
        Contains,
        EqualWhere,
        OR,
    }

    /// <summary>Comparison of a field or attribute with a value; the spellings of one meaning share one value.</summary>
    public enum MessageQueryAttributeQueryType
    {
        Equals = 0,
        EqualWhere = 0,
        EQUALS = 0,
        Equal = 0,
        EQUAL = 0,
        EQUALS_IGNORE_CASE = 1,
        Contains = 2,
        StartsWith = 3,
        BeginsWith = 3,
        Like = 4,
        GreaterThanEquals = 6,
        GreaterThanOrEquals = 6,
        MoreEqualsThan = 6,
        LessThan = 7,
        LessEqualsThan = 8,
        LessThanOrEquals = 8,
        Null = 9,
        HasValue = 10,
    }
}
