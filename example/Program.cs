// The console host: does the framework's part for the licence module from typed commands
// (see README.md), one a line, through the framework stand-in's AppHost.
using System;
using System.IO;
using System.Linq;
using Welririx.Core;
using Welririx.Core.License;
using Welririx.UI.Web;

static class Program
{
    /// <summary>The schema files that a new database gets, beside the program.</summary>
    static readonly string[] Schemas = { "License.sql", "AccessControl.sql" };

    /// <summary>Runs the commands of standard input on the database file (a new temporary one
    /// when none is given); exits 1 when a command could not be carried out.</summary>
    static int Main(string[] args)
    {
        string database = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        int exitCode = 0;
        using (var host = new AppHost(database, Schemas.Select(s => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, s)).ToArray()))
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#")) continue;
                Console.WriteLine("> " + line.Trim());
                try
                {
                    Result result = Run(host, words);
                    if (!result.IsSuccess) Console.WriteLine("  failed: " + result);
                }
                catch (Exception e)
                {
                    Console.WriteLine("  error: " + e.GetBaseException().Message);
                    exitCode = 1;
                }
                host.Messages.ForEach(m => Console.WriteLine("  message: " + m));
                host.Messages.Clear();
            }
        }
        return exitCode;
    }

    static Result Run(AppHost host, string[] w)
    {
        switch (w[0])
        {
            case "agency":
                host.User.AgencyKey = long.Parse(w[1]);
                return Result.Success;
            case "user":
                host.AddUser(int.Parse(w[1]), w[2], w[3], w[4], w[5], w[6], w[7]);
                return Result.Success;
            case "open":
                string type = w[1].Contains(".") ? w[1] : typeof(AddLicenseApplet).Namespace + "." + w[1];
                return host.Open(type, w.Skip(2).ToArray<object>());
            case "set":
                return host.Set(w[1], string.Join(" ", w.Skip(2)));
            case "select":
                host.Select(w[1], w.Skip(2).Select(int.Parse).ToArray());
                return Result.Success;
            case "edit":
                host.Edit(w[1], int.Parse(w[2]), w[3], string.Join(" ", w.Skip(4)));
                return Result.Success;
            case "delete":
                host.Delete(w[1], int.Parse(w[2]));
                return Result.Success;
            case "call":
                return host.Call(w[1], w.Skip(2).ToArray());
            case "show":
                Console.WriteLine(host.Show());
                return Result.Success;
            default:
                throw new ArgumentException("unknown command " + w[0]);
        }
    }
}
