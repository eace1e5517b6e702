using PELVOVAN.CentralRepository;

public sealed partial class ReportingGroupRepository
{
    private sealed partial class NameMatcher
    {
        public bool Matches(ReportingGroup group)
        {
            return group.Name == targetName;
        }
    }

    private sealed partial class IdMatcher
    {
        public bool Matches(ReportingGroup group)
        {
            return group.GetGuid() == targetId;
        }
    }
}
