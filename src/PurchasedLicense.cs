/*
 * Stores purchased licences in table PurchasedLicense, and packs licence values into the text that
 * is encrypted into LicenseContent. LoadByKey and LoadByID read one row through Fill and Read, and
 * the collection reads all rows of one type through the same Read. Pack and Unpack are shared with
 * other classes. The server and user licence classes build their encrypted content with Pack, and
 * the session-user lists read content back through Unpack.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Linq;
using Welririx.Core.Business;
using Welririx.Core.Encryption;

namespace Welririx.Core.License
{
    public class PurchasedLicense : BusinessObject, IPurchasedLicense
    {
        public int LicenseKey { get; set; }
        public string LicenseName { get; set; } = "";
        public string LicenseType { get; set; } = "";
        public string LicenseContent { get; set; } = "";

        public Result LoadByKey() =>
            Fill(GetProvider().Query("SELECT * FROM PurchasedLicense WHERE LicenseKey = @p0", LicenseKey));

        public Result LoadByID() =>
            Fill(GetProvider().Query("SELECT * FROM PurchasedLicense WHERE LicenseName = @p0 AND LicenseType = @p1", LicenseName, LicenseType));

        public Result Add()
        {
            GetProvider().Execute("INSERT INTO PurchasedLicense (LicenseName, LicenseType, LicenseContent) VALUES (@p0, @p1, @p2)",
                LicenseName, LicenseType, LicenseContent);
            // Takes the key the database gave the new row, so a later Update, or a server or user
            // record built on this object, refers to this row.
            LicenseKey = (int)GetProvider().LastInsertKey();
            return Result.Success;
        }

        public Result Update()
        {
            // Writes all three values over the row with this LicenseKey; a key that matches no row
            // changes nothing and still returns Success.
            GetProvider().Execute("UPDATE PurchasedLicense SET LicenseName = @p0, LicenseType = @p1, LicenseContent = @p2 WHERE LicenseKey = @p3",
                LicenseName, LicenseType, LicenseContent, LicenseKey);
            return Result.Success;
        }

        /// <summary>The entries (Agency, Name, Type, Licnumber, Expire) as one encrypted string.</summary>
        public Result getEncryptStr(Hashtable data, ref string encrypted)
        {
            // Pack sorts the keys, so the same entries give the same plain text before encryption.
            encrypted = Encryptor.Encrypt(Pack(data));
            return Result.Success;
        }

        Result Fill(DataTable rows)
        {
            // Only the first row is read when several rows match.
            if (rows.Rows.Count == 0) return Result.NoDataFound;
            Read(rows.Rows[0]);
            return Result.Success;
        }

        internal void Read(DataRow row)
        {
            // Convert.ToInt32 accepts the key whether the provider returns it as int or long.
            LicenseKey = Convert.ToInt32(row["LicenseKey"]);
            LicenseName = (string)row["LicenseName"];
            LicenseType = (string)row["LicenseType"];
            LicenseContent = (string)row["LicenseContent"];
        }

        /// <summary>Entries as name=value pairs joined by '&amp;', values escaped, dates as yyyy-MM-dd.</summary>
        internal static string Pack(IDictionary data) =>
            string.Join("&", data.Keys.Cast<string>().OrderBy(k => k).Select(k => k + "=" + Uri.EscapeDataString(
                data[k] is DateTime date ? date.ToString("yyyy-MM-dd") : Convert.ToString(data[k], CultureInfo.InvariantCulture))));

        /// <summary>
        /// Reverses Pack by splitting on '&amp;' and then on the first '=' of each pair, and
        /// unescaping the value: "Agency=42&amp;Name=Gold%20Plus" gives Agency "42" and Name "Gold
        /// Plus". Every value comes back as a string, and dates come back as yyyy-MM-dd text.
        /// packed must be non-empty and every pair must contain '=', or Substring throws.
        /// </summary>
        internal static Hashtable Unpack(string packed)
        {
            var data = new Hashtable();
            foreach (string pair in packed.Split('&'))
            {
                int at = pair.IndexOf('=');
                data[pair.Substring(0, at)] = Uri.UnescapeDataString(pair.Substring(at + 1));
            }
            return data;
        }
    }

    public class PurchasedLicenseCollection : BusinessCollection, IPurchasedLicenseCollection
    {
        public string LicenseType { get; set; } = "";

        /// <summary>The purchased licences of LicenseType, in place of any loaded before.</summary>
        public Result Load()
        {
            Items.Clear();
            // Replaces any earlier items. Rows come in key order, and each becomes a
            // PurchasedLicense sharing the collection's CurrentUser.
            foreach (DataRow row in GetProvider().Query("SELECT * FROM PurchasedLicense WHERE LicenseType = @p0 ORDER BY LicenseKey", LicenseType).Rows)
            {
                var license = new PurchasedLicense { CurrentUser = CurrentUser };
                license.Read(row);
                Items.Add(license);
            }
            // An empty type leaves the collection empty and returns NoDataFound rather than
            // throwing.
            return Items.Count == 0 ? Result.NoDataFound : Result.Success;
        }
    }
}
