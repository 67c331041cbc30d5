/*
 * Declares the lensing enums. ApplicationSettings defaults to CopyStratumDepth for insert nodes,
 * CopyStratumElevation for extension nodes, and Relative extension distance.
 */
namespace Belretec.Dalretro.CADServices.Lensing
{
    public enum LensBoundaryPolylineType
    {
        Polyline2d = 0,
        Polyline3d = 1
    }

    public enum NodeType
    {
        BoringNode = 0,
        MiddleNode = 1,
        InsertNode = 2,
        FaceNode = 3,
        ExtensionNode = 4
    }

    public enum ExtensionPointDistanceType
    {
        Relative = 0,
        UserDefined = 1,
    }

    public enum NodeElevationCalculationMethod
    {
        CopyStratumDepth = 0,
        CopyStratumElevation = 1,
        CalculateFromStratumSlope = 2
    }
}
