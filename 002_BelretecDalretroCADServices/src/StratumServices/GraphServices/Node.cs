/*
 * A serializable graph node whose string id is set only in its constructor.
 */
namespace Belretec.Dalretro.CADServices.StratumServices.GraphServices;

[Serializable]
public class Node
{
    public string GraphNodeId { get; private set; }

    public Node(string graphNodeId)
    {
        GraphNodeId = graphNodeId;
    }
}
