using System.Collections.Generic;
using PELVOVAN.CentralRepository;

/// <summary>
/// The users of the central repository for the pages (one instance until vy resets it).
/// Errors of the repository reach the caller, which reports them.
/// </summary>
public sealed class UserService
{
    private static UserService instance;

    private UserService()
    {
    }

    public static UserService Instance
    {
        get { return GetInstance(); }
    }

    public static UserService GetInstance()
    {
        if (instance == null)
        {
            instance = new UserService();
        }
        return instance;
    }

    /// <summary>
    /// Drops the instance (ResettableService.ResetAllState).
    /// </summary>
    internal static void vy()
    {
        instance = null;
    }

    public List<User> GetAllUsers()
    {
        return CentralRepositoryFactory.UserAdministration.GetUsers();
    }

    public User GetUser(string logonName)
    {
        return CentralRepositoryFactory.UserAdministration.GetUser(logonName);
    }

    public bool AddUser(User user, string password)
    {
        CentralRepositoryFactory.UserAdministration.CreateUser(user, password);
        return true;
    }

    public bool UpdateUser(User user)
    {
        CentralRepositoryFactory.UserAdministration.UpdateUser(user);
        return true;
    }

    public void DeleteUser(User user)
    {
        CentralRepositoryFactory.UserAdministration.RemoveUser(user.LogonName);
    }
}
