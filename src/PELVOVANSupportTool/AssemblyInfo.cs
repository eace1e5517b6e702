using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

/// <summary>
/// The version details of one assembly file, read without loading it for execution. The
/// constructor throws when the file is not an assembly.
/// </summary>
internal sealed class AssemblyInfo
{
    private readonly string fullPath;
    private readonly AssemblyName assemblyName;
    private readonly string configuration;
    private readonly bool globalAssemblyCache;

    public AssemblyInfo(string file)
    {
        this.fullPath = Path.GetFullPath(file);
        this.assemblyName = AssemblyName.GetAssemblyName(this.fullPath);
        this.globalAssemblyCache = this.fullPath.IndexOf(@"\assembly\", StringComparison.OrdinalIgnoreCase) >= 0
            || this.fullPath.IndexOf(@"\Microsoft.NET\assembly\", StringComparison.OrdinalIgnoreCase) >= 0;
        try
        {
            // The build configuration is kept in the Comments or the special build of the version
            // resource, where there is one.
            FileVersionInfo version = FileVersionInfo.GetVersionInfo(this.fullPath);
            this.configuration = string.IsNullOrEmpty(version.SpecialBuild) ? version.Comments : version.SpecialBuild;
        }
        catch (Exception)
        {
            this.configuration = null;
        }
    }

    public AssemblyName GetAssemblyName()
    {
        return this.assemblyName;
    }

    public string GetName2()
    {
        return this.assemblyName.Name;
    }

    public string GetVersion()
    {
        return this.assemblyName.Version == null ? null : this.assemblyName.Version.ToString();
    }

    public string GetConfiguration()
    {
        return this.configuration;
    }

    public string GetCulture()
    {
        return this.assemblyName.CultureInfo == null || string.IsNullOrEmpty(this.assemblyName.CultureInfo.Name) ? "neutral" : this.assemblyName.CultureInfo.Name;
    }

    public bool IsGlobalAssemblyCache()
    {
        return this.globalAssemblyCache;
    }

    public string GetFullName()
    {
        return this.assemblyName.FullName;
    }

    public string GetFullPath()
    {
        return this.fullPath;
    }
}
