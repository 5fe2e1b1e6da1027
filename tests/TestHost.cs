/*
 * Builds the AppHost the job tests drive and adds helpers that set up licences and server rows and
 * read keys, text boxes and grid rows back. The assembly attribute stops xUnit from running tests
 * in parallel.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Welririx.Core;
using Welririx.Core.License;
using Welririx.UI.Web;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welririx.Core.License.Tests
{
    /// <summary>A host on a new database, signed in for agency 12, with three people.</summary>
    static class TestHost
    {
        /// <summary>
        /// Each host uses a new database file named by a GUID in the temp folder, set up from
        /// License.sql and AccessControl.sql beside the test assembly, so tests share no data.
        /// Agency 12 and the three people with keys 1 to 3 are what the tests' expected lists and
        /// rows are built on.
        /// </summary>
        public static AppHost New()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            var host = new AppHost(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"),
                Path.Combine(dir, "License.sql"), Path.Combine(dir, "AccessControl.sql"));
            host.User.AgencyKey = 12;
            host.AddUser(1, "asmith", "Ann", "Smith", "Finance", "Payroll", "jbrown");
            host.AddUser(2, "bjones", "Bob", "Jones", "Finance", "Audit", "jbrown");
            host.AddUser(3, "cwhite", "Carl", "White", "Sales", "East", "mgreen");
            return host;
        }

        /// <summary>Saves a licence through AddLicenseApplet and gives its key.</summary>
        public static int AddLicense(this AppHost host, string name, string type, int number)
        {
            host.Open(typeof(AddLicenseApplet).FullName);
            host.Set("LicName", name);
            host.Set("LicType", type);
            host.Set("LicNum", number.ToString());
            Assert.True(host.Call("SaveLicense").IsSuccess);
            host.Call("BackHome");
            // Clearing messages keeps the save confirmation out of tests that expect exactly one
            // message of their own.
            host.Messages.Clear();
            // Name and type pick one row, because saving the same pair again updates it instead of
            // inserting.
            return host.Key("SELECT LicenseKey FROM PurchasedLicense WHERE LicenseName = @p0 AND LicenseType = @p1", name, type);
        }

        /// <summary>Gives the server one processor of the licence and gives the row's key.</summary>
        public static int AddServer(this AppHost host, int licenseKey, string server)
        {
            var license = new ServerLicense { CurrentUser = host.User };
            Assert.True(license.AddServerLicense(licenseKey, server, "", host.User).IsSuccess);
            // The key is read from the object after AddServerLicense has run; the first row in a
            // new database gets 1.
            return license.ServerLicenseKey;
        }

        /// <summary>
        /// Convert.ToInt32 lets counts and keys compare as int whatever numeric type the provider's
        /// scalar comes back as.
        /// </summary>
        public static int Key(this AppHost host, string sql, params object[] args) =>
            Convert.ToInt32(host.User.GetProvider().Scalar(sql, args));

        public static string Text(this AppHost host, string id) => ((Welririx.UI.Web.Controls.EditBox)host.Control(id)).Text;

        /// <summary>The grid's rows, each as its cells joined by '|'.</summary>
        public static string[] Rows(this AppHost host, string id) =>
            ((Welririx.UI.Web.Controls.Grid)host.Control(id)).State.Data.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray();
    }
}
