using System.Collections.Generic;
using PELVOVAN.CentralRepository;

/// <summary>
/// The reporting group shown in the details view of the reporting group page.
/// </summary>
public sealed class ReportingGroupWrapper : ItemWrapper
{
    public ReportingGroupWrapper()
    {
    }

    public ReportingGroupWrapper(ReportingGroup reportingGroup)
    {
        ReportingGroup = reportingGroup;
    }

    public ReportingGroup ReportingGroup { get; set; }

    /// <summary>
    /// The users assigned to the group.
    /// </summary>
    public IList<User> GetUsersInReportingGroup()
    {
        List<User> users = new List<User>();
        foreach (User user in UserService.GetInstance().GetAllUsers())
        {
            if (CentralRepositoryFactory.UserAdministration.GetAssignedReportingGroups(user.LogonName).Exists(rg => rg.Name == ReportingGroup.Name))
            {
                users.Add(user);
            }
        }
        return users;
    }
}
