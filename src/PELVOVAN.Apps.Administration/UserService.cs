using System;
using System.Collections.Generic;
using PELVOVAN.CentralRepository;
using PELVOVAN.Exceptions;
using PELVOVAN.Internal.Common.Utils;

/// <summary>
/// The users of the central repository for the pages (one instance until ClearInstance resets it).
/// Errors of the repository reach the caller, which reports them; DeleteUser reports its own.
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
    internal static void ClearInstance()
    {
        instance = null;
    }

    public List<User> GetAllUsers()
    {
        return CentralRepositoryFactory.UserAdministration.GetUsers();
    }

    /// <summary>
    /// The user of the logon name; null for an empty or unknown name (UserViewModel.LoadUser).
    /// </summary>
    public User GetUser(string logonName)
    {
        try
        {
            return CentralRepositoryFactory.UserAdministration.GetUser(logonName);
        }
        catch (PELVOVANInvalidArgumentException)
        {
            return null;
        }
        catch (PELVOVANUserNotFoundException)
        {
            return null;
        }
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
        try
        {
            CentralRepositoryFactory.UserAdministration.RemoveUser(user.LogonName);
        }
        catch (PELVOVANUserNotFoundException ex)
        {
            string message = StringResourceHelper.GetString("Apps.Administration.Common.Error.Message.RetrieveUserFailure");
            ApplicationLogger.ShowErrorDialog(ex, message, System.Windows.MessageBoxImage.Hand, true);
        }
        catch (Exception ex)
        {
            string message = StringResourceHelper.GetString("DLGUS_DeleteFailure");
            ApplicationLogger.ShowErrorDialog(ex, message, System.Windows.MessageBoxImage.Hand, true);
        }
    }
}
