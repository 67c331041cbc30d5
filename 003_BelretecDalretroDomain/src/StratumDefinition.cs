/*
 * A named depth interval of one borehole with a hatch style, which can report its top and bottom
 * as elevations. Normally an elevation is ground elevation minus depth, so ground 100 and top
 * depth 3 give 97. When built as dynamic differential, the stored depths are returned unchanged as
 * elevations.
 */
namespace Belretec.Dalretro.Domain;
public class StratumDefinition
{
    private bool _isDynamicDifferential;

    private string _name = "";

    protected double _groundElevation = -9999;

    protected double _topDepth = -9999;

    protected double _bottomDepth = -9999;

    public StratumDefinition(string name, string boringId, double groundElevation,
            double topDepth, double bottomDepth, GeologyHatchStyle hatchStyle, bool isDynamicDifferential = false)
    {
        Name = name;
        _groundElevation = groundElevation;
        _topDepth = topDepth;
        _bottomDepth = bottomDepth;
        HatchStyle = hatchStyle;
        BoringId = boringId;
        _isDynamicDifferential = isDynamicDifferential;
    }

    public string Name
    {
        // Name never returns null: an assigned null becomes an empty string, which keeps the name
        // comparison in Borehole's merging free of nulls.
        get => _name ?? "";
        set => _name = value ?? "";
    }

    public double GroundElevation
    {
        get => _groundElevation;
        set => _groundElevation = value;
    }

    public double TopDepth
    {
        get => _topDepth;
        set => _topDepth = value;
    }

    public double BottomDepth
    {
        get => _bottomDepth;
        set => _bottomDepth = value;
    }

    public double TopElevation => _isDynamicDifferential ? _topDepth : _groundElevation - _topDepth;

    public double BottomElevation => _isDynamicDifferential ? _bottomDepth : _groundElevation - _bottomDepth;

    public string BoringId { get; set; }

    public bool InUse { get; set; }

    public GeologyHatchStyle HatchStyle { get; set; }
}
