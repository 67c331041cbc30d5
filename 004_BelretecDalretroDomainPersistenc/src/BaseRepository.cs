/*
 * Builds SQLite connections for repositories from the configured connection string, first checking
 * that the database file it names exists and turning failures into messages that point the user to
 * the config file or folder permissions. Derived classes call GetAGMDbConnection, which returns a
 * new connection that it has not opened.
 */
using Belretec.Dalretro.Domain;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Linq.Expressions;
using System.Windows.Forms;

namespace Belretec.Dalretro.DomainPersistence
{
    public class BaseRepository
    {
        protected string _agmConnectionString;

        public BaseRepository(IApplicationConfig appConfig)
        {
            _agmConnectionString = appConfig.AGMConnectionString;
        }

        protected IDbConnection GetAGMDbConnection()
        {
            String dbFile = Environment.ExpandEnvironmentVariables(_agmConnectionString);
            dbFile = dbFile.Replace("Version=3;", "");
            // The file path is taken as everything after the first '=', so "Data
            // Source=%APPDATA%\\GM\\GeotechnicalModeler.db;Version=3;" becomes the expanded path
            // with no trailing semicolon.
            dbFile = dbFile.Substring(dbFile.IndexOf("=") + 1);
            dbFile = dbFile.Replace(";", "");
            dbFile = dbFile.Trim();
            if (!System.IO.File.Exists(dbFile))
            {
                // If the path does not end in that folder and file name, the message shows the
                // database path unchanged.
                String configFile = dbFile.Replace("Database\\GeotechnicalModeler.db", "Application.config");
                throw new Exception("The database file is not found at the following location...\r\n" + dbFile + "\r\nPlease open the configuration file at the following location and verify that the database path (AGMConnectionString) is set correctly.\r\n" + configFile);
            }
            try
            {
                // The full expanded string is passed here, not the parsed path, so keys such as
                // Version=3 still reach SQLite.
                return new SQLiteConnection(Environment.ExpandEnvironmentVariables(_agmConnectionString));
            }
            catch (Exception exc)
            {
                String folder = dbFile.Replace("Database\\GeotechnicalModeler.db", "");
                throw new Exception("The database at the following location could not be opened.\r\n" + dbFile + "\r\nThe folder " + folder + " and all content below that folder\r\nmust have full permissions for Everyone.\r\nThe installer should have set these permissions during the install.\r\nIf it did not, try reinstalling Geotechnical Modeler or setting the permissions manually.", exc);
            }
        }
    }
}
