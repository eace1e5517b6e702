/*
 * Supplies the node's own settings. The static constructor eagerly loads a name, a path, two
 * polling intervals in milliseconds and a parameter string. Each value comes from ConfigFramework
 * via a Guid key decoded from Base64 text, and the getters return the cached fields. Id is loaded
 * lazily on first read, with Guid.Empty as the marker for "not yet fetched". The attributes record
 * keys, section, defaults and descriptions for reflection only.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PELVOVAN.Internal.Common.Configuration
{
    internal static class PELVOVANNode
    {
        private static string name;
        private static string path;
        /// <summary>
        /// The attribute defaults of 10000 and 60000 ms are metadata only; each field holds what
        /// GetInt32 returned, so a stored 0 stays 0.
        /// </summary>
        private static int assignmentAlignIntervalMs;
        private static int assignmentRetrievalIntervalMs;
        /// <summary>
        /// Kept as a single string; this class does not split it into separate arguments.
        /// </summary>
        private static string parameters;
        /// <summary>
        /// Stays Guid.Empty until a lookup in the Id getter returns a non-empty value.
        /// </summary>
        private static global::System.Guid id;
        /// <summary>
        /// Runs once per application domain before the first member access; if any step throws, the
        /// class cannot be used for the rest of the process.
        /// </summary>
        static PELVOVANNode()
        {
            PELVOVANNode.id = global::System.Guid.Empty;
            // The key text is decoded from Base64 as UTF-8, trailing '\0' characters are trimmed,
            // and the result is parsed by the Guid constructor.
            PELVOVANNode.name = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetString(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("MDE5NGU3YWYwMTQwNDZkZDk3YjI4MTYyMzFkYTM5ZjAA")).TrimEnd('\0')));
            PELVOVANNode.path = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetString(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("MGE5ZDc5YmMtZGRiMy00ZDk0LTk5ZmMtZTk0Yzk1ODFkZTAzAA==")).TrimEnd('\0')));
            PELVOVANNode.assignmentAlignIntervalMs = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetInt32(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("NGYyMjY3ZGEtZTRmYy00ZTM3LWJlOWMtZWY3ZmM1NmY0NGI1AA==")).TrimEnd('\0')));
            PELVOVANNode.assignmentRetrievalIntervalMs = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetInt32(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("NjM5ODhmYTEtM2E5Ni00NjM4LWJiNDQtNmM1NzFhMGY2YjUyAA==")).TrimEnd('\0')));
            // Parameters is loaded last, so it is only assigned if all earlier lookups succeed.
            PELVOVANNode.parameters = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetString(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("MTc4ODcwODAtZDk4Zi00ZjM3LWIyMDctMzgxZDVmMDIyMDk5AA==")).TrimEnd('\0')));
        }
        [PelvovanSettingAttribute("0194e7af-0140-46dd-97b2-816231da39f0", Description = "The name of the activity.", Key = "Name", Section = "PELVOVANNode", IniFileName = "PELVOVANNode.config.ini")]
        public static string Name
        {
            get
            {
                return PELVOVANNode.name;
            }
        }
        [PelvovanSettingAttribute("0a9d79bc-ddb3-4d94-99fc-e94c9281de03", Description = "The path to the activity executable.", Key = "Path", Section = "PELVOVANNode", IniFileName = "PELVOVANNode.config.ini")]
        public static string Path
        {
            get
            {
                return PELVOVANNode.path;
            }
        }
        [PelvovanSettingAttribute("4f2267da-e4fc-4e37-be9c-ef7fc56f44b5", Description = "Period of time in milliseconds. Shows how often RSDNode checks if backend activities are running/stopped according to the current node's assignments in the central database", Key = "AssignmentAlignIntervalMs", Section = "PELVOVANNode", DefaultValue = "10000", IniFileName = "PELVOVANNode.config.ini")]
        public static int AssignmentAlignIntervalMs
        {
            get
            {
                return PELVOVANNode.assignmentAlignIntervalMs;
            }
        }
        [PelvovanSettingAttribute("63988fa1-3a96-4638-bb44-6c571a0f6b52", Description = "Period of time in milliseconds. Shows how often PELVOVANNode checks if backend activity assignments were changed in the central database", Key = "AssignmentRetrievalIntervalMs", Section = "PELVOVANNode", DefaultValue = "60000", IniFileName = "PELVOVANNode.config.ini")]
        public static int AssignmentRetrievalIntervalMs
        {
            get
            {
                return PELVOVANNode.assignmentRetrievalIntervalMs;
            }
        }
        [PelvovanSettingAttribute("c411a5b7-7570-44dd-bfbd-d00bb69110a5", Description = "Identifier of the activity.", Key = "Id", Section = "PELVOVANNode", IniFileName = "PELVOVANNode.config.ini")]
        public static global::System.Guid Id
        {
            get
            {
                // Looks up the value again on each read while the field is still Guid.Empty,
                // including when the lookup itself returned Empty.
                if ((PELVOVANNode.id == global::System.Guid.Empty))
                {
                    // No lock guards this write; concurrent first reads can each perform the
                    // lookup, and an exception here surfaces from this getter.
                    PELVOVANNode.id = global::PELVOVAN.Internal.Common.Configuration.ConfigFramework.GetGuid(new global::System.Guid(global::System.Text.Encoding.UTF8.GetString(global::System.Convert.FromBase64String("MTc4ODcwODAtZDk4Zi00ZjM3LWIyMDctMzgxZDVmMDIyMDk5AA==")).TrimEnd('\0')));
                }
                return PELVOVANNode.id;
            }
        }
        [PelvovanSettingAttribute("17887080-d98f-4f37-b207-381d5f022099", Description = "List of parameters to start the activity with.", Key = "Parameters", Section = "PELVOVANNode", IniFileName = "PELVOVANNode.config.ini")]
        public static string Parameters
        {
            get
            {
                // Returns the cached parameter string unchanged.
                return PELVOVANNode.parameters;
            }
        }
    }
}
