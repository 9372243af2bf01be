using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

public class Tests
{
    static readonly string Repo = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    static readonly string Bin = Path.Combine(Repo, "bin");

    static Process Start(string dir, string arguments, string configDir = null)
    {
        ProcessStartInfo info = new ProcessStartInfo("mono", arguments);
        info.WorkingDirectory = dir;
        info.RedirectStandardOutput = true;
        info.RedirectStandardError = true;
        if (configDir != null)
        {
            info.Environment["MONO_CFG_DIR"] = configDir;
            info.Environment["XDG_CONFIG_HOME"] = configDir;
        }
        return Process.Start(info);
    }

    static string[] Finish(Process process)
    {
        Task<string> output = process.StandardOutput.ReadToEndAsync();
        Task<string> error = process.StandardError.ReadToEndAsync();
        Assert.True(process.WaitForExit(30000), "mono did not end");
        return new string[] { output.Result, error.Result };
    }

    static XElement Install(string url)
    {
        string root = Directory.CreateTempSubdirectory().FullName;
        Process.Start("cp", "-r /etc/mono " + root).WaitForExit();
        File.Copy(Path.Combine(Repo, "stubs/security.config"), root + "/mono/4.5/security.config", true);
        File.WriteAllText(root + "/mono/4.5/enterprisesec.config", "");
        File.WriteAllText(root + "/mono/security.config", "");
        string exe = root + "/Elephant.AppInstaller.exe";
        File.Copy(Path.Combine(Bin, "Elephant.AppInstaller.exe"), exe);
        if (url != null)
        {
            File.WriteAllText(exe + ".config", "<configuration><appSettings><add key=\"Elephant.AppInstaller.UrlMembership\" value=\"" + url + "\"/></appSettings></configuration>");
        }
        Finish(Start(root, exe, root));
        return XElement.Load(root + "/mono/4.5/security.config");
    }

    static string FullTrustCondition(XElement policy, string condition, string attribute)
    {
        foreach (XElement group in policy.Descendants("CodeGroup"))
        {
            XElement membership = group.Element("IMembershipCondition");
            if ((string)group.Element("PermissionSet").Attribute("Name") == "FullTrust"
                && membership.Attribute("class").Value.StartsWith("System.Security.Policy." + condition))
            {
                return (string)membership.Attribute(attribute);
            }
        }
        return null;
    }

    static void AssertDialedAndHungUpOnce(string error)
    {
        Assert.Single(Regex.Matches(error, "dialed up"));
        Assert.Single(Regex.Matches(error, "hung up"));
    }

    [Fact]
    public void InstallerAddsStrongNameAndConfiguredUrlGroups()
    {
        XElement policy = Install("https://localhost/client/*");
        Assert.NotNull(FullTrustCondition(policy, "StrongNameMembershipCondition", "PublicKeyBlob"));
        Assert.Equal("https://localhost/client/*", FullTrustCondition(policy, "UrlMembershipCondition", "Url"));
    }

    [Fact]
    public void InstallerDefaultsToHttpsUrlAndRefusesHttpUrl()
    {
        Assert.Equal("https://webservice.backupvendor.example/*", FullTrustCondition(Install(null), "UrlMembershipCondition", "Url"));
        Assert.DoesNotContain("UrlMembership", Install("http://localhost/client/*").ToString());
    }

    [Fact]
    public void LoaderDialsRunsStartupWithArgsAndHangsUp()
    {
        string[] result = Finish(Start(Bin, "Elephant.AppLoader.exe first second"));
        Assert.Contains("DoStartup: first second", result[0]);
        AssertDialedAndHungUpOnce(result[1]);
    }

    [Fact]
    public void LoaderWithoutStartupAssemblyShowsConnectionMessage()
    {
        Process loader = Start(Directory.CreateTempSubdirectory().FullName, Path.Combine(Bin, "Elephant.AppLoader.exe"));
        Process search = Process.Start("xdotool", "search --sync --onlyvisible --name ^OK$");
        Assert.True(search.WaitForExit(30000) && search.ExitCode == 0, "no message box");
        Assert.False(loader.HasExited);
        Process.Start("xdotool", "key Return").WaitForExit();
        string[] result = Finish(loader);
        Assert.Equal("", result[0]);
        AssertDialedAndHungUpOnce(result[1]);
    }
}
