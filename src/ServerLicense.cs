/*
 * Stores each server's share of a purchased Server licence in table ServerLicense, counting shares
 * in processors. AddServerLicense grants a share: it looks up the Server licences bought by the
 * user's agency and sums the processors already held on the licence by all servers. Only then does
 * it insert a one-processor row inside a transaction. The collection loads rows by server or by
 * licence, and it gives the used-processor total that AddServerLicense compares with the bought
 * Licnumber. A row's encrypted content packs the server, processor count, licence name and agency
 * with the Pack of purchased licences.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Encryption;
using Welririx.Core.ServerApplication;

namespace Welririx.Core.License
{
    public class ServerLicense : BusinessObject, IServerLicense
    {
        /// <summary>
        /// Result codes from AddServerLicense: the first when the user's agency did not buy the
        /// licence, the second when all its processors are taken.
        /// </summary>
        public const long NoLicenseAvailable = 3012002;
        public const long EnoughServerLicense = 3012006;

        /// <summary>
        /// Created on the first read of LicenseKey, so that property never returns null. Clear
        /// resets it to null, so the next read makes a fresh, empty licence.
        /// </summary>
        IPurchasedLicense license;

        public int ServerLicenseKey { get; set; }
        public string ServerName { get; set; } = "";
        public short ProcessorCount { get; set; }
        public string EncryptedContent { get; set; } = "";

        public IPurchasedLicense LicenseKey
        {
            get => license ?? (license = new PurchasedLicense { CurrentUser = CurrentUser });
            set => license = value;
        }

        public override void Clear()
        {
            ServerLicenseKey = 0;
            license = null;
            ServerName = "";
            ProcessorCount = 0;
            EncryptedContent = "";
        }

        public Result LoadByKey()
        {
            DataTable rows = GetProvider().Query("SELECT * FROM ServerLicense WHERE ServerLicenseKey = @p0", ServerLicenseKey);
            if (rows.Rows.Count == 0) return Result.NoDataFound;
            Read(rows.Rows[0]);
            return Result.Success;
        }

        internal void Read(DataRow row)
        {
            ServerLicenseKey = Convert.ToInt32(row["ServerLicenseKey"]);
            // Only the key of the purchased licence is set; its name, type and content stay empty
            // unless LoadByKey is called on it.
            LicenseKey = new PurchasedLicense { CurrentUser = CurrentUser, LicenseKey = Convert.ToInt32(row["LicenseKey"]) };
            ServerName = (string)row["ServerName"];
            ProcessorCount = Convert.ToInt16(row["ProcessorCount"]);
            EncryptedContent = (string)row["EncryptedContent"];
        }

        public Result Add()
        {
            // Stores LicenseKey.LicenseKey, so the licence object must carry the right key before
            // Add; the lazily created default carries 0.
            GetProvider().Execute("INSERT INTO ServerLicense (LicenseKey, ServerName, ProcessorCount, EncryptedContent) VALUES (@p0, @p1, @p2, @p3)",
                LicenseKey.LicenseKey, ServerName, ProcessorCount, EncryptedContent);
            ServerLicenseKey = (int)GetProvider().LastInsertKey();
            return Result.Success;
        }

        public Result Update()
        {
            GetProvider().Execute("UPDATE ServerLicense SET LicenseKey = @p0, ServerName = @p1, ProcessorCount = @p2, EncryptedContent = @p3 WHERE ServerLicenseKey = @p4",
                LicenseKey.LicenseKey, ServerName, ProcessorCount, EncryptedContent, ServerLicenseKey);
            return Result.Success;
        }

        public Result Delete()
        {
            // Deletes by ServerLicenseKey only; a key that matches no row leaves the table
            // unchanged and still returns Success.
            GetProvider().Execute("DELETE FROM ServerLicense WHERE ServerLicenseKey = @p0", ServerLicenseKey);
            return Result.Success;
        }

        /// <summary>
        /// Pack sorts the keys alphabetically (Agency, Name, Processors, Server), and
        /// processorCount is written as invariant-culture digits.
        /// </summary>
        public string getEncryptStr(string serverName, int processorCount, string licenseName, long agencyKey) =>
            Encryptor.Encrypt(PurchasedLicense.Pack(new Hashtable
            {
                { "Server", serverName }, { "Processors", processorCount }, { "Name", licenseName }, { "Agency", agencyKey }
            }));

        /// <summary>Gives the server one processor of the licence, when the user's agency bought
        /// it (else NoLicenseAvailable) and its processors are not all used (else EnoughServerLicense).</summary>
        public Result AddServerLicense(int licenseKey, string serverName, string licenseName, SessionUser user)
        {
            // The table's keys are ints, matching the int licenseKey. A licence bought by another
            // agency is absent and gives NoLicenseAvailable.
            Hashtable purchased = user.GetPurchasedServerLicListByID();
            if (!purchased.ContainsKey(licenseKey))
                return new Result(NoLicenseAvailable, ResultSeverity.Error, Strings.LoadLocalString("NoLicenseAvailable", this));
            int used = 0;
            // The used count sums the processors of every server on this licence, read through the
            // user's provider.
            Result result = new ServerLicenseCollection { CurrentUser = user }.GetNumberOfUsedLicense(user.GetProvider(), licenseKey, ref used);
            if (!result.IsSuccess) return result;
            // With a Licnumber of 4 and 3 processors used, 3 + 1 = 4 passes. With 4 used, 5 > 4
            // returns EnoughServerLicense.
            if (used + 1 > ((ILicenseStructure)purchased[licenseKey]).NumberLicense)
                return new Result(EnoughServerLicense, ResultSeverity.Error, Strings.LoadLocalString("EnoughServerLicense", this));

            // Replaces any licence object held before; the name feeds only the encrypted content,
            // while the row stores the key.
            LicenseKey = new PurchasedLicense { CurrentUser = user, LicenseKey = licenseKey, LicenseName = licenseName };
            ServerName = serverName;
            // Each call grants exactly one processor.
            ProcessorCount = 1;
            EncryptedContent = getEncryptStr(serverName, ProcessorCount, licenseName, user.GetAgencyKey());
            result = BeginTransaction();
            // A failed BeginTransaction is returned as it is, and nothing is inserted.
            if (!result.IsSuccess) return result;
            try
            {
                // The results of Add and the commit are combined with +. If either throws, the
                // transaction is rolled back and the exception is rethrown.
                return Add() + CommitTransaction();
            }
            catch
            {
                RollBackTransaction();
                throw;
            }
        }
    }

    public class ServerLicenseCollection : BusinessCollection, IServerLicenseCollection
    {
        public string ServerName { get; set; } = "";
        public int LicenseKey { get; set; }

        public Result LoadByID() => Fill("ServerName", ServerName);

        public Result Load() => Fill("LicenseKey", LicenseKey);

        /// <summary>
        /// The column name is joined into the SQL text and only the value is a parameter, so
        /// callers pass only the fixed names used by LoadByID and Load.
        /// </summary>
        Result Fill(string column, object value)
        {
            Items.Clear();
            foreach (DataRow row in GetProvider().Query("SELECT * FROM ServerLicense WHERE " + column + " = @p0 ORDER BY ServerLicenseKey", value).Rows)
            {
                var license = new ServerLicense { CurrentUser = CurrentUser };
                license.Read(row);
                Items.Add(license);
            }
            return Items.Count == 0 ? Result.NoDataFound : Result.Success;
        }

        /// <summary>The distinct server names, sorted.</summary>
        public Result GetServerNames(DBProvider provider, ref ArrayList names)
        {
            // Uses the given provider rather than the collection's own and leaves Items untouched;
            // the names are the raw column values.
            names = new ArrayList(provider.Query("SELECT DISTINCT ServerName FROM ServerLicense ORDER BY ServerName")
                .Rows.Cast<DataRow>().Select(r => r[0]).ToArray());
            return Result.Success;
        }

        /// <summary>The processors that all servers hold of the licence.</summary>
        public Result GetNumberOfUsedLicense(DBProvider provider, int licenseKey, ref int used)
        {
            // COALESCE makes a licence with no rows give 0 instead of a NULL sum.
            used = Convert.ToInt32(provider.Scalar("SELECT COALESCE(SUM(ProcessorCount), 0) FROM ServerLicense WHERE LicenseKey = @p0", licenseKey));
            return Result.Success;
        }
    }
}
