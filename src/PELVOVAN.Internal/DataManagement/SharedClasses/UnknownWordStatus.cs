namespace PELVOVAN.Internal.DataManagement.SharedClasses
{
    /// <summary>
    /// Handling state of an unknown word of a reporting group.
    /// </summary>
    public enum UnknownWordStatus
    {
        NotSet = 0,
        Detected = 1,
        ToBeAdded = 2,
        Added = 3,
        Ignore = 4,
        AutoStatus = 5
    }
}
