using System;
using System.Globalization;
using System.IO;
using System.Security.Principal;

namespace PELVOVAN.Internal.Common.Utils
{
    /// <summary>
    /// The security identifier of this computer. Backend nodes are registered under it, so that
    /// a configuration copied from another computer is recognised.
    /// </summary>
    internal static class SidHelper
    {
        private static readonly string[] MachineIdFiles = { "/etc/machine-id", "/var/lib/dbus/machine-id" };

        private static SecurityIdentifier machineSid;

        /// <summary>
        /// The computer's SID: on Windows the account lookup of the computer name answers with the
        /// computer's own account domain. Systems without a Windows account database (Mono on
        /// Unix) have no such SID; there the machine id of the system stands in, in the same
        /// S-1-5-21-x-y-z form. Looked up once.
        /// </summary>
        public static SecurityIdentifier MachineSid
        {
            get
            {
                if (machineSid == null)
                {
                    machineSid = Environment.OSVersion.Platform == PlatformID.Unix
                        ? FromMachineId()
                        : (SecurityIdentifier)new NTAccount(Environment.MachineName).Translate(typeof(SecurityIdentifier));
                }

                return machineSid;
            }
        }

        public static string MachineSidString
        {
            get { return MachineSid.Value; }
        }

        /// <summary>
        /// The user SID of the identity, or null where there is none; Mono has no process user SID
        /// (its WindowsIdentity.User is not implemented), which counts as none.
        /// </summary>
        public static SecurityIdentifier UserSid(WindowsIdentity identity)
        {
            try
            {
                return identity == null ? null : identity.User;
            }
            catch (NotImplementedException)
            {
                return null;
            }
        }

        /// <summary>
        /// The first 96 bits of the machine id (32 hex digits) as the three sub-authorities.
        /// </summary>
        private static SecurityIdentifier FromMachineId()
        {
            foreach (string file in MachineIdFiles)
            {
                if (!File.Exists(file))
                {
                    continue;
                }

                string id = File.ReadAllText(file).Trim();
                if (id.Length < 24)
                {
                    continue;
                }

                uint a = uint.Parse(id.Substring(0, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                uint b = uint.Parse(id.Substring(8, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                uint c = uint.Parse(id.Substring(16, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return new SecurityIdentifier(string.Format(CultureInfo.InvariantCulture, "S-1-5-21-{0}-{1}-{2}", a, b, c));
            }

            throw new InvalidOperationException("This system has neither a computer SID nor a machine id.");
        }
    }
}
