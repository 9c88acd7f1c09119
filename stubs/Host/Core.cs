// Stand-in for the host bid tool's core (DALMELIO.Core): the solution service, logging, messages
// and the conversions the plug-in calls. Only the members the plug-in uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace DALMELIO.Core
{
    public enum SlnEnum
    {
        招标文件制作,
        投标文件制作
    }

    /// <summary>A bookmark of the document outline; page is 1-based.</summary>
    public class Outline
    {
        public int page;
    }

    public static class GEB7Logger
    {
        public static void Info(string msg) => Console.Error.WriteLine("INFO  " + msg);
        public static void Error(string msg) => Console.Error.WriteLine("ERROR " + msg);
        public static void Error(string msg, Exception ex) => Error(msg + " " + ex);
    }

    public static class TypeExtension
    {
        public static string ToSafeString(this object o) => o == null ? string.Empty : o.ToString();

        public static bool IsNullOrEmpty(this string s) => string.IsNullOrEmpty(s);

        public static bool ToBoolean(this string s) => Convert.ToBoolean(s);

        public static bool ToSafeBoolean(this object o, bool defaultValue = false)
            => bool.TryParse(o.ToSafeString().Trim(), out bool b) ? b : defaultValue;

        public static int ToSafeInt(this object o, int defaultValue = 0)
            => int.TryParse(o.ToSafeString().Trim(), out int i) ? i : defaultValue;

        public static string GetSafeAttributeValue(this XmlNode node, string name)
            => node?.Attributes?[name]?.Value ?? string.Empty;

        /// <summary>The attribute name of the node, else the Value of its child element name, else "".</summary>
        public static string GetValue(this XmlNode node, string name)
        {
            if (node?.Attributes?[name] != null)
            {
                return node.Attributes[name].Value;
            }
            return node?.SelectSingleNode(name).GetSafeAttributeValue("Value") ?? string.Empty;
        }
    }
}

namespace DALMELIO.Core.GEB7ServiceManager
{
    /// <summary>An open solution: its folder and its data file, loaded once and shared.</summary>
    public class Sln
    {
        private XmlDocument data;

        public Sln(string wordDir)
        {
            WordDir = wordDir;
        }

        public string WordDir { get; private set; }

        public string GetDataPath() => Path.Combine(WordDir, "GEFile", "Data.xml");

        public XmlDocument Data
        {
            get
            {
                if (data == null)
                {
                    data = new XmlDocument();
                    data.Load(GetDataPath());
                }
                return data;
            }
        }

        public void SaveData() => Data.Save(GetDataPath());

        internal void Reload() => data = null;
    }

    public static class SlnService
    {
        public static Sln CurrentSln { get; set; } = new Sln(null);

        public static SlnEnum SlnType { get; set; }

        public static event EventHandler SyncDataXmlHanlder;

        public static void SaveSln()
        {
            SyncDataXmlHanlder?.Invoke(CurrentSln, EventArgs.Empty);
            CurrentSln.SaveData();
        }
    }

    public static class WorkBenchService
    {
        public static object ActiveWorkbenchPad { get; set; }

        public static Dictionary<string, object> Cache { get; } = new Dictionary<string, object>();

        /// <summary>Reloads the solution data from disk; the cached pads are built again on next use.</summary>
        public static void Load()
        {
            SlnService.CurrentSln.Reload();
            Cache.Clear();
            ActiveWorkbenchPad = null;
        }
    }
}

namespace DALMELIO.Core.Controls.MessageBox
{
    /// <summary>Messages go to the console; a question reads its answer from standard input (y = yes, anything else or none = no).</summary>
    public static class MessageInfo
    {
        public static void ShowFailInfo(string msg) => Console.WriteLine("[失败] " + msg);
        public static void Fail(string msg) => ShowFailInfo(msg);
        public static void ShowWarningInfo(string msg) => Console.WriteLine("[警告] " + msg);
        public static void Warning(string msg) => ShowWarningInfo(msg);

        public static void Question(string msg, Action yes, Action no = null)
        {
            Console.WriteLine("[询问] " + msg + " (y/N)");
            string answer = Console.In.ReadLine();
            if (answer != null && answer.Trim().StartsWith("y", StringComparison.OrdinalIgnoreCase))
            {
                yes?.Invoke();
            }
            else
            {
                no?.Invoke();
            }
        }
    }
}
