// Stand-in for the workflow engine's SDK: the engine's exchange configuration (kept in the config exchange as message LBQ_Local_Defaults) and the type-list designer converter.
using System.Collections.Generic;
using System.ComponentModel;
using LogicBase.Core.Messaging.Implementations;

namespace Alvovio.SymQ
{
    public static class SymQConstants
    {
        /// <summary>The name of the exchange that holds the engine's exchange configuration.</summary>
        public const string Q_CONFIG = "symq.config";
    }
}

namespace LogicBase.Core.Messaging
{
    public enum KeyGenerationStrategy
    {
        IdentitySelect,
    }

    /// <summary>An exchange kept in a SQL database: its name and connection string (the flags and key strategy are not kept).</summary>
    public class SqlExchangeConfiguration
    {
        public SqlExchangeConfiguration()
        {
        }

        public SqlExchangeConfiguration(string name, bool firstFlag, bool secondFlag, KeyGenerationStrategy keyGeneration, string connectionString)
        {
            Name = name;
            ConnectionString = connectionString;
        }

        public string Name { get; set; }
        public string ConnectionString { get; set; }
    }

    /// <summary>The exchanges the engine knows; a new store of the config exchange starts with an empty one as LBQ_Local_Defaults.</summary>
    public class ExchangeConfiguration
    {
        public const string LocalDefaults = "LBQ_Local_Defaults";

        public ExchangeConfiguration()
        {
            SqlExchanges = new List<SqlExchangeConfiguration>();
        }

        public List<SqlExchangeConfiguration> SqlExchanges { get; set; }

        /// <summary>Adds the exchange, replacing one of the same name.</summary>
        public void AddExchangeConfiguration(SqlExchangeConfiguration configuration)
        {
            SqlExchanges.RemoveAll(c => c.Name == configuration.Name);
            SqlExchanges.Add(configuration);
        }

        internal static void AddDefaults(RelationalMapperExchange exchange)
        {
            if (exchange.Name == Alvovio.SymQ.SymQConstants.Q_CONFIG && exchange.Get(LocalDefaults) == null)
            {
                exchange.Put(new Message(new ExchangeConfiguration()) { ID = LocalDefaults });
            }
        }
    }
}

namespace LogicBase.Core.Data.TypeEditors
{
    /// <summary>Designer converter that offers the known data types for a Type property.</summary>
    public class TypeListTypeConverter : TypeConverter
    {
    }
}
