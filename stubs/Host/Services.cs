// Stand-in for the host's services the plug-in registers with or calls: commands, documents,
// security, SQLite, files, COM registration, the shell and web services.
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Web.Services.Description;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using DALMELIO.Core.Documents;
using DALMELIO.Core.ViewModels;
using Microsoft.CSharp;
using Microsoft.Data.Sqlite;
using Microsoft.Win32;

namespace DALMELIO.Core.Command
{
    public abstract class CommonCommand
    {
        public abstract void Run();
    }

    public abstract class BusinessCommand
    {
        public abstract bool Excute(object[] args);
    }
}

namespace DALMELIO.Core.Commanding
{
    public class RelayCommand : ICommand
    {
        public delegate void Action(object sender);

        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute == null || canExecute();

        public void Execute(object parameter) => execute(parameter);
    }
}

namespace DALMELIO.Core.Documents
{
    public enum DocType
    {
        PDF = 4
    }

    public enum ViewerState
    {
    }

    public class Options
    {
        public string FileName { get; set; }
        public bool ReadOnly { get; set; }
    }

    public interface IDocumentHandler
    {
        bool ChangeViewerState(ViewerState state);
        bool Close();
        UserControl GetViewer();
        bool GoTo(object dest);
        bool GoToPage(int page);
        bool Load(Options opt);
        bool Print();
        bool ReLoad();
        bool Save();
        bool SaveAs(string dest);
        int GetSealCount();
    }

    public interface IDocumentHandleProvider
    {
        IDocumentHandler CreateHandler();
    }
}

namespace DALMELIO.Core.Security
{
    public interface ISecurityHandler
    {
        bool Execute(ref string msg);
        bool Decrypt(string inEncFile, string outZipFile, string caInfoXMLFile, ref string message);
        string GetCAName(string issuer, string keyUsage);
        string GetCertExtensionByOid();
        bool VerifySign(string file, string key);
        bool VerifySign(string verifyFile, string caInfoXMLFile, ref string message);
    }

    public interface ISecurityHandleProvider
    {
        ISecurityHandler CreateHandler(XmlNode config, BaseDataModel model, string dir);
        ISecurityHandler CreateHandler();
    }

    public static class SecurityHelper
    {
        public static ISecurityHandleProvider Provider { get; private set; }

        public static void SetProvider(ISecurityHandleProvider provider) => Provider = provider;
    }
}

namespace DALMELIO.Core.Util
{
    /// <summary>Document providers per type, and the documents opened through them.</summary>
    public static class DocumentHelper
    {
        private static readonly Dictionary<DocType, IDocumentHandleProvider> providers = new Dictionary<DocType, IDocumentHandleProvider>();
        private static readonly Dictionary<string, IDocumentHandler> opened = new Dictionary<string, IDocumentHandler>(StringComparer.OrdinalIgnoreCase);

        public static void AddProvider(DocType type, IDocumentHandleProvider provider) => providers[type] = provider;

        public static void RemoveProvider(DocType type) => providers.Remove(type);

        /// <summary>Opens the file with its type's provider; a failing provider is logged and gives null.</summary>
        public static IDocumentHandler OpenFile(string file, Options opt)
        {
            try
            {
                if (!Enum.TryParse(Path.GetExtension(file).TrimStart('.'), true, out DocType type) || !providers.ContainsKey(type))
                {
                    return null;
                }
                IDocumentHandler handler = providers[type].CreateHandler();
                handler.Load(opt ?? new Options { FileName = file });
                opened[file] = handler;
                return handler;
            }
            catch (Exception ex)
            {
                GEB7Logger.Error("打开文档失败：" + file, ex);
                return null;
            }
        }

        public static void CloseFile(string file)
        {
            if (opened.TryGetValue(file, out var handler))
            {
                handler.Close();
                opened.Remove(file);
            }
        }
    }

    public static class FileHelper
    {
        /// <summary>The file's MD5 as lower-case hex, or as Base64.</summary>
        public static string GetMD5HashFromFile(string file, bool hex)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(file))
            {
                byte[] hash = md5.ComputeHash(stream);
                return hex ? BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant() : Convert.ToBase64String(hash);
            }
        }
    }

    public static class SQLiteHelper
    {
        /// <summary>Runs after the XML data has been written to a SQLite file; the argument is that file.</summary>
        public static Action<string> PostConverXml2DB;

        public static int ExecuteQuery(string dbFile, string sql)
        {
            using (var connection = new SqliteConnection("Data Source=" + dbFile))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    return command.ExecuteNonQuery();
                }
            }
        }
    }

    public static class COMHelper
    {
        public static bool IsRegistered(string clsid)
        {
            using (var key = Registry.ClassesRoot.OpenSubKey(@"CLSID\{" + clsid.Trim('{', '}') + "}"))
            {
                return key != null;
            }
        }
    }

    public static class WSHelper
    {
        /// <summary>Builds a SOAP client from the service's WSDL and calls methodName on class className.</summary>
        public static object InvokeWebService(string url, string className, string methodName, object[] args)
        {
            var importer = new ServiceDescriptionImporter { ProtocolName = "Soap", Style = ServiceDescriptionImportStyle.Client };
            using (var client = new WebClient())
            using (var wsdl = client.OpenRead(url + "?WSDL"))
            {
                importer.AddServiceDescription(ServiceDescription.Read(wsdl), null, null);
            }
            var ns = new CodeNamespace("DALMELIO.WebService");
            var unit = new CodeCompileUnit();
            unit.Namespaces.Add(ns);
            importer.Import(ns, unit);
            var parameters = new CompilerParameters(new[] { "System.dll", "System.Xml.dll", "System.Web.Services.dll", "System.Data.dll" }) { GenerateInMemory = true };
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromDom(parameters, unit);
            if (results.Errors.HasErrors)
            {
                throw new InvalidOperationException("WSDL 代理编译失败：" + results.Errors[0].ErrorText);
            }
            Type type = results.CompiledAssembly.GetType(ns.Name + "." + className, true, true);
            object service = Activator.CreateInstance(type);
            return type.GetMethod(methodName).Invoke(service, args);
        }
    }
}

namespace DALMELIO.Core.WinAPI
{
    public static class Shell32
    {
        public enum ShowWindowCommands
        {
            Hide = 0,
            Normal = 1
        }

        /// <summary>Starts file with the given parameters; a value above 32 means it started.</summary>
        public static IntPtr ShellExecute(IntPtr hwnd, string operation, string file, string parameters, string directory, ShowWindowCommands show)
        {
            try
            {
                // The hwnd, operation and show arguments are ignored, and the file is started
                // directly without the shell. The result is a fixed 33 on success or 2 on any
                // failure. The Win32 ShellExecute, by contrast, opens files through their shell
                // associations and verbs and returns its actual result code.
                var info = new ProcessStartInfo(file, parameters) { UseShellExecute = false, WorkingDirectory = directory ?? "" };
                Process.Start(info);
                return new IntPtr(33);
            }
            catch (Exception ex)
            {
                GEB7Logger.Error("ShellExecute " + file, ex);
                return new IntPtr(2);
            }
        }
    }
}

namespace DALMELIO.Template.WorkPad
{
    /// <summary>The host's chapter view: the template chapter at templatePath shown over the data at dataPath.</summary>
    public class CommonViewer
    {
        public CommonViewer(string templatePath, string dataPath, string title)
        {
            TemplatePath = templatePath;
            DataPath = dataPath;
            Title = title;
        }

        public string TemplatePath { get; }
        public string DataPath { get; }
        public string Title { get; }
        public DataModel Data => new DataModel(DataPath);
    }
}
