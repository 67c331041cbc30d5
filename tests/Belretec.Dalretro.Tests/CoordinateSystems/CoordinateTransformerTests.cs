using Autodesk.AutoCAD.Geometry;
using Belretec.Dalretro.CADServices;
using Xunit;

namespace Belretec.Dalretro.Tests.CoordinateSystems;

/// <summary>
/// Borehole locations kept in the project's coordinate system are placed in the drawing's, as
/// Manage Data does. Reference point: Caister Water Tower, National Grid E 651409.903,
/// N 313177.270 (Ordnance Survey, "A guide to coordinate systems in Great Britain"), WGS 84
/// 52.65798 N, 1.71605 E; in UTM zone 31N (worked out with the guide's Transverse Mercator
/// formulae) E 413156.19, N 5834998.38. The WKT's seven-parameter datum shift is good to a few
/// metres, hence the 3 m tolerance.
/// </summary>
public class CoordinateTransformerTests
{
    private readonly CoordinateSystemManager _manager = new MapServices().CoordinateSystemManager;

    [Theory]
    [InlineData("LL84", 1.71605, 52.65798)]
    [InlineData("UTM84-31N", 413156.19, 5834998.38)]
    public void ProjectPointLandsWhereTheNationalGridPutsIt(string projectCs, double x, double y)
    {
        _manager.SetCurrentCoordinateSystem("BritishNatGrid");

        var p = new CoordinateTransformer(_manager, projectCs).TransformToPoint3d(x, y, 12.5);

        Assert.Equal(651409.903, p.X, 3.0);
        Assert.Equal(313177.270, p.Y, 3.0);
        Assert.Equal(12.5, p.Z);
    }

    [Theory]
    [InlineData("BritishNatGrid")]
    [InlineData("")]
    public void SameOrNoDrawingSystemLeavesPointsAsTheyAre(string drawingCs)
    {
        _manager.SetCurrentCoordinateSystem(drawingCs);

        var p = new CoordinateTransformer(_manager, "BritishNatGrid").TransformToPoint3d(651409.903, 313177.27, 12.5);

        Assert.Equal(new Point3d(651409.903, 313177.27, 12.5), p);
    }

    [Fact]
    public void EpsgCodesAreLookedUpInTheCatalogueAndAnUnknownOneGivesNull()
    {
        Assert.Equal("BritishNatGrid", _manager.SetCurrentCoordinateSystem(27700).CsCode);
        Assert.Equal(651409.903, new CoordinateTransformer(_manager, 4326).Transform(1.71605, 52.65798).X, 3.0);

        Assert.Null(_manager.SetCurrentCoordinateSystem(99999));
        Assert.Equal("BritishNatGrid", _manager.GetCurrentCoordinateSystem());
        Assert.Equal((1.71605, 52.65798), new CoordinateTransformer(_manager, 99999).Transform(1.71605, 52.65798));
    }
}
