// Stand-in for the civil add-on's application services: the civil document of a drawing, a view onto the civil
// objects the drawing holds (see CivilDrawing), so a new CivilDocument for the same drawing sees the same state.
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Settings;

namespace Autodesk.Civil.ApplicationServices
{
    public static class CivilApplication
    {
        public static CivilDocument ActiveDocument =>
            CivilDocument.GetCivilDocument(AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database);
    }

    public sealed class CivilDocument
    {
        private CivilDocument(Database database)
        {
            Database = database;
        }

        internal Database Database { get; }

        public static CivilDocument GetCivilDocument(Database database) => new CivilDocument(database ?? throw new ArgumentNullException(nameof(database)));

        public CogoPointCollection CogoPoints => new CogoPointCollection(Database);

        public PointGroupCollection PointGroups => new PointGroupCollection(Database);

        public StylesRoot Styles => new StylesRoot(Database);

        public SettingsRoot Settings => new SettingsRoot(Database);

        public ObjectIdCollection GetSurfaceIds() => CivilDrawing.Ids(CivilDrawing.Entities<Surface>(Database));

        public ObjectIdCollection GetAlignmentIds() => CivilDrawing.Ids(CivilDrawing.Entities<Alignment>(Database));

        public ObjectIdCollection GetSiteIds() => CivilDrawing.Ids(CivilDrawing.Objects<Site>(Database));
    }
}
