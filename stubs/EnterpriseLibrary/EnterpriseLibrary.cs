// Stand-in for Microsoft Enterprise Library Data and CommonServiceLocator, which no package registry
// here serves. It holds only the members the data layer calls and hands the work on to ADO.NET's
// DbProviderFactories, using the <connectionStrings> entry of the calling program's config.
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.ServiceLocation;

namespace Microsoft.Practices.ServiceLocation
{
    /// <summary>
    /// Resolves a named instance of a service.
    /// </summary>
    public interface IServiceLocator
    {
        TService GetInstance<TService>(string key);
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    /// <summary>
    /// Holds the locator that builds a Database from a named connection string.
    /// </summary>
    public static class EnterpriseLibraryContainer
    {
        private static readonly IServiceLocator current = new ConnectionStringLocator();

        public static IServiceLocator Current
        {
            get { return current; }
        }

        private sealed class ConnectionStringLocator : IServiceLocator
        {
            public TService GetInstance<TService>(string key)
            {
                ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[key];
                if (settings == null)
                {
                    throw new ConfigurationErrorsException("No connection string named " + key + ".");
                }
                return (TService)(object)new Database(settings.ConnectionString, DbProviderFactories.GetFactory(settings.ProviderName));
            }
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    /// <summary>
    /// A database reached through an ADO.NET provider factory. Each Execute opens and closes its
    /// own connection.
    /// </summary>
    public class Database
    {
        private readonly DbProviderFactory factory;

        public Database(string connectionString, DbProviderFactory factory)
        {
            this.ConnectionString = connectionString;
            this.factory = factory;
        }

        public string ConnectionString { get; private set; }

        public DbCommand GetSqlStringCommand(string query)
        {
            return CreateCommand(query, CommandType.Text);
        }

        public DbCommand GetStoredProcCommand(string storedProcedureName)
        {
            return CreateCommand(storedProcedureName, CommandType.StoredProcedure);
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = dbType;
            parameter.Direction = ParameterDirection.Input;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        public object ExecuteScalar(DbCommand command)
        {
            using (DbConnection connection = OpenConnection(command))
            {
                return command.ExecuteScalar();
            }
        }

        public DataSet ExecuteDataSet(DbCommand command)
        {
            using (DbConnection connection = OpenConnection(command))
            {
                DbDataAdapter adapter = factory.CreateDataAdapter();
                adapter.SelectCommand = command;
                DataSet dataSet = new DataSet();
                adapter.Fill(dataSet);
                return dataSet;
            }
        }

        private DbCommand CreateCommand(string commandText, CommandType commandType)
        {
            DbCommand command = factory.CreateCommand();
            command.CommandText = commandText;
            command.CommandType = commandType;
            return command;
        }

        private DbConnection OpenConnection(DbCommand command)
        {
            DbConnection connection = factory.CreateConnection();
            connection.ConnectionString = ConnectionString;
            connection.Open();
            command.Connection = connection;
            return connection;
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Data.Sql
{
    /// <summary>
    /// Keeps this namespace in the assembly for the data layer's using directive.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Data.Instrumentation
{
    /// <summary>
    /// Keeps this namespace in the assembly for the data layer's using directive.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
