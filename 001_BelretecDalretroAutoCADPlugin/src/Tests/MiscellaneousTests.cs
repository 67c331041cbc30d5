/*
 * Declares an empty test class; its constructor does nothing and it has no other members.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.CADServices.StickLog;

namespace Belretec.Dalretro.AutoCADPlugin.Tests
{
    public class MiscellaneousTests
    {
        public MiscellaneousTests()
        {
        }
    }
}
