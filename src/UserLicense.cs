/*
 * Stores users' seats on purchased User licences in table UserLicense, where a seat is found by
 * its user key and licence key together. A seat reaches both keys through its AccessUser and
 * License objects. These are created empty on first read, so a caller can set just their keys. The
 * collection loads every seat of one licence key and can also list its user keys straight from a
 * given provider. A seat's encrypted content packs the user key, licence name and agency.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Encryption;

namespace Welririx.Core.License
{
    public class UserLicense : BusinessObject, IUserLicense
    {
        IAccessUser accessUser;
        IPurchasedLicense license;

        public string EncryptedContent { get; set; } = "";

        public IAccessUser AccessUser
        {
            // Created on first read with the CurrentUser of that moment, so CurrentUser should be
            // set before AccessUser is first used; the collection does this in its initializer.
            get => accessUser ?? (accessUser = new AccessUser { CurrentUser = CurrentUser });
            set => accessUser = value;
        }

        public IPurchasedLicense License
        {
            // Created lazily like AccessUser, so License.LicenseKey can be set without assigning a
            // licence object first.
            get => license ?? (license = new PurchasedLicense { CurrentUser = CurrentUser });
            set => license = value;
        }

        /// <summary>Loads the seat of AccessUser on License.</summary>
        public Result LoadByKey()
        {
            // Both keys must already be set; only EncryptedContent is read back, and a null from
            // Scalar becomes NoDataFound.
            object content = GetProvider().Scalar("SELECT EncryptedContent FROM UserLicense WHERE UserKey = @p0 AND LicenseKey = @p1",
                AccessUser.UserKey, License.LicenseKey);
            if (content == null) return Result.NoDataFound;
            EncryptedContent = (string)content;
            return Result.Success;
        }

        public Result Add()
        {
            // Both keys come from AccessUser and License, so they must be set first; an unset
            // License gives licence key 0.
            GetProvider().Execute("INSERT INTO UserLicense (UserKey, LicenseKey, EncryptedContent) VALUES (@p0, @p1, @p2)",
                AccessUser.UserKey, License.LicenseKey, EncryptedContent);
            return Result.Success;
        }

        public Result Delete()
        {
            // Removes the seat of this user on this licence; when nothing matches, it still
            // returns Success.
            GetProvider().Execute("DELETE FROM UserLicense WHERE UserKey = @p0 AND LicenseKey = @p1", AccessUser.UserKey, License.LicenseKey);
            return Result.Success;
        }

        /// <summary>
        /// Pack sorts the keys, so the plain text reads Agency, Name, User in that order.
        /// </summary>
        public string getEncryptStr(int userKey, string licenseName, long agencyKey) =>
            Encryptor.Encrypt(PurchasedLicense.Pack(new Hashtable { { "User", userKey }, { "Name", licenseName }, { "Agency", agencyKey } }));
    }

    public class UserLicenseCollection : BusinessCollection, IUserLicenseCollection
    {
        public int License { get; set; }

        /// <summary>The seats on License, each with its AccessUser.UserKey.</summary>
        public Result Load()
        {
            // Replaces any earlier items. Each seat gets only the two keys and its content, while
            // user details and the licence's name stay unloaded.
            Items.Clear();
            foreach (DataRow row in GetProvider().Query("SELECT UserKey, EncryptedContent FROM UserLicense WHERE LicenseKey = @p0 ORDER BY UserKey", License).Rows)
            {
                var seat = new UserLicense { CurrentUser = CurrentUser, EncryptedContent = (string)row["EncryptedContent"] };
                seat.AccessUser.UserKey = Convert.ToInt32(row["UserKey"]);
                seat.License.LicenseKey = License;
                Items.Add(seat);
            }
            return Items.Count == 0 ? Result.NoDataFound : Result.Success;
        }

        /// <summary>
        /// Counts the items held in memory, so Load must run first to reflect the table.
        /// </summary>
        public int GetTotalCount() => Count;

        /// <summary>The keys of the users on the licence.</summary>
        public Result GetUsersList(DBProvider provider, int licenseKey, ref ArrayList userKeys)
        {
            // Reads with the given provider and the licenseKey argument, ignoring License and
            // Items.
            userKeys = new ArrayList(provider.Query("SELECT UserKey FROM UserLicense WHERE LicenseKey = @p0 ORDER BY UserKey", licenseKey)
                .Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])).ToArray());
            return Result.Success;
        }
    }
}
