/*
 * Tests the licence components directly against the database of a host from TestHost.New, opened
 * in a using block so it is disposed at the end of each test. Each test seeds licences and servers
 * through the host, calls one component with the host's user, and checks a result code or reads
 * rows back with SQL.
 */
using System.Collections;
using Xunit;

namespace Welririx.Core.License.Tests
{
    /// <summary>The rules of the module's components that the jobs rest on.</summary>
    public class ComponentTests
    {
        [Fact]
        public void AddServerLicense_refuses_a_licence_not_purchased_and_one_fully_used()
        {
            using (var host = TestHost.New())
            {
                int backup = host.AddLicense("Backup", "Server", 1);
                int office = host.AddLicense("Office", "User", 5);
                var license = new ServerLicense { CurrentUser = host.User };
                // Office was added with type User, so using it as a server licence must fail with
                // 3012002; the count of 1 checked at the end shows that this refusal wrote no row.
                Assert.Equal(3012002, license.AddServerLicense(office, "alpha", "Office", host.User).Code);

                Assert.True(license.AddServerLicense(backup, "alpha", "Backup", host.User).IsSuccess);
                Assert.Equal(1, host.Key("SELECT ProcessorCount FROM ServerLicense WHERE ServerName = @p0", "alpha"));
                // Backup was bought with a count of 1, and alpha already uses 1 processor, so beta
                // is refused with 3012006. A fresh ServerLicense is used, so the refusal has to
                // come from the stored rows.
                Assert.Equal(3012006, new ServerLicense { CurrentUser = host.User }.AddServerLicense(backup, "beta", "Backup", host.User).Code);
                Assert.Equal(1, host.Key("SELECT COUNT(*) FROM ServerLicense"));
            }
        }

        [Fact]
        public void LoadByID_finds_nothing_before_Add_and_the_licence_after()
        {
            using (var host = TestHost.New())
            {
                var license = new PurchasedLicense { CurrentUser = host.User, LicenseName = "Office", LicenseType = "User", LicenseContent = "x" };
                // Assert.Same checks that the shared Result.NoDataFound instance is returned, not
                // just an equal code.
                Assert.Same(Result.NoDataFound, license.LoadByID());
                license.Add();
                var found = new PurchasedLicense { CurrentUser = host.User, LicenseName = "Office", LicenseType = "User" };
                Assert.Same(Result.Success, found.LoadByID());
                Assert.Equal(license.LicenseKey, found.LicenseKey);
                // Changing only the type makes the lookup miss, so LoadByID matches on type as
                // well as on name.
                found.LicenseType = "Server";
                Assert.Same(Result.NoDataFound, found.LoadByID());
            }
        }

        [Fact]
        public void Licence_lists_keep_the_type_and_the_users_agency_and_give_the_number()
        {
            using (var host = TestHost.New())
            {
                int mine = host.AddLicense("Database", "Server", 4);
                int office = host.AddLicense("Office", "User", 2);
                // Theirs is added while the agency is 7. After switching to 12, neither list may
                // contain it.
                host.User.AgencyKey = 7;
                host.AddLicense("Theirs", "Server", 9);
                host.User.AgencyKey = 12;

                Hashtable servers = host.User.GetPurchasedServerLicListByID();
                // Only mine is expected: office is a User licence, so the server list keeps only
                // the Server type.
                Assert.Equal(new[] { mine }, servers.Keys);
                Assert.Equal(4, ((ILicenseStructure)servers[mine]).NumberLicense);
                Assert.Equal(new[] { office }, host.User.GetUserLicList().Keys);
            }
        }

        [Fact]
        public void GetNumberOfUsedLicense_adds_up_the_processors_of_the_licence_on_all_servers()
        {
            using (var host = TestHost.New())
            {
                int database = host.AddLicense("Database", "Server", 5);
                int backup = host.AddLicense("Backup", "Server", 5);
                host.AddServer(database, "alpha");
                host.AddServer(database, "beta");
                host.AddServer(backup, "alpha");
                // Both alpha rows now count 2 processors. For the database licence that gives 2 on
                // alpha plus beta's row; the expected 3 means beta counts 1. Backup's row on alpha
                // is another licence and is not added.
                host.User.GetProvider().Execute("UPDATE ServerLicense SET ProcessorCount = @p0 WHERE ServerName = @p1", 2, "alpha");

                int used = 0;
                new ServerLicenseCollection { CurrentUser = host.User }.GetNumberOfUsedLicense(host.User.GetProvider(), database, ref used);
                Assert.Equal(3, used);
            }
        }
    }
}
