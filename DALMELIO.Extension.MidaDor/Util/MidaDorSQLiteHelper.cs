using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using DALMELIO.Core.Util;
using Microsoft.Data.Sqlite;

namespace DALMELIO.Extension.MidaDor.Util
{
    /// <summary>
    /// Builds a SQLite file from an XML cost file: one table per element path from the root (for
    /// example 'GCZJWJ/GCZJZC/DXGC'), one row per element with its attributes as columns beside
    /// ID, PID (the parent's ID), Key and __Select, then runs SQLiteHelper.PostConverXml2DB.
    /// </summary>
    public static class MidaDorSQLiteHelper
    {
        private static readonly string[] FixedColumns = { "ID", "PID", "Key", "__Select" };

        public static bool CreateSQLiteDataBase(string dbFile, string xmlFile, ref string msg)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(xmlFile);
                var tables = new Dictionary<string, List<XmlElement>>();
                Collect(doc.DocumentElement, doc.DocumentElement.Name, tables);

                if (File.Exists(dbFile))
                {
                    File.Delete(dbFile);
                }
                var ids = new Dictionary<XmlElement, long>();
                using (var connection = new SqliteConnection("Data Source=" + dbFile))
                {
                    connection.Open();
                    using (var transaction = connection.BeginTransaction())
                    {
                        foreach (var table in tables)
                        {
                            var columns = table.Value.SelectMany(e => e.Attributes.Cast<XmlAttribute>().Select(a => a.Name))
                                .Where(n => !FixedColumns.Contains(n, StringComparer.OrdinalIgnoreCase))
                                .Distinct().ToList();
                            Execute(connection, transaction, $"create table {Quote(table.Key)} (ID integer primary key, PID integer, Key text, __Select text"
                                + string.Concat(columns.Select(c => ", " + Quote(c))) + ")");
                            string insert = $"insert into {Quote(table.Key)} (PID, Key, __Select" + string.Concat(columns.Select(c => ", " + Quote(c)))
                                + ") values ($PID, $Key, $Select" + string.Concat(columns.Select((c, i) => ", $p" + i)) + "); select last_insert_rowid();";
                            foreach (XmlElement element in table.Value)
                            {
                                using (var command = new SqliteCommand(insert, connection, transaction))
                                {
                                    XmlElement parent = element.ParentNode as XmlElement;
                                    command.Parameters.AddWithValue("$PID", parent != null && ids.ContainsKey(parent) ? (object)ids[parent] : -1);
                                    command.Parameters.AddWithValue("$Key", element.HasAttribute("Key") ? element.GetAttribute("Key") : Guid.NewGuid().ToString());
                                    command.Parameters.AddWithValue("$Select", element.HasAttribute("__Select") ? element.GetAttribute("__Select") : "0");
                                    for (int i = 0; i < columns.Count; i++)
                                    {
                                        command.Parameters.AddWithValue("$p" + i, element.HasAttribute(columns[i]) ? (object)element.GetAttribute(columns[i]) : DBNull.Value);
                                    }
                                    ids[element] = (long)command.ExecuteScalar();
                                }
                            }
                        }
                        transaction.Commit();
                    }
                }
                SqliteConnection.ClearAllPools();
                SQLiteHelper.PostConverXml2DB?.Invoke(dbFile);
                return true;
            }
            catch (Exception ex)
            {
                msg = "Error: 生成数据库失败！" + ex.Message;
                return false;
            }
        }

        /// <summary>Parents come before their children, so a child's PID is known when it is written.</summary>
        private static void Collect(XmlElement element, string path, Dictionary<string, List<XmlElement>> tables)
        {
            if (!tables.ContainsKey(path))
            {
                tables[path] = new List<XmlElement>();
            }
            tables[path].Add(element);
            foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
            {
                Collect(child, path + "/" + child.Name, tables);
            }
        }

        private static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        private static void Execute(SqliteConnection connection, SqliteTransaction transaction, string sql)
        {
            using (var command = new SqliteCommand(sql, connection, transaction))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}
