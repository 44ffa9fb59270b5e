// Stand-in for Windows Installer's database API (see Session.cs): reads a real MSI's table by handing on
// to msitools (`msiinfo export`). Only queries of the form SELECT columns FROM table [WHERE column=?].
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum DatabaseOpenMode
    {
        ReadOnly = 0
    }

    /// <summary>
    /// An MSI file opened for reading
    /// </summary>
    public class Database : IDisposable
    {
        private readonly string filePath;

        public Database(string filePath, DatabaseOpenMode mode)
        {
            if (!System.IO.File.Exists(filePath))
            {
                throw new System.IO.FileNotFoundException("MSI file not found", filePath);
            }
            this.filePath = filePath;
        }

        public View OpenView(string sql)
        {
            Match query = Regex.Match(sql, @"^\s*SELECT\s+(.+?)\s+FROM\s+`?(\w+)`?(?:\s+WHERE\s+`?(\w+)`?\s*=\s*\?)?\s*$", RegexOptions.IgnoreCase);
            if (!query.Success)
            {
                throw new NotSupportedException(sql);
            }
            string[] columns = query.Groups[1].Value.Split(',').Select(x => x.Trim(' ', '`')).ToArray();
            return new View(ExportTable(query.Groups[2].Value), columns, query.Groups[3].Success ? query.Groups[3].Value : null);
        }

        /// <summary>
        /// The table as msiinfo exports it: column names, column types, table name, then a line a row
        /// </summary>
        private List<string[]> ExportTable(string table)
        {
            var startInfo = new ProcessStartInfo("msiinfo", $"export \"{filePath}\" {table}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process msiinfo = Process.Start(startInfo))
            {
                string output = msiinfo.StandardOutput.ReadToEnd();
                msiinfo.WaitForExit();
                if (msiinfo.ExitCode != 0)
                {
                    throw new InvalidOperationException($"msiinfo could not export table {table} of {filePath}");
                }
                return output.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                             .Select(line => line.Split('\t')).ToList();
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A query on one table of the database
    /// </summary>
    public class View
    {
        private readonly List<string[]> table;
        private readonly int[] columns;
        private readonly int whereColumn;
        private IEnumerator<string[]> rows;

        internal View(List<string[]> table, string[] columns, string whereColumn)
        {
            this.table = table;
            this.columns = columns.Select(ColumnIndex).ToArray();
            this.whereColumn = whereColumn == null ? -1 : ColumnIndex(whereColumn);
        }

        private int ColumnIndex(string name)
        {
            int index = Array.IndexOf(table[0], name);
            if (index < 0)
            {
                throw new ArgumentException($"No column {name} in table {table[2][0]}");
            }
            return index;
        }

        public void Execute(Record parameters)
        {
            string value = parameters?.GetString(1);
            rows = table.Skip(3).Where(row => whereColumn < 0 || row[whereColumn] == value).GetEnumerator();
        }

        /// <summary>
        /// The next row, null after the last
        /// </summary>
        public Record Fetch()
        {
            return rows.MoveNext() ? new Record(columns.Select(x => (object)rows.Current[x]).ToArray()) : null;
        }
    }

    /// <summary>
    /// A record of fields numbered from 1
    /// </summary>
    public class Record
    {
        private readonly object[] fields;

        public Record(int fieldCount)
        {
            fields = new object[fieldCount + 1];
        }

        public Record(params object[] fields)
        {
            this.fields = new object[] { null }.Concat(fields).ToArray();
        }

        public object this[int field]
        {
            get { return fields[field]; }
            set { fields[field] = value; }
        }

        public string GetString(int field)
        {
            return fields[field]?.ToString() ?? "";
        }
    }
}
