/*
 * Creates the EmailServerInfo table on SQL Server, either under that fixed name or under a table
 * name supplied at run time, and reports the result as one of two named outcome paths. The
 * override flag and name are persisted through WriteToStream and ReadFromStream, and RunValidation
 * rejects an enabled override that has no name. Run builds the CREATE TABLE text, opens a
 * SqlConnection from the inherited connection string and executes the statement. An error raised
 * while the connection is open routes to the failed path, while an error before it opens
 * propagates to the caller.
 */
namespace GeneratedComponents.EmailServerInfo {
    using System;
    using LogicBase.Core;
    using LogicBase.Framework;
    using LogicBase.Core.Data;
    using LogicBase.Core.Data.DataTypes;
    using System.ComponentModel;
    using LogicBase.Core.Generators.SQL;
    using LogicBase.Core.Utilities.PropertySheets;
    using LogicBase.Core.Utilities.DynamicType;

    [DatabaseDriverDeploymentAttribute("LogicBase.Core.Generators.SQL.DriverInfos.SQLDriverInfo")]
    [VirtuosoComponentDescriptionAttribute()]
    public class CreateEmailServerInfo: AbstractConnectionStringMultiPathComponent, IStorable
    {
        /// <summary>
        /// Run returns these strings and GetConnectionPaths lists them, so both must use the same
        /// values.
        /// </summary>
        public const string DonePath = "Table created";
        public const string FailedPath = "Table was not created";

        public CreateEmailServerInfo()
        {
        }

        private bool overrideTableName = false;
        [Category("Table Name Override")]
        public bool OverrideTableName
        {
            get
            {
                return this.overrideTableName;
            }
            set
            {
                if (this.overrideTableName != value)
                {
                    this.overrideTableName = value;
                }
            }
        }

        /// <summary>
        /// Holds either a literal or a variable that is resolved per run through GetValue(data); it
        /// is read only when overrideTableName is true.
        /// </summary>
        private VariableOrValueDataType tableName = new VariableOrValueDataType(typeof(string));
        [VariableTypeAttribute(typeof(string), false)]
        [BoolConditionalHide("OverrideTableName", BoolConditionalHideType.HideWhenFalse)]
        [Category("Table Name Override")]
        public VariableOrValueDataType TableName
        {
            get
            {
                return this.tableName;
            }
            set
            {
                if (this.tableName != value)
                {
                    this.tableName = value;
                }
            }
        }

        public override void WriteToStream(ObjectWriteStream stream)
        {
            base.WriteToStream(stream);
            stream.AddValue("overrideTableName", this.overrideTableName);
            stream.AddValue("tableName", this.tableName);
        }

        public override void ReadFromStream(ObjectReadStream stream)
        {
            base.ReadFromStream(stream);
            // If a key is missing from the stream, the field keeps its initializer value, so a
            // stream saved without these settings still loads.
            if (stream.ContainsValue("overrideTableName"))
            {
                this.overrideTableName = stream.GetBoolean("overrideTableName");
            }
            if (stream.ContainsValue("tableName"))
            {
                this.tableName = (VariableOrValueDataType)stream.GetValue("tableName", typeof(VariableOrValueDataType));
            }
        }

        protected override InvalidReason[] RunValidation()
        {
            InvalidReasonsList invalidReasons = new InvalidReasonsList();
            invalidReasons.AddRange(base.RunValidation());
            // The name is only required when the override is on; otherwise the fixed table name is
            // used and this field is ignored.
            if (this.overrideTableName && !this.tableName.IsFilledIn())
            {
                invalidReasons.Add(new InvalidReason(this, "Table Name must have a value"));
            }
            return invalidReasons.GetInvalidReasons();
        }

        private static string GetSQLCreateStatement()
        {
            return "CREATE TABLE EmailServerInfo (MailAccountID INT NOT NULL PRIMARY KEY IDENTITY"
                + ",EmailServerName NVARCHAR(256)"
                + ",EmailMonitoredBoxName NVARCHAR(256)"
                + ",EmailUserName NVARCHAR(256)"
                + ",EmailPassword NVARCHAR(256)"
                + ",UseSSL BIT"
                + ",EmailServerProtocol NVARCHAR(10)"
                + ",EmailServerPort INT"
                + ")";
        }

        private string GetSQLCreateStatementWithNewTableName(IData data)
        {
            string sql = GetSQLCreateStatement();
            // The pattern has no regex metacharacters, so it matches literally, and the statement
            // contains it once, giving split[0] = "CREATE" and split[1] = "(MailAccountID ...".
            string[] split = System.Text.RegularExpressions.Regex.Split(sql, " TABLE EmailServerInfo ");
            // Doubling each closing bracket keeps the whole name inside one bracket-delimited
            // identifier, e.g. My]Tab becomes [My]]Tab], yielding CREATE TABLE [My]]Tab]
            // (MailAccountID ....
            string quotedTableName = "[" + Convert.ToString(this.tableName.GetValue(data)).Replace("]", "]]") + "]";
            return split[0] + " TABLE " + quotedTableName + " " + split[1];
        }

        public override string Run(IData data)
        {
            try
            {
                // The connection string is resolved against the current data and cast to string,
                // so it must resolve to a string value.
                System.Data.IDbConnection conn = new System.Data.SqlClient.SqlConnection((string)this.ConnectionString.GetValue(data));

                string commandString;
                if (!this.overrideTableName)
                {
                    commandString = GetSQLCreateStatement();
                }
                else
                {
                    commandString = GetSQLCreateStatementWithNewTableName(data);
                }

                if (this.IsInfoEnabled)
                {
                    this.LogInfo(data, commandString);
                }
                //Make command with SQL statement and connection settings
                string returnValue = DonePath;
                try
                {
                    System.Data.IDbCommand cmd = conn.CreateCommand();

                    cmd.CommandText = commandString;
                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    if (this.IsErrorEnabled)
                    {
                        this.LogError(data, e);
                    }
                    //Reroute when connection status remains open
                    if (conn.State == System.Data.ConnectionState.Open)
                    {
                        returnValue = FailedPath;
                    }
                    else
                    {
                        throw e;
                    }
                }
                finally
                {
                    // Only a connection that reached the Open state is closed and disposed here.
                    if (conn != null && conn.State == System.Data.ConnectionState.Open)
                    {
                        conn.Close();
                        conn.Dispose();
                    }
                }
                return returnValue;
            }
            catch (Exception e)
            {
                if (this.IsErrorEnabled)
                {
                    this.LogError(data, "Unhandled exception at Run with message :" + e.Message);
                }
                throw;
            }
        }

        public override string[] GetConnectionPaths()
        {
            // Lists the success path first and the failure path second.
            string[] paths = new string[2];
            paths[0] = DonePath;
            paths[1] = FailedPath;
            return paths;
        }
    }
}
