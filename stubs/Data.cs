// Stand-in of the application framework's data layer (Welririx.Core.Data): one SQLite
// connection through Mono.Data.Sqlite, parameterised commands and one transaction at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;

namespace Welririx.Core.Data
{
    public enum ComparisonOperator { EqualTo, NotIn }

    public class DBProvider : IDisposable
    {
        readonly SqliteConnection connection;
        SqliteTransaction transaction;

        /// <summary>Opens the file; a new one first gets each schema script.</summary>
        public DBProvider(string file, params string[] schemaFiles)
        {
            bool isNew = !File.Exists(file);
            connection = new SqliteConnection("Data Source=" + file);
            connection.Open();
            if (isNew)
            {
                foreach (string schema in schemaFiles)
                {
                    Execute(File.ReadAllText(schema));
                }
            }
        }

        SqliteCommand Command(string sql, object[] args)
        {
            var command = new SqliteCommand(sql, connection, transaction);
            for (int i = 0; i < args.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            }
            return command;
        }

        /// <summary>Runs sql whose values are @p0, @p1, … and gives the rows changed.</summary>
        public int Execute(string sql, params object[] args)
        {
            using (var command = Command(sql, args)) return command.ExecuteNonQuery();
        }

        public object Scalar(string sql, params object[] args)
        {
            using (var command = Command(sql, args)) return command.ExecuteScalar();
        }

        public DataTable Query(string sql, params object[] args)
        {
            var table = new DataTable();
            using (var command = Command(sql, args))
            using (var reader = command.ExecuteReader()) table.Load(reader);
            return table;
        }

        public long LastInsertKey() => (long)Scalar("SELECT last_insert_rowid()");

        public Result BeginTransaction()
        {
            if (transaction != null)
                return new Result(10, ResultSeverity.Error, "A transaction is already open");
            transaction = connection.BeginTransaction();
            return Result.Success;
        }

        public Result CommitTransaction() => EndTransaction(true);

        public Result RollBackTransaction() => EndTransaction(false);

        Result EndTransaction(bool commit)
        {
            if (transaction == null)
                return new Result(11, ResultSeverity.Error, "No transaction is open");
            if (commit) transaction.Commit(); else transaction.Rollback();
            transaction.Dispose();
            transaction = null;
            return Result.Success;
        }

        public void Dispose() => connection.Dispose();
    }

    /// <summary>A where-clause part: Table.Column IN or NOT IN the given values.</summary>
    public class IDOperativeByCommonID
    {
        public IDOperativeByCommonID(string module, string field, ComparisonOperator op, ArrayList values)
        {
            Field = field;
            Operator = op;
            Values = values;
        }

        public string Field { get; }
        public ComparisonOperator Operator { get; }
        public ArrayList Values { get; }
    }

    public class DBOperativeCollection : List<IDOperativeByCommonID> { }
}
