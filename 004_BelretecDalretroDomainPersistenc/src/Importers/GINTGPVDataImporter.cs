using System.Collections.Generic;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using Belretec.Dalretro.Domain;

namespace Belretec.Dalretro.DomainPersistence.Importers
{
    public class GINTGPVDataImporter
    {
        AGMBoringRepository _agmBoringRepos;

        public GINTGPVDataImporter(AGMBoringRepository agmBoringRepository)
        {
            _agmBoringRepos = agmBoringRepository;
        }

        private OleDbConnection GetJetConnection(string gintProjectExportFilePath)
        {
            // The path is wrapped in double quotes so paths containing spaces or semicolons stay
            // one value. The Jet 4.0 provider opens .mdb files.
            return new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=\"" + gintProjectExportFilePath + "\"");
        }

        private OdbcConnection GetOdbcConnection(string gintProjectExportFilePath)
        {
            // Braces around Dbq keep special characters in the path intact. This Access ODBC
            // driver accepts both .mdb and .accdb files, using the default Admin user with an
            // empty password.
            return new OdbcConnection(@"Driver={Microsoft Access Driver (*.mdb, *.accdb)}; Dbq={" + gintProjectExportFilePath + "}; Uid = Admin; Pwd =; ");
        }

        /// <summary>
        /// Loads project info. from GINT GPV project
        /// </summary>
        /// <param name="gintProjectExportFilePath">GINT GPV file path</param>
        /// <returns>ProjectData</returns>
        public Domain.CustomCSV.ProjectData RetrieveDataPreviewFromDataUsingJet(string gintProjectExportFilePath)
        {
            List<Domain.CustomCSV.Table> tables = new List<Domain.CustomCSV.Table>();

            using (OleDbConnection connection = GetJetConnection(gintProjectExportFilePath))
            {
                connection.Open();
                // The fourth restriction filters by table type, so only tables of type "Table" are
                // listed.
                var ds = connection.GetSchema("Tables", new string[] { null, null, null, "Table" });
            }
            return new Domain.CustomCSV.ProjectData();
        }

        /// <summary>
        /// Loads project info. from GINT GPV project
        /// </summary>
        /// <param name="gintProjectExportFilePath">GINT GPV file path</param>
        /// <returns>ProjectData</returns>
        public Domain.CustomCSV.ProjectData RetrieveDataPreviewFromDataUsingOdbc(string gintProjectExportFilePath)
        {
            List<Domain.CustomCSV.Table> tables = new List<Domain.CustomCSV.Table>();

            using (var connection = GetOdbcConnection(gintProjectExportFilePath))
            {
                connection.Open();
                // The ODBC Tables collection takes only catalog, schema and table name
                // restrictions, so no type restriction is passed here.
                var tableSchema = connection.GetSchema("Tables", new string[] { null, null, null });
            }
            return new Domain.CustomCSV.ProjectData();
        }
    }
}
