// Stand-in of the application framework's core (Welririx.Core): results, the session user,
// conversions, encryption and local strings. A plain replacement, not the framework itself.
using System;
using System.Linq;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using Welririx.Core.Data;

namespace Welririx.Core
{
    /// <summary>Warning and Error are failures.</summary>
    public enum ResultSeverity { Success, Information, Warning, Error }

    public class Result
    {
        public static readonly Result Success = new Result(0, ResultSeverity.Success, "");
        public static readonly Result NoDataFound = new Result(1, ResultSeverity.Information, "No data found");
        public static readonly Result NoApplicableHandlerFound = new Result(2, ResultSeverity.Error, "No applicable handler found");

        public Result(long code, ResultSeverity severity, string message) : this(code, severity, message, null) { }

        public Result(long code, ResultSeverity severity, string message, Exception exception)
        {
            Code = code;
            Severity = severity;
            Message = message;
            Exception = exception;
        }

        public long Code { get; }
        public ResultSeverity Severity { get; }
        public string Message { get; }
        public Exception Exception { get; }
        public bool IsSuccess => Severity < ResultSeverity.Warning;

        /// <summary>Keeps the more severe of the two; on a tie, the first.</summary>
        public static Result operator +(Result a, Result b) => b.Severity > a.Severity ? b : a;

        public override string ToString() => Code + " " + Message + (Exception == null ? "" : " (" + Exception.Message + ")");
    }

    /// <summary>The signed-in user of a session.</summary>
    public class SessionUser
    {
        readonly DBProvider provider;

        public SessionUser(long agencyKey, DBProvider provider)
        {
            AgencyKey = agencyKey;
            this.provider = provider;
        }

        public long AgencyKey { get; set; }
        public long GetAgencyKey() => AgencyKey;
        public DBProvider GetProvider() => provider;
    }
}

namespace Welririx.Core.Utilities
{
    public static class Converter
    {
        public static string CastToString(object value) => value == null ? "" : Convert.ToString(value);

        /// <summary>0 when the value is no whole number.</summary>
        public static int CastToInt(object value) => int.TryParse(CastToString(value), out int i) ? i : 0;
    }
}

namespace Welririx.Core.Encryption
{
    /// <summary>Hands on to .NET's ProtectedData; the key is the machine's, none is written here.</summary>
    public static class Encryptor
    {
        public static string Encrypt(string text) =>
            Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser));

        public static string Decrypt(string cipher) =>
            Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(cipher), null, DataProtectionScope.CurrentUser));
    }
}

namespace Welririx.Core.ServerApplication
{
    /// <summary>Texts from the Strings.resx of the caller's assembly.</summary>
    public static class Strings
    {
        public static void LoadLocalString(ref string text, object applet, string key, params string[] args)
        {
            var assembly = applet.GetType().Assembly;
            string name = assembly.GetManifestResourceNames().First(n => n.EndsWith("Strings.resources"));
            var resources = new ResourceManager(name.Substring(0, name.Length - ".resources".Length), assembly);
            text = string.Format(resources.GetString(key), args);
        }

        public static string LoadLocalString(string key, object applet)
        {
            string text = "";
            LoadLocalString(ref text, applet, key);
            return text;
        }
    }
}
