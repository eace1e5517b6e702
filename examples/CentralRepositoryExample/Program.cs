using System;
using System.Collections.Generic;
using PELVOVAN.CentralRepository;
using PELVOVAN.Exceptions;

namespace PELVOVAN.Examples
{
    /// <summary>
    /// Opens a data session on the configured central repository, creates a reporting group when
    /// a name is given, and lists the reporting groups and the users.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: CentralRepositoryExample.exe <logon name> <password> [<new reporting group name>]");
                return 2;
            }

            User me;
            AuthenticationResult result = CentralRepositoryFactory.OpenDataSession(args[0], args[1], out me);
            if (result != AuthenticationResult.Authenticated)
            {
                Console.Error.WriteLine("Logon of {0} failed: {1}", args[0], result);
                return 1;
            }

            try
            {
                Console.WriteLine("Logged on as {0} ({1}).", me.LogonName, me.Roles);

                if (args.Length > 2)
                {
                    // A reporting group uses the vocabulary of a topic package; the first
                    // installed one is taken.
                    List<TopicPackage> packages = CentralRepositoryFactory.TopicPackageAdministration.GetTopicPackages();
                    if (packages.Count == 0)
                    {
                        Console.Error.WriteLine("No topic package is installed; no reporting group can be created.");
                        return 1;
                    }

                    CentralRepositoryFactory.ReportingGroupAdministration.CreateReportingGroup(
                        new ReportingGroup(args[2], "created by the example", packages[0]));
                    Console.WriteLine("Created reporting group {0}.", args[2]);
                }

                foreach (ReportingGroup group in CentralRepositoryFactory.ReportingGroupAdministration.GetReportingGroups())
                {
                    Console.WriteLine("reporting group: {0} ({1}, {2})", group.Name, group.Description, group.Language);
                }

                foreach (User user in CentralRepositoryFactory.UserAdministration.GetUsers())
                {
                    Console.WriteLine("user: {0} ({1}) {2}", user.LogonName, user.FullName, user.Roles);
                }
            }
            catch (PELVOVANException e)
            {
                Console.Error.WriteLine("{0}: {1}", e.GetType().Name, e.Message);
                return 1;
            }
            finally
            {
                CentralRepositoryFactory.CloseDataSession();
            }

            return 0;
        }
    }
}
