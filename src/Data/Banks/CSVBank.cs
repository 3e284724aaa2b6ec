using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace PageTurnEditor.Data.Banks
{
    /// <summary>
    /// One bank: the rows of one CSV file in the project folder. The first row names the columns,
    /// which are the row class's public fields; a column the file lacks keeps the field's default,
    /// and a file that is absent is an empty bank.
    /// </summary>
    public class CSVBank<T> where T : BankRow, new()
    {
        // The row's own id and active come first, then the row class's fields in declaration order.
        static readonly FieldInfo[] Fields = typeof(T).GetFields().OrderBy(f => f.DeclaringType != typeof(BankRow)).ToArray();

        readonly string path;
        readonly List<T> rows = new List<T>();
        bool dirty;

        public CSVBank(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string[] lines = File.ReadAllLines(path);
            if (lines.Length == 0) return;
            FieldInfo[] columns = SplitLine(lines[0]).Select(name => typeof(T).GetField(name.Trim())).ToArray();
            foreach (string line in lines.Skip(1))
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                var row = new T();
                List<string> cells = SplitLine(line);
                for (int i = 0; i < columns.Length && i < cells.Count; i++)
                {
                    if (columns[i] == null || cells[i] == "") continue;
                    Type type = Nullable.GetUnderlyingType(columns[i].FieldType) ?? columns[i].FieldType;
                    columns[i].SetValue(row, Convert.ChangeType(cells[i], type, CultureInfo.InvariantCulture));
                }
                rows.Add(row);
            }
        }

        /// <summary>The row with this id, active or not, or null.</summary>
        public T Get(string id) => rows.FirstOrDefault(r => r.id == id);

        /// <summary>The active rows in file order.</summary>
        public List<T> GetActive() => rows.Where(r => r.active).ToList();

        /// <summary>The rows, active or not, whose parent_id is this id.</summary>
        public List<T> GetByParent(string parentId)
        {
            FieldInfo parent = typeof(T).GetField("parent_id");
            return rows.Where(r => (string)parent.GetValue(r) == parentId).ToList();
        }

        /// <summary>Replaces the row with the same id, or adds it at the end.</summary>
        public void Update(T row)
        {
            int i = rows.FindIndex(r => r.id == row.id);
            if (i >= 0) rows[i] = row;
            else rows.Add(row);
            dirty = true;
        }

        public void Deactivate(string id)
        {
            T row = Get(id);
            if (row == null) return;
            row.active = false;
            dirty = true;
        }

        /// <summary>Writes the file back if a row was updated or deactivated since the last save.</summary>
        public void Save()
        {
            if (!dirty) return;
            var sb = new StringBuilder();
            sb.Append(string.Join(",", Fields.Select(f => f.Name))).Append('\n');
            foreach (T row in rows)
                sb.Append(string.Join(",", Fields.Select(f => Quote(Format(f.GetValue(row)))))).Append('\n');
            File.WriteAllText(path, sb.ToString());
            dirty = false;
        }

        static string Format(object value)
        {
            if (value is bool b) return b ? "true" : "false";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        static string Quote(string s) => s.IndexOfAny(new[] { ',', '"' }) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"";

        /// <summary>Splits one line into cells; a quoted cell may hold commas and doubled quotes.</summary>
        static List<string> SplitLine(string line)
        {
            var cells = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted && c == '"' && i + 1 < line.Length && line[i + 1] == '"') { cell.Append('"'); i++; }
                else if (c == '"') quoted = !quoted;
                else if (c == ',' && !quoted) { cells.Add(cell.ToString()); cell.Clear(); }
                else cell.Append(c);
            }
            cells.Add(cell.ToString());
            return cells;
        }
    }
}
