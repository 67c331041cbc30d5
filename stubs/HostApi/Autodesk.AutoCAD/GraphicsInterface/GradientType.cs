// Stand-in for the CAD host's Autodesk.AutoCAD.GraphicsInterface (the host cannot run here): the gradient kinds the code names.
namespace Autodesk.AutoCAD.GraphicsInterface
{
    public enum GradientType
    {
        GradLinear,
        GradCylinder,
        GradInvCylinder,
        GradSpherical,
        GradInvSpherical,
        GradHemispherical,
        GradInvHemispherical,
        GradCurved,
        GradInvCurved
    }
}
