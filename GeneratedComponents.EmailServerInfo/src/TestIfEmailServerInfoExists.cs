/*
 * Checks whether the table described by the selected data type's TableDefinitionAttribute exists,
 * by running a query that reads no rows and routing the flow to one of two paths. Run builds the
 * table name from the attribute's Prefix, Definition and Suffix. It takes the connection, and
 * unless configured never to, the transaction from the base class. It returns DonePath when the
 * query succeeds and FailedPath when it throws. GetConnectionPaths exposes the same two path
 * names, so they must stay in step with Run's return values.
 */
namespace GeneratedComponents.EmailServerInfo
{
	using System;
	using System.Data;
	using System.Reflection;
	using System.ComponentModel;

	using LogicBase.Core;
	using LogicBase.Framework;
	using LogicBase.Core.Data;
	using LogicBase.Core.Data.TypeEditors;
	using LogicBase.Core.Utilities.DynamicType;

	/// <summary>
	/// This component was created by LogicBase: Virtuoso.  LogicBase allows you to
	/// generate components against many external sources of data.  These
	/// components are complete out of the box and created without writing any code!
	/// To create more custom components,  select "Import Components" from the
	/// bottom of your component tree, and from the window that pops up choose "Create Integration
	/// Library"
	/// </summary>
	[DatabaseDriverDeploymentAttribute("LogicBase.Core.Generators.SQL.DriverInfos.SQLDriverInfo")]
	[VirtuosoComponentDescriptionAttribute()]
	public class TestIfEmailServerInfoExists :  AbstractConnectionStringMultiPathComponent
 , IStorable
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public TestIfEmailServerInfoExists()
		{
		}

		#region Input parameters

		/// <summary>
		/// Selects the data type whose TableDefinitionAttribute names the table; setting it re-runs
		/// validation through IsValid(true), and it starts as EmailServerInfoObject.
		/// </summary>
		[TypeConverter(typeof(ComplexTypeListTypeConverter)), Category("setup"), RefreshProperties(RefreshProperties.All), NullValueRule]
		public System.Type DataType
		{
			get
			{
				return _DataType;
			}
			set
			{
				_DataType = value;
				IsValid(true);
			}
		}
		#endregion

		#region Custom Paths
		public const string DonePath = "Table exists";
		public const string FailedPath = "Table does not exist";
		#endregion

		#region Additional Validation
		protected override InvalidReason[] RunValidation()
		{
			InvalidReasonsList errors = new InvalidReasonsList();

			errors.AddRange(base.RunValidation());

			return errors.GetInvalidReasons();
		}

		#endregion

		#region Execute Logic Flow
		public override string Run(LogicBase.Core.Data.IData data)
		{
			try
			{
       				// Inherited attributes are included, and if several are found the last one in
       				// the array is used.
       				object[] attributes = DataType.GetCustomAttributes(typeof(TableDefinitionAttribute),true);

       				TableDefinitionAttribute adtinfo = null;
				
       				foreach (object definition in attributes)
       				{
        				if (definition is TableDefinitionAttribute)
        				{
         					adtinfo = (TableDefinitionAttribute)definition;
        				}
       				}
				
				if (IsDebugEnabled)
				{
					LogDebug(data, attributes.Length + " TableDefinitionAttribute found in " + DataType.ToString() + " data type");
				}

       				if (adtinfo == null)
       				{
        				throw new Exception("TableDefinitionAttribute is not found in " + DataType.ToString() + " data type");
       				}
				
       				string tabledefinition = adtinfo.Prefix + adtinfo.Definition + adtinfo.Suffix;
				
				IDbConnection connection = GetConnection(data);
				// With Never no transaction is requested; otherwise one is used when available,
				// and Required turns its absence into an exception below.
				IDbTransaction transaction = (TransactionConfiguration == TransactionParticipation.Never) ? null : GetTransaction(data);
				
				
				if (transaction == null && TransactionConfiguration == TransactionParticipation.Required)
				{
					throw new Exception("Transaction is required per the configuration of this component, cannot execute statement because there is no transaction");
				}

				IDbCommand cmd = connection.CreateCommand();
				
				// The condition 1 = 2 is never true, so the query reads no rows and succeeds only
				// if the table can be resolved; the scalar it returns is ignored.
				cmd.CommandText = String.Format("select * from {0} where 1 = 2", tabledefinition);
				

				if (IsInfoEnabled)
				{
					LogInfo(data, cmd.CommandText);
				}

				try
				{
					// A failure while opening or attaching the transaction is logged, the
					// connection is closed if open, and the exception is rethrown rather than
					// reported as a missing table.
					if (connection.State != System.Data.ConnectionState.Open)
					{
						connection.Open();
					}
					if (transaction != null)
					{
						if (IsDebugEnabled)
						{
							LogDebug(data,"using transaction");
						}
        						cmd.Transaction = transaction;
					}
				}
				catch(Exception ex)
				{
					if (IsErrorEnabled)
					{
						LogError(data,ex);
					}
					if (connection != null && connection.State == ConnectionState.Open)
					{
						connection.Close();
					}
					throw;
				}
				
		string result = DonePath;
				try
				{
					cmd.ExecuteScalar();
				}
				catch(Exception ex)
				{
					if ( IsInfoEnabled )
					{
						LogInfo(data, ex.ToString());
					}
		  // Any exception from the query, not only a missing table, sends the flow down
		  // FailedPath.
		  result = FailedPath;
				}
				finally
				{
					// The connection is closed and disposed only when no transaction is attached,
					// leaving a transaction's connection open.
					if (connection != null && connection.State == ConnectionState.Open && transaction == null)
					{
						connection.Close();
						connection.Dispose();
					}
				}

		return result;
			}
			catch (Exception ex)
			{
				// Errors outside the query itself are logged and rethrown instead of choosing a
				// path.
				if( IsErrorEnabled )
				{
					LogError(data, "Unhandled exception at Run with message :" + ex.Message);
				}
				throw;
			}
		}
		#endregion

			#region Connection Types

			public override string[] GetConnectionPaths()
			{
				return new string[] {DonePath, FailedPath};
			}
			#endregion
   private System.Type _DataType = typeof(EmailServerInfoObject);
	}
}
