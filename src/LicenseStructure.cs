/*
 * Builds, for the session user, a table from purchased licence key to licence name and bought
 * count, for either Server or User licences. List loads every purchased licence of the type and
 * decrypts and unpacks each LicenseContent. It keeps only the licences whose Agency entry equals
 * the user's agency key as text. Each call reloads from the database.
 */
using System.Collections;
using Welririx.Core.Encryption;
using Welririx.Core.Utilities;

namespace Welririx.Core.License
{
    public class LicenseStructure : ILicenseStructure
    {
        public string LicenseName { get; set; }
        public int NumberLicense { get; set; }
    }

    /// <summary>The session user's purchased licences: licence key to ILicenseStructure.</summary>
    public static class CurrentUserLicenses
    {
        public static Hashtable GetPurchasedServerLicListByID(this SessionUser user) => List(user, "Server");

        public static Hashtable GetUserLicList(this SessionUser user) => List(user, "User");

        /// <summary>The licences of the type whose decrypted content names the user's agency;
        /// NumberLicense is their Licnumber.</summary>
        static Hashtable List(SessionUser user, string type)
        {
            var list = new Hashtable();
            var licenses = new PurchasedLicenseCollection { CurrentUser = user, LicenseType = type };
            // When no licence of the type exists, the NoDataFound result is ignored and an empty
            // Hashtable comes back.
            licenses.Load();
            foreach (PurchasedLicense license in licenses)
            {
                Hashtable content = PurchasedLicense.Unpack(Encryptor.Decrypt(license.LicenseContent));
                // The comparison is on text: agency key 42 was packed as "42" and matches. A
                // licence with no Agency entry gives null and is skipped.
                if ((string)content["Agency"] == user.GetAgencyKey().ToString())
                {
                    // The table is keyed on the int LicenseKey, so lookups must use an int; a
                    // boxed long of the same value is not equal to it in a Hashtable.
                    list[license.LicenseKey] = new LicenseStructure
                    {
                        LicenseName = license.LicenseName,
                        NumberLicense = Converter.CastToInt(content["Licnumber"])
                    };
                }
            }
            return list;
        }
    }
}
