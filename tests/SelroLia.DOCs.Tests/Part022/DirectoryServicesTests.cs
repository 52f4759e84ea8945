using System;
using System.Diagnostics;
using System.Linq;

using SelroLia.DOCs.DatabaseToolkit.Helpers.DirectoryServices;

using Xunit;

namespace SelroLia.DOCs.Tests.Part022
{
    /// <summary>
    /// The account lookup the setup uses to check a service account's rights: the groups of an
    /// account of this machine, as the system itself lists them.
    /// </summary>
    public class DirectoryServicesTests
    {
        private static string Id(string arguments)
        {
            var info = new ProcessStartInfo("id", arguments) { RedirectStandardOutput = true, UseShellExecute = false };
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void GetUserGroups_CurrentUser_GivesTheGroupsTheSystemLists()
        {
            var user = Id("-un");
            var expected = Id("-Gn " + user).Split(' ').OrderBy(n => n).ToList();
            var primaryGid = Id("-g " + user);

            var groups = DirectoryServices.GetUserGroups(user);

            Assert.Equal(expected, groups.Select(g => g.SamAccountName).OrderBy(n => n).ToList());
            Assert.Contains(groups, g => g.SID.Value == "S-1-22-2-" + primaryGid);
            Assert.All(groups, g => Assert.True(g.IsLocal));
        }
    }
}
