using PELVOVAN.CentralRepository;

/// <summary>
/// The backend node shown in NodeDetailsviewControl, with what decides which of its activities
/// can be changed.
/// </summary>
public sealed class NodeWrapper : ItemWrapper
{
    public NodeWrapper(Node node)
    {
        Node = node;
    }

    public Node Node { get; private set; }

    /// <summary>
    /// Whether the node's machine is assigned to a topic; its activities are editable only then.
    /// </summary>
    public bool IsMachineAssignedToTopic { get; set; }

    /// <summary>
    /// Whether the topic package supports reporting group adaptation.
    /// </summary>
    public bool PackageSupportsRepGroups { get; set; }
}
