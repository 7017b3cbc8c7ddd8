using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Tool.hbm2ddl;
using System;
using System.Reflection;

namespace RalleLor.Profiler.FTPOS.Helper
{
    /// <summary>
    /// Holds one session factory for the process, built the first time the class is used.
    /// </summary>
    public class NHibernateHelper
    {
        private static readonly ISessionFactory sessionFactory;

        static NHibernateHelper()
        {
            string connectionString = string.Format(ConfigHelper.Config.ServerConString, "<db-user>", "<db-password>");
            // A failure is thrown again, so each use of the class raises a TypeInitializationException
            // that holds it. For Oracle and Postgres sessionFactory stays null, and the methods
            // below then throw when used, except CloseSessionFactory.
            try
            {
            ConfigHelper.DbConnectionType dbType = ConfigHelper.Config.DbType;
            if (dbType == ConfigHelper.DbConnectionType.SqlServer)
            {
                // This branch uses ServerConString unformatted and maps no classes.
                sessionFactory = Fluently.Configure()
                    .Database(MsSqlConfiguration.MsSql2008.ConnectionString(ConfigHelper.Config.ServerConString)
                        .ShowSql())
                    .Mappings(m =>
                    {
                    })
                    .ExposeConfiguration(cfg =>
                    {
                        // Create(false, false) neither prints nor executes the schema script.
                        new SchemaExport(cfg).Create(false, false);
                    })
                    .BuildSessionFactory();
            }
            else if (dbType == ConfigHelper.DbConnectionType.MySql)
            {
                sessionFactory = Fluently.Configure()
                    .Database(MySQLConfiguration.Standard.ConnectionString(connectionString))
                    .Mappings(m =>
                    {
                        // Picks up every fluent class map in this assembly.
                        m.FluentMappings.AddFromAssembly(Assembly.GetExecutingAssembly());
                    })
                    .BuildSessionFactory();
            }
            else if (dbType == ConfigHelper.DbConnectionType.Oracle)
            {
            }
            else if (dbType == ConfigHelper.DbConnectionType.Postgres)
            {
            }
            }
            catch(Exception ex)
            {
                throw;
            }
        }

        public static ISession GetCurrentSession()
        {
            // Each call opens a new session, which the caller owns and disposes.
            return sessionFactory.OpenSession();
        }

        /// <summary>
        /// Called whennever the application closes in order to close the SessionFactory.
        /// </summary>
        public static void CloseSession()
        {
            // Same as CloseSessionFactory, but without the null check.
            sessionFactory.Close();
        }
        /// <summary>
        /// Called whennever the application closes in order to close the SessionFactory.
        /// </summary>
        public static void CloseSessionFactory()
        {
            if (sessionFactory != null)
            {
                sessionFactory.Close();
            }
        }
        /// <summary>
        /// Opens a new NHibernate session.
        /// </summary>
        public static ISession OpenSession()
        {
            return GetCurrentSession();
        }
    }
}
