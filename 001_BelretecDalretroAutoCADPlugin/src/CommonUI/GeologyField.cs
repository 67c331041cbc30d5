namespace Belretec.Dalretro.AutoCADPlugin.CommonUI;

/// <summary>
/// A geology column offered in a combo box, with the two counts the repository reports for it.
/// </summary>
public class GeologyField
{
    public GeologyField(string name, int order, int count)
    {
        Name = name;
        Order = order;
        Count = count;
    }

    public string Name { get; }

    public int Order { get; }

    public int Count { get; }

    public override string ToString() => Name;
}
