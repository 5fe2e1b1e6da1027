/*
 * Declares the contracts of the licence module: a purchased licence whose values are kept in one
 * encrypted string, a server's share of a Server licence counted in processors, and a user's seat
 * on a User licence. Collections load these records by key or by owner. The server and user
 * records point at a purchased licence by its key. Each builds its own encrypted content with
 * getEncryptStr from names, counts and the agency key. ILicenseStructure is the read-only pair of
 * a licence's name and bought count that the session-user lists hand out.
 */
using System.Collections;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core.License
{
    /// <summary>A purchased licence; its values are kept encrypted in LicenseContent.</summary>
    public interface IPurchasedLicense : IBusinessObject
    {
        /// <summary>
        /// Database key of the licence; the server and user records store this value to refer to
        /// it.
        /// </summary>
        int LicenseKey { get; set; }
        string LicenseName { get; set; }
        string LicenseType { get; set; }
        /// <summary>
        /// Holds the packed, encrypted entries; its Agency entry decides which agency's lists
        /// include the licence.
        /// </summary>
        string LicenseContent { get; set; }
        Result LoadByKey();
        /// <summary>Loads by LicenseName and LicenseType.</summary>
        Result LoadByID();
        Result Add();
        Result Update();
        /// <summary>
        /// The status is the return value, and the encrypted string comes back through the ref
        /// argument.
        /// </summary>
        Result getEncryptStr(Hashtable data, ref string encrypted);
    }

    public interface IPurchasedLicenseCollection : IBusinessCollection
    {
        string LicenseType { get; set; }
        Result Load();
    }

    /// <summary>A server's share of a purchased Server licence.</summary>
    public interface IServerLicense : IBusinessObject
    {
        int ServerLicenseKey { get; set; }
        /// <summary>
        /// Despite its name, this holds the whole purchased licence object; only its LicenseKey is
        /// written to the server row.
        /// </summary>
        IPurchasedLicense LicenseKey { get; set; }
        string ServerName { get; set; }
        /// <summary>
        /// Processors of the licence that this server holds; the sum over all servers is the
        /// licence's used count.
        /// </summary>
        short ProcessorCount { get; set; }
        string EncryptedContent { get; set; }
        Result LoadByKey();
        Result Add();
        Result Update();
        Result Delete();
        string getEncryptStr(string serverName, int processorCount, string licenseName, long agencyKey);
        /// <summary>
        /// Checks the user's purchased Server licences and the processors already used before
        /// adding one processor for serverName.
        /// </summary>
        Result AddServerLicense(int licenseKey, string serverName, string licenseName, SessionUser user);
    }

    public interface IServerLicenseCollection : IBusinessCollection
    {
        string ServerName { get; set; }
        int LicenseKey { get; set; }
        /// <summary>Loads the licences of ServerName.</summary>
        Result LoadByID();
        /// <summary>Loads the servers of LicenseKey.</summary>
        Result Load();
        Result GetServerNames(DBProvider provider, ref ArrayList names);
        /// <summary>
        /// Writes the processor total of every server on licenseKey into used.
        /// </summary>
        Result GetNumberOfUsedLicense(DBProvider provider, int licenseKey, ref int used);
    }

    /// <summary>A user's seat on a purchased User licence.</summary>
    public interface IUserLicense : IBusinessObject
    {
        IAccessUser AccessUser { get; set; }
        IPurchasedLicense License { get; set; }
        string EncryptedContent { get; set; }
        Result LoadByKey();
        Result Add();
        Result Delete();
        string getEncryptStr(int userKey, string licenseName, long agencyKey);
    }

    public interface IUserLicenseCollection : IBusinessCollection
    {
        /// <summary>
        /// This is the key of the purchased licence whose seats Load reads, not a licence object.
        /// </summary>
        int License { get; set; }
        Result Load();
        int GetTotalCount();
        Result GetUsersList(DBProvider provider, int licenseKey, ref ArrayList userKeys);
    }

    public interface ILicenseStructure
    {
        string LicenseName { get; }
        /// <summary>
        /// Seats or processors bought, taken from the licence's decrypted Licnumber entry.
        /// </summary>
        int NumberLicense { get; }
    }
}
