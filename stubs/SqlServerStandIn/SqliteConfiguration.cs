// Stand-in for Microsoft SQL Server: runs the EF6 model on SQLite (System.Data.SQLite 2.0.4 + System.Data.SQLite.EF6).
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace SqlServerStandIn
{
    public class SqliteConfiguration : DbConfiguration
    {
        public SqliteConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", SqliteProviderServices.Instance);
            SetProviderServices("System.Data.SQLite.EF6", SqliteProviderServices.Instance);
            SetProviderFactoryResolver(new FactoryResolver());
            AddInterceptor(new SqliteCommandInterceptor());
            AddInterceptor(new SqliteConnectionInterceptor());
            AddDependencyResolver(new InitializerResolver());
            SqliteFunctions.Register();
        }

        private class FactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                return connection is SQLiteConnection ? (DbProviderFactory)SQLiteFactory.Instance : DbProviderFactories.GetFactory(connection);
            }
        }

        // Every context gets the initializer that creates the missing tables of a new database file.
        private class InitializerResolver : IDbDependencyResolver
        {
            /// <summary>
            /// Every context type gets CreateTablesInitializer in place of EF's default
            /// initializer, so no model compatibility check is made as on SQL Server. Because
            /// existing tables are skipped, a changed entity keeps the table it was first created
            /// with.
            /// </summary>
            public object GetService(Type type, object key)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDatabaseInitializer<>))
                    return Activator.CreateInstance(typeof(CreateTablesInitializer<>).MakeGenericType(type.GetGenericArguments()));
                return null;
            }

            public IEnumerable<object> GetServices(Type type, object key)
            {
                var service = GetService(type, key);
                return service == null ? Enumerable.Empty<object>() : new[] { service };
            }
        }
    }

    public class CreateTablesInitializer<TContext> : IDatabaseInitializer<TContext> where TContext : DbContext
    {
        public void InitializeDatabase(TContext context)
        {
            SqliteSchema.CreateTables(context);
        }
    }

    // Hands every call on to the SQLite provider, but builds its manifest itself (its constructor calls a method 2.0.4 lacks).
    public class SqliteProviderServices : DbProviderServices
    {
        public static readonly SqliteProviderServices Instance = new SqliteProviderServices();
        private static readonly DbProviderServices Inner = (DbProviderServices)((IServiceProvider)SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));
        private static DbProviderManifest manifest;

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            return Inner.CreateCommandDefinition(providerManifest, SqliteApply.Rewrite(commandTree));
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // The token is fixed whatever the connection, whereas the SQL Server provider derives
            // its token from the server's version.
            return "ISO8601";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return manifest ?? (manifest = BuildManifest());
        }

        private const string SqlServerFunctions =
            "<Function Name=\"PATINDEX\" BuiltIn=\"true\"><ReturnType Type=\"Edm.Int32\" /><Parameter Name=\"pattern\" Type=\"Edm.String\" Mode=\"In\" /><Parameter Name=\"target\" Type=\"Edm.String\" Mode=\"In\" /></Function>";

        private static DbProviderManifest BuildManifest()
        {
            var type = typeof(SQLiteProviderFactory).Assembly.GetType("System.Data.SQLite.EF6.SQLiteProviderManifest");
            var result = FormatterServices.GetUninitializedObject(type);
            var flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            string xml;
            using (var reader = (XmlReader)type.GetMethod("GetProviderManifest", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null))
            {
                reader.MoveToContent();
                xml = reader.ReadOuterXml();
            }
            // The code calls SqlFunctions (store namespace "SqlServer"): declare them there, SqliteFunctions runs them.
            xml = xml.Replace("Namespace=\"SQLite\"", "Namespace=\"SqlServer\"").Replace("</Functions>", SqlServerFunctions + "</Functions>");
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                typeof(DbXmlEnabledProviderManifest).GetConstructor(flags, null, new[] { typeof(XmlReader) }, null).Invoke(result, new object[] { reader });
            }
            type.GetMethod("SetFromOptions", flags).Invoke(result, new object[] { new SortedList<string, string>(StringComparer.OrdinalIgnoreCase) });
            return (DbProviderManifest)result;
        }

        protected override void SetDbParameterValue(DbParameter parameter, TypeUsage parameterType, object value)
        {
            typeof(DbProviderServices).GetMethod("SetDbParameterValue", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Inner, new[] { parameter, parameterType, value });
        }

        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            // Every database counts as existing, so EF never tries to create one; the SQL Server
            // provider asks the server. The tables come from CreateTablesInitializer instead.
            return true;
        }

        public override object GetService(Type type, object key)
        {
            return Inner.GetService(type, key);
        }
    }

    // SQLite has no last_rows_affected(); changes() gives the same count after an insert or update. Stored procedures run as their SQLite query.
    public class SqliteCommandInterceptor : DbCommandInterceptor
    {
        private static void Rewrite(DbCommand command)
        {
            if (command.CommandText.Contains("last_rows_affected()"))
                command.CommandText = command.CommandText.Replace("last_rows_affected()", "changes()");
            StoredProcedures.Rewrite(command);
        }

        public override void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
            Rewrite(command);
        }

        public override void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            Rewrite(command);
        }

        public override void ReaderExecuted(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            interceptionContext.Result = StoredProcedures.Result(command, interceptionContext.Result);
        }

        public override void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
        {
            Rewrite(command);
        }
    }

    // Enlist=False keeps SQLite out of TransactionScope; EF enlists open connections itself, which would lock the file for the other connections.
    public class SqliteConnectionInterceptor : IDbConnectionInterceptor
    {
        public void EnlistingTransaction(DbConnection connection, EnlistTransactionInterceptionContext interceptionContext)
        {
            if (connection is SQLiteConnection)
                interceptionContext.SuppressExecution();
        }

        public void EnlistedTransaction(DbConnection connection, EnlistTransactionInterceptionContext interceptionContext) { }
        public void BeginningTransaction(DbConnection connection, BeginTransactionInterceptionContext interceptionContext) { }
        public void BeganTransaction(DbConnection connection, BeginTransactionInterceptionContext interceptionContext) { }
        public void Closing(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
        public void Closed(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
        public void ConnectionStringGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void ConnectionStringGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void ConnectionStringSetting(DbConnection connection, DbConnectionPropertyInterceptionContext<string> interceptionContext) { }
        public void ConnectionStringSet(DbConnection connection, DbConnectionPropertyInterceptionContext<string> interceptionContext) { }
        public void ConnectionTimeoutGetting(DbConnection connection, DbConnectionInterceptionContext<int> interceptionContext) { }
        public void ConnectionTimeoutGot(DbConnection connection, DbConnectionInterceptionContext<int> interceptionContext) { }
        public void DatabaseGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void DatabaseGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void DataSourceGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void DataSourceGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void Disposing(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
        public void Disposed(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
        public void Opening(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
        public void Opened(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
        public void ServerVersionGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void ServerVersionGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void StateGetting(DbConnection connection, DbConnectionInterceptionContext<System.Data.ConnectionState> interceptionContext) { }
        public void StateGot(DbConnection connection, DbConnectionInterceptionContext<System.Data.ConnectionState> interceptionContext) { }
    }

    // Creates the tables of the EF store model that a database file lacks.
    public static class SqliteSchema
    {
        public static void CreateTables(DbContext context)
        {
            XDocument edmx;
            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream))
                    EdmxWriter.WriteEdmx(context, writer);
                stream.Position = 0;
                edmx = XDocument.Load(stream);
            }
            var schema = edmx.Descendants().First(e => e.Name.LocalName == "StorageModels").Elements().First();
            XNamespace ns = schema.Name.Namespace;
            var alias = (string)schema.Attribute("Alias") ?? schema.Attribute("Namespace").Value;
            var types = schema.Elements(ns + "EntityType").ToDictionary(e => alias + "." + e.Attribute("Name").Value);
            using (var connection = new SQLiteConnection(context.Database.Connection.ConnectionString))
            {
                connection.Open();
                foreach (var set in schema.Element(ns + "EntityContainer").Elements(ns + "EntitySet"))
                {
                    var type = types[set.Attribute("EntityType").Value];
                    var table = (string)set.Attribute("Table") ?? set.Attribute("Name").Value;
                    var keys = type.Element(ns + "Key").Elements(ns + "PropertyRef").Select(k => k.Attribute("Name").Value).ToList();
                    var columns = type.Elements(ns + "Property").Select(p => Column(p, keys)).ToList();
                    // Only tables and their primary keys are made. No foreign keys or indexes come
                    // from the model, so rows whose references SQL Server would refuse are stored
                    // here.
                    if (!columns.Any(c => c.Contains("PRIMARY KEY")))
                        columns.Add("PRIMARY KEY (" + string.Join(", ", keys.Select(k => "\"" + k + "\"")) + ")");
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "CREATE TABLE IF NOT EXISTS \"" + table + "\" (" + string.Join(", ", columns) + ")";
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        private static string Column(XElement property, List<string> keys)
        {
            var name = property.Attribute("Name").Value;
            var type = property.Attribute("Type").Value;
            // A single-column identity key becomes SQLite's AUTOINCREMENT rowid. An identity
            // column that is not the sole key falls through to a plain column and gets no
            // generated value, unlike SQL Server.
            if (keys.Count == 1 && keys[0] == name && (string)property.Attribute("StoreGeneratedPattern") == "Identity")
                return "\"" + name + "\" INTEGER PRIMARY KEY AUTOINCREMENT";
            // A computed text or GUID column stands for a SQL Server default such as NEWID(): the database gives a new GUID.
            if ((string)property.Attribute("StoreGeneratedPattern") == "Computed" && (type == "nvarchar" || type == "uniqueidentifier"))
                return "\"" + name + "\" " + type + " DEFAULT (lower(hex(randomblob(4)) || '-' || hex(randomblob(2)) || '-4' || substr(hex(randomblob(2)), 2) || '-a' || substr(hex(randomblob(2)), 2) || '-' || hex(randomblob(6))))";
            // A computed date column stands for a SQL Server default GETDATE(): the database gives the local time of the insert.
            if ((string)property.Attribute("StoreGeneratedPattern") == "Computed" && type == "datetime")
                return "\"" + name + "\" datetime NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime'))";
            // Only name, type and nullability are kept, and MaxLength, precision and scale are
            // dropped. A string longer than its SQL Server column allows is therefore stored whole
            // here, where SQL Server raises a truncation error.
            return "\"" + name + "\" " + type + ((string)property.Attribute("Nullable") == "false" ? " NOT NULL" : "");
        }
    }
}
