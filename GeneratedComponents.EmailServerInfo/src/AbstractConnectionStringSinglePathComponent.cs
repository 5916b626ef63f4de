/*
 * Turns a bound connection string, an optional security token and a transaction mode into a
 * database connection for a single-path process component. GetConnection reuses a connection held
 * under the connection string unless the mode is Separate, in which case it builds a new one and
 * applies the token. GetTransaction reads the matching transaction from the same holder. In design
 * mode the constructor binds the connection string to a project property.
 */
using System;
using System.ComponentModel;
using System.Data;
using LogicBase.Components.Default.Security;
using LogicBase.Core;
using LogicBase.Core.Data;
using LogicBase.Core.Data.DataTypes;
using LogicBase.Core.Debugger;
using LogicBase.Core.Utilities;
using LogicBase.Framework;
using System.Data.SqlClient;
using LogicBase.Components.Default.Connectivity.Database;

namespace GeneratedComponents.EmailServerInfo
{
	public abstract class AbstractConnectionStringSinglePathComponent:AbstractSinglePathProcessComponent
	{
		private VariableOrValueDataType authenticationToken=new VariableOrValueDataType(typeof(ProxySecurityToken));
		protected VariableOrValueDataType _ConnectionStr=new VariableOrValueDataType(typeof(System.String));
		/// <summary>
		/// Separate by default, so unless this is changed every GetConnection call builds a new
		/// connection instead of reusing the held one.
		/// </summary>
		protected TransactionParticipation transactionConfiguration=TransactionParticipation.Separate;
		
		#region properties
		[System.ComponentModel.Category("Security")]
		[VariableType(typeof(ProxySecurityToken),false,false)]
		public VariableOrValueDataType AuthenticationToken
		{
			get
			{
				return authenticationToken;
			}
			set
			{
				authenticationToken=value;
				// Re-runs validation at once, as the ConnectionString setter also does;
				// TransactionConfiguration's setter does not.
				IsValid(true);
			}
		}
		[Category("Connection Configuration")]
		[VariableType(typeof(string),false,false)]
		[VariableOrValueNotEmptyRule()]
		public VariableOrValueDataType ConnectionString
		{
			get
			{
				return _ConnectionStr;
			}
			set
			{
				_ConnectionStr=value;
				IsValid(true);
			}
		}
		

		[Category("Connection Configuration")]
		public TransactionParticipation TransactionConfiguration
		{
			get
			{
				return transactionConfiguration;
			}
			set
			{
				transactionConfiguration=value;
			}
		}
		#endregion


		#region helper methods

		
		protected IDbConnection GetConnection(IData data)
		{
			string connString=(string)ConnectionString.GetValue(data);
			// Components whose connection strings resolve alike share one holder entry; the as
			// cast gives null when nothing or a non-connection is stored.
			IDbConnection conn= ThreadDataHolder.GetInstance()[Constants.CONNECTION_PREFIX+connString] as IDbConnection;

			if (conn==null || TransactionConfiguration == TransactionParticipation.Separate)
			{
				// The new connection is returned unopened, and a reused held connection skips the
				// token step below.
				conn=new SqlConnection(connString);
				if(AuthenticationToken.IsFilledIn())
				{
					ProxySecurityToken token=(ProxySecurityToken)AuthenticationToken.GetValue(data);
					token.SecurityProvider.SetAuthentication(conn);			
				}
			}
			return conn;
		}

		protected IDbTransaction GetTransaction(IData data)
		{
			string connString=(string)ConnectionString.GetValue(data);
			// Null when the holder keeps no transaction under this connection string's key.
			IDbTransaction tran=ThreadDataHolder.GetInstance()[Constants.TRANSACTION_PREFIX+connString] as IDbTransaction;
			return tran;
		}
		#endregion

		#region Constructor

		public AbstractConnectionStringSinglePathComponent():base()
		{
			// At design time only, ensures the open project defines a ConnectionString property
			// and that this component refers to it, adding the reference once.
			if(DesignMode.IsInDesignMode)
			{
				AbstractOrchestrationProject project=CurrentProjectHolder.GetInstance().Project;
				if(project!=null)
				{
					Property prop=project.ProjectSetupData.FindProperty("ConnectionString");
					if(prop==null)
					{
						prop=new Property("ConnectionString","Data Source=db-host.example;Initial Catalog=ProcessManager;Integrated Security=SSPI;");
						project.ProjectSetupData.AddProperty(prop);
						
					}
					if(!ConnectionString.Variables.Contains(Constants.PROPERTY_PREFIX+"ConnectionString"))
						ConnectionString.Add(Constants.PROPERTY_PREFIX+"ConnectionString");
				}
			}
		}

		#endregion
		
		#region Serialization


		public override void WriteToStream(ObjectWriteStream stream)
		{
			base.WriteToStream(stream);
			stream.AddValue("authenticationToken",authenticationToken);
			stream.AddValue("_ConnectionStr",_ConnectionStr);
			stream.AddValue("transactionParticipation",transactionConfiguration);
		}

		public override void ReadFromStream(ObjectReadStream stream)
		{
			base.ReadFromStream(stream);
			// Each key is optional, so a missing one leaves its field at the initial value; the
			// token is read with an as cast and becomes null on a type mismatch.
			if(stream.ContainsValue("authenticationToken"))
			{
				authenticationToken=stream.GetValue("authenticationToken",typeof(VariableOrValueDataType)) as VariableOrValueDataType;
			}
			if(stream.ContainsValue("_ConnectionStr"))
			{
				_ConnectionStr=(VariableOrValueDataType)stream.GetValue("_ConnectionStr",typeof(VariableOrValueDataType));
			}
			if(stream.ContainsValue("transactionParticipation"))
			{
				transactionConfiguration=(TransactionParticipation)stream.GetValue("transactionParticipation",typeof(TransactionParticipation));
			}
		}
		#endregion

	}
}
