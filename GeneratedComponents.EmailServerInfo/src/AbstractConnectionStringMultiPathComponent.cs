/*
 * Base for process components that reach a SQL Server database through a connection string, an
 * optional proxy security token and a transaction participation setting. In design mode the
 * constructor makes sure the project setup has a ConnectionString property and binds the
 * component's ConnectionString to it. At run time subclasses call GetConnection and GetTransaction
 * with the current data; both resolve the connection string from that data and look up entries in
 * ThreadDataHolder keyed by a prefix plus that string. The three settings are written to and read
 * back from the object stream under fixed keys.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using GeneratedComponents.EmailServerInfo;
using LogicBase.Components.Default.Security;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Utilities;
using LogicBase.Framework;

namespace GeneratedComponents.EmailServerInfo
{
	public abstract class AbstractConnectionStringMultiPathComponent : AbstractMultiPathProcessComponent
	{
		#region Custom Properties

		[Category("Security")]
		[VariableType(typeof(ProxySecurityToken), false, false)]
		public VariableOrValueDataType AuthenticationToken { get { return authenticationToken; } set { authenticationToken = value; IsValid(true); } }
		private VariableOrValueDataType authenticationToken = new VariableOrValueDataType(typeof(ProxySecurityToken));

		protected VariableOrValueDataType _ConnectionStr = new VariableOrValueDataType(typeof(string));
		[Category("Connection Configuration")]
		[VariableType(typeof(string), false, false)]
		[VariableOrValueNotEmptyRule]
		public VariableOrValueDataType ConnectionString { get { return _ConnectionStr; } set { _ConnectionStr = value; IsValid(true); } }

		/// <summary>
		/// The default ConnectionExclusive makes GetConnection create a new connection on every
		/// call, even when a stored one exists.
		/// </summary>
		protected TransactionParticipation transactionConfiguration = TransactionParticipation.ConnectionExclusive;
		[Category("Connection Configuration")]
		public TransactionParticipation TransactionConfiguration { get { return transactionConfiguration; } set { transactionConfiguration = value; } }
		#endregion

		#region .Ctor

		public AbstractConnectionStringMultiPathComponent()
		{
			// Only at design time: a new component defaults its connection string to the
			// project-level property, creating that property first when the project lacks it.
			if (DesignMode.IsInDesignMode)
			{
				AbstractOrchestrationProject project = CurrentProjectHolder.GetInstance().Project;
				if (project != null)
				{
					Property connStrProp = project.ProjectSetupData.FindProperty("ConnectionString");
					if (connStrProp == null)
					{
						connStrProp = new Property("ConnectionString", "Data Source=sql-server.example;Initial Catalog=ProcessManager;Integrated Security=SSPI;");
						project.ProjectSetupData.AddProperty(connStrProp);
					}

					// Guards against adding the same property reference twice.
					if (!ConnectionString.Variables.Contains(Constants.PROPERTY_PREFIX + "ConnectionString"))
					{
						ConnectionString.Add(Constants.PROPERTY_PREFIX + "ConnectionString");
					}
				}
			}
		}
		#endregion

		#region Protected Methods

		/// <summary>
		/// A stored connection is reused only when one exists for this connection string and
		/// participation is not ConnectionExclusive; with a stored connection under
		/// ConnectionExclusive, a fresh SqlConnection is returned instead. The security token is
		/// applied only to newly created connections.
		/// </summary>
		protected IDbConnection GetConnection(IData data)
		{
			string connStr = (string)ConnectionString.GetValue(data);
			IDbConnection connection = ThreadDataHolder.GetInstance()[Constants.CONNECTION_PREFIX + connStr] as IDbConnection;

			if (connection == null || TransactionConfiguration == TransactionParticipation.ConnectionExclusive)
			{
				connection = new SqlConnection(connStr);
				if (AuthenticationToken.IsFilledIn())
				{
					ProxySecurityToken token = (ProxySecurityToken)AuthenticationToken.GetValue(data);
					token.SecurityProvider.SetAuthentication(connection);
				}
			}

			return connection;
		}

		/// <summary>
		/// Returns null when no transaction is stored under this connection string.
		/// </summary>
		protected IDbTransaction GetTransaction(IData data)
		{
			string connStr = (string)ConnectionString.GetValue(data);
			IDbTransaction transaction = ThreadDataHolder.GetInstance()[Constants.TRANSACTION_PREFIX + connStr] as IDbTransaction;

			return transaction;
		}
		#endregion

		#region Serialization

		public override void WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream(stream);

			stream.AddValue("authenticationToken", authenticationToken);
			stream.AddValue("_ConnectionStr", _ConnectionStr);
			// The key differs from the field name, so ReadFromStream must read
			// "transactionParticipation".
			stream.AddValue("transactionParticipation", transactionConfiguration);
		}

		public override void ReadFromStream(ObjectReadStream stream)
		{
			// Each setting keeps its field default when its key is absent from the stream.
			base.ReadFromStream(stream);

			if (stream.ContainsValue("authenticationToken"))
			{
				authenticationToken = stream.GetValue("authenticationToken", typeof(VariableOrValueDataType)) as VariableOrValueDataType;
			}

			if (stream.ContainsValue("_ConnectionStr"))
			{
				_ConnectionStr = (VariableOrValueDataType)stream.GetValue("_ConnectionStr", typeof(VariableOrValueDataType));
			}

			if (stream.ContainsValue("transactionParticipation"))
			{
				transactionConfiguration = (TransactionParticipation)stream.GetValue("transactionParticipation", typeof(TransactionParticipation));
			}
		}
		#endregion
	}
}
