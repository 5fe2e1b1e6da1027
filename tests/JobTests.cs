/*
 * Exercises each licence applet end to end through an AppHost from TestHost.New, opening applets
 * by full type name, setting controls, calling their actions, then checking messages, grid rows,
 * text boxes and the database. Every test builds its own host inside a using block and disposes it
 * at the end, so rows added in one test are not seen by another. Licences are mostly created
 * through TestHost.AddLicense and server rows through AddServer, and the keys these return are
 * later matched against grid cells.
 */
using System.Collections;
using System.Linq;
using Welririx.Core.Encryption;
using Welririx.UI.Web.Controls;
using Xunit;

namespace Welririx.Core.License.Tests
{
    /// <summary>One test a job, driven through the host as the console program drives it.</summary>
    public class JobTests
    {
        const string NS = "Welririx.Core.License.";

        [Fact]
        public void AddLicense_saves_encrypted_and_updates_the_same_name_and_type()
        {
            using (var host = TestHost.New())
            {
                host.Open(NS + "AddLicenseApplet");
                // The agency list holds only 12, the agency TestHost.New signs the user in for.
                Assert.Equal(new[] { "12" }, ((DropDownBox)host.Control("AgencyKey")).Items.Select(i => i.Value));
                host.Set("LicName", "Office");
                host.Set("LicType", "User");
                host.Set("LicNum", "2");
                host.Set("LicExpire", "2027-12-31");
                Assert.True(host.Call("SaveLicense").IsSuccess);
                Assert.Equal("The licence Office is saved.", Assert.Single(host.Messages));
                // The stored content must not show the licence name in plain text, yet decrypting
                // it with Encryptor must give back the expiry as Expire=2027-12-31.
                string content = (string)host.User.GetProvider().Scalar("SELECT LicenseContent FROM PurchasedLicense");
                Assert.DoesNotContain("Office", content);
                Assert.Contains("Expire=2027-12-31", Encryptor.Decrypt(content));

                // Saving again with the same name and type but 5 seats must rewrite the one row:
                // the count stays 1 and the user's licence list holds a single entry with
                // NumberLicense 5.
                host.Set("LicNum", "5");
                host.Call("SaveLicense");
                Assert.Equal(1, host.Key("SELECT COUNT(*) FROM PurchasedLicense"));
                Assert.Equal(5, ((ILicenseStructure)Assert.Single(host.User.GetUserLicList().Values.Cast<object>())).NumberLicense);
                // With AddLicenseApplet the only open applet, BackHome leaves no applet on top.
                host.Call("BackHome");
                Assert.Null(host.Top);
            }
        }

        [Fact]
        public void ServerConfig_assigns_updates_and_deletes_a_server_licence()
        {
            using (var host = TestHost.New())
            {
                // Database is bought for 3 processors and Backup for 1; AddServer then puts one
                // processor of each on alpha and beta, giving server licence keys 1 and 2.
                int database = host.AddLicense("Database", "Server", 3);
                int backup = host.AddLicense("Backup", "Server", 1);
                host.AddServer(database, "alpha");
                host.AddServer(backup, "beta");
                host.Open(NS + "ServerConfigApplet");
                Assert.Equal(new[] { "alpha", "beta" }, ((DropDownBox)host.Control("DserverName")).Items.Select(i => i.Value));
                // For the selected server, alpha first, rows read key|name|processors|server
                // licence key; a licence not on that server shows 0|0, as Backup does here.
                Assert.Equal(new[] { database + "|Database|1|1", backup + "|Backup|0|0" }, host.Rows("licList"));

                // Backup's only processor is held by beta, so adding it to alpha is refused with a
                // message.
                host.Select("licList", 2);
                host.Call("AddServerLicense");
                Assert.Equal("All processors of this licence are in use.", Assert.Single(host.Messages));
                host.Edit("licList", 1, "proNum", "2");
                Assert.True(host.Call("UpdateServerLicense").IsSuccess);
                Assert.Equal(2, host.Key("SELECT ProcessorCount FROM ServerLicense WHERE ServerLicenseKey = @p0", 1));
                // Four processors on a licence bought for 3 must fail with this exact result code
                // instead of success.
                host.Edit("licList", 1, "proNum", "4");
                Assert.Equal(3012096, host.Call("UpdateServerLicense").Code);

                // Choosing beta reloads the grid for that server.
                host.Set("DserverName", "beta");
                Assert.Equal(new[] { database + "|Database|0|0", backup + "|Backup|1|2" }, host.Rows("licList"));
                // Database has no row on beta yet, so changing its processors there is refused
                // until it is added.
                host.Edit("licList", 1, "proNum", "2");
                host.Call("UpdateServerLicense");
                Assert.Equal("Add this licence to the server before changing its processors.", host.Messages.Last());
                host.Select("licList", 1);
                // The new beta row gets key 3 with one processor, so all 3 of Database's
                // processors are now in use: 2 on alpha, 1 on beta.
                Assert.True(host.Call("AddServerLicense").IsSuccess);
                Assert.Equal(database + "|Database|1|3", host.Rows("licList")[0]);
                // Deleting both selected rows clears beta, bringing each licence back to 0|0.
                host.Select("licList", 1, 2);
                host.Call("DeleteServerLicense");
                Assert.Equal(new[] { database + "|Database|0|0", backup + "|Backup|0|0" }, host.Rows("licList"));
            }
        }

        [Fact]
        public void ServerConfig_deletes_the_server_licence_whose_key_is_1()
        {
            using (var host = TestHost.New())
            {
                // The first server licence row gets key 1; deleting that row must succeed with no
                // message and leave the table empty.
                Assert.Equal(1, host.AddServer(host.AddLicense("Database", "Server", 3), "alpha"));
                host.Open(NS + "ServerConfigApplet");
                host.Select("licList", 1);
                Assert.True(host.Call("DeleteServerLicense").IsSuccess);
                Assert.Empty(host.Messages);
                Assert.Equal(0, host.Key("SELECT COUNT(*) FROM ServerLicense"));
            }
        }

        [Fact]
        public void ServerLicenseAdmin_counts_adds_and_removes_servers()
        {
            using (var host = TestHost.New())
            {
                int backup = host.AddLicense("Backup", "Server", 1);
                host.AddLicense("Office", "User", 5);
                host.Open(NS + "ServerLicenseApplet");
                // Only the Server-type licence appears in the tree; the User-type Office licence
                // is left out.
                Assert.Equal(new[] { "Backup" }, ((Tree)host.Control("LicTree")).RootNode.Children.Select(n => n.DisplayText));
                // Calling AddUsers before a licence is chosen only shows a prompt.
                host.Call("AddUsers");
                Assert.Equal("Please select a licence.", Assert.Single(host.Messages));

                host.Set("LicTree", backup.ToString());
                // Backup is bought for 1 processor and none is used yet.
                Assert.Equal(new[] { "1", "0", "1" }, new[] { "TotalLic", "UsedLic", "FreeLic" }.Select(host.Text));
                // AddUsers opens the server dialog; saving alpha from it adds a row and takes the
                // one free processor.
                host.Call("AddUsers");
                host.Set("EditBox1", "alpha");
                host.Call("SaveServerLicense");
                Assert.Equal(new[] { "1|alpha|1" }, host.Rows("licesedUsers"));
                Assert.Equal("0", host.Text("FreeLic"));
                // With no processor left, AddUsers refuses and opens no dialog, so
                // ServerLicenseApplet stays on top.
                host.Call("AddUsers");
                Assert.Equal("All processors of this licence are in use.", host.Messages.Last());
                Assert.IsType<ServerLicenseApplet>(host.Top);

                // Deleting the grid row and calling RemoveUser removes the stored row too and
                // frees the processor.
                host.Delete("licesedUsers", 1);
                host.Call("RemoveUser");
                Assert.Equal(new[] { "0", "1" }, new[] { "UsedLic", "FreeLic" }.Select(host.Text));
                Assert.Equal(0, host.Key("SELECT COUNT(*) FROM ServerLicense"));
            }
        }

        [Fact]
        public void ServerInfo_adds_and_updates_a_server_and_saves_nothing_when_closed()
        {
            using (var host = TestHost.New())
            {
                host.Open(NS + "ServerLicenseApplet");
                host.Set("LicTree", host.AddLicense("Database", "Server", 3).ToString());
                host.Call("AddUsers");
                host.Set("EditBox1", "alpha");
                // Closing the dialog instead of saving returns to ServerLicenseApplet and writes
                // no row.
                host.Call("CloseRoleWin");
                Assert.IsType<ServerLicenseApplet>(host.Top);
                Assert.Equal(0, host.Key("SELECT COUNT(*) FROM ServerLicense"));

                // A new ServerInfoApplet opens on AddUsers, with EditBox2 at 0.
                host.Call("AddUsers");
                Assert.IsType<ServerInfoApplet>(host.Top);
                Assert.Equal("0", host.Text("EditBox2"));
                host.Set("EditBox1", "alpha");
                host.Call("SaveServerLicense");
                // UpdateServer with row key 1 reopens the dialog filled from that row; saving it
                // unchanged keeps a single row instead of adding another.
                host.Call("UpdateServer", "1");
                Assert.Equal("alpha", host.Text("EditBox1"));
                host.Call("SaveServerLicense");
                Assert.Equal(new[] { "1|alpha|1" }, host.Rows("licesedUsers"));
                // Renaming through the same path updates both the grid and the stored ServerName.
                host.Call("UpdateServer", "1");
                host.Set("EditBox1", "gamma");
                host.Call("SaveServerLicense");
                Assert.Equal(new[] { "1|gamma|1" }, host.Rows("licesedUsers"));
                Assert.Equal("gamma", host.User.GetProvider().Scalar("SELECT ServerName FROM ServerLicense"));
            }
        }

        [Fact]
        public void UserLicenseAdmin_adds_searched_users_within_the_free_seats_and_removes_them()
        {
            using (var host = TestHost.New())
            {
                // Office has 2 seats; the Server-type Database licence must not appear in this
                // tree.
                int office = host.AddLicense("Office", "User", 2);
                host.AddLicense("Database", "Server", 2);
                host.Open(NS + "UserLicenseApplet");
                Assert.Equal(new[] { "Office" }, ((Tree)host.Control("LicTree")).RootNode.Children.Select(n => n.DisplayText));
                host.Set("LicTree", office.ToString());
                host.Call("AddUsers");
                host.Call("PerformSearch");
                // Three people for 2 free seats is refused as a whole, so none of them is added.
                host.Select("UsersList", 1, 2, 3);
                host.Call("OK");
                Assert.Equal("Not enough free seats are left on this licence.", Assert.Single(host.Messages));
                Assert.Empty(host.Rows("licesedUsers"));

                host.Call("AddUsers");
                host.Call("PerformSearch");
                host.Select("UsersList", 1);
                host.Call("OK");
                host.Call("AddUsers");
                host.Call("PerformSearch");
                // Once asmith holds a seat the search offers only keys 2 and 3, and picking the
                // first of them adds bjones.
                Assert.Equal(new[] { "2", "3" }, host.Rows("UsersList").Select(r => r.Split('|')[0]));
                host.Select("UsersList", 1);
                host.Call("OK");
                Assert.Equal(new[] { "1|asmith", "2|bjones" }, host.Rows("licesedUsers"));
                Assert.Equal("0", host.Text("FreeLic"));

                // Removing asmith frees one seat and leaves only bjones' row, key 2.
                host.Delete("licesedUsers", 1);
                host.Call("RemoveUser");
                Assert.Equal(new[] { "1", "1" }, new[] { "UsedLic", "FreeLic" }.Select(host.Text));
                Assert.Equal(2, host.Key("SELECT UserKey FROM UserLicense"));
            }
        }

        [Fact]
        public void LicSelectUsers_lists_the_licence_users_narrowed_by_the_filter_or_everyone()
        {
            using (var host = TestHost.New())
            {
                int office = host.AddLicense("Office", "User", 5);
                int empty = host.AddLicense("Spare", "User", 5);
                // Users 1 and 3 are put on Office directly through UserLicense, without going
                // through an applet.
                foreach (int user in new[] { 1, 3 })
                    new UserLicense { CurrentUser = host.User, AccessUser = { UserKey = user }, License = { LicenseKey = office } }.Add();

                host.Open(NS + "LicSelectUsersApplet", office);
                host.Call("PerformSearch");
                Assert.Equal(new[] { "1", "3" }, host.Rows("UsersList").Select(r => r.Split('|')[0]));
                // The department filter Sal matches only Carl White's department, Sales, so part
                // of a name is enough.
                host.Set("byDepartment", "Sal");
                host.Call("PerformSearch");
                Assert.Equal(new[] { "3" }, host.Rows("UsersList").Select(r => r.Split('|')[0]));

                // For Spare, which has no users, the search lists all three people instead of
                // none.
                host.Open(NS + "LicSelectUsersApplet", empty);
                host.Call("PerformSearch");
                Assert.Equal(3, host.Rows("UsersList").Length);
            }
        }
    }
}
