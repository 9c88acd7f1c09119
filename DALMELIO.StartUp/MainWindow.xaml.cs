/*
 * Turns the command-line arguments into an executable path, starts that program, and closes the
 * window. The first argument is a mode: z, t, v, or tender, bidder, viewer. When a second argument
 * names a ZIP file, ReadComment reads its archive comment and IsDALMELIO_8 tests it to choose
 * between the 7.8 generation, reached through DALMELIO.Launcher.exe, and the older per-mode
 * executables. The install folder comes from the Location value under a per-user registry key
 * picked by mode and generation. If no path results, the window stays open.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace DALMELIO.StartUp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Signature of the ZIP end-of-central-directory record, compared against four bytes read
        /// little-endian.
        /// </summary>
        private const UInt32 EndOfCentralDirectorySignature = 0x06054b50;

        public MainWindow()
        {
            
            InitializeComponent();
            try
            {

                string[] args;
                // A null or empty result means no usable target, and the window then stays open
                // without launching anything.
                string appPath = LoadApps(out args);
              
                if (!string.IsNullOrEmpty(appPath))
                {
                    Process p = new Process();
                    p.StartInfo.FileName = appPath;
                    // Each argument is quoted and preceded by a space, so tender and a b.zip
                    // become a leading space, "tender", a space, "a b.zip", which keeps paths with
                    // spaces intact.
                    for (int i = 0; i < args.Length; i++)
                    {
                        p.StartInfo.Arguments += string.Format(@" ""{0}""", args[i]);
                    }
                    p.Start();
                    // The window closes only after a successful start; an exception, such as an
                    // unreadable ZIP file or a failed process start, reaches the catch and is
                    // shown instead.
                    Close();
                }
            }
            catch (Exception e) {
                MessageBox.Show(e.Message);
            }
        }

        private string LoadApps(out string[] args)
        {
            string appPath = string.Empty;
            args = null;
            bool createIn = false;
            if (LauncherArgs.Args != null && LauncherArgs.Args.Length >= 1 && !string.IsNullOrEmpty(LauncherArgs.Args[0]))
            {

                string mode = LauncherArgs.Args[0].ToLower();
                // Short modes default to the older executables and long names to the launcher, but
                // this holds only when no file argument follows.
                if (mode == "z" || mode == "t" || mode == "v" )
                {
                    createIn = false;
                }
                else if (mode == "tender" || mode == "bidder" || mode == "viewer" )
                {
                    createIn = true;
                }
               
                // With a file argument, the archive comment alone decides: a 7.8 creation version
                // selects the launcher, and anything else selects the older executables, whatever
                // form the mode has. ReadComment throws if the file cannot be opened, which aborts
                // the lookup.
                if (LauncherArgs.Args.Length > 1 )
                {

                    string comment = ReadComment(LauncherArgs.Args[1]);
                    if (!string.IsNullOrEmpty(comment) && IsDALMELIO_8(comment)) createIn = true; else createIn = false;


                    // The launcher receives the mode as well, so a short mode is rewritten to its
                    // long name in the shared array; for example z with a 7.8 archive becomes
                    // tender.
                    if (createIn)
                    {
                        if (mode == "z") LauncherArgs.Args[0] = "tender";
                        if (mode == "t") LauncherArgs.Args[0] = "bidder";
                        if (mode == "v") LauncherArgs.Args[0] = "viewer";
                    }
                }
               


                string appExe = "DALMELIO.Launcher.exe";
                // In the older generation, a mode outside the six known names yields no target.
                if (!createIn)
                {
                    switch (LauncherArgs.Args[0].ToLower())
                    {
                        case "tender":
                        case "z":
                            appExe = "DALMELIO.Tender.exe";
                            break;
                        case "bidder":
                        case "t":
                            appExe = "DALMELIO.Bidder.exe";
                            break;
                        case "viewer":
                        case "v":
                            appExe = "DALMELIO.BidViewer.exe";
                            break;
                        default:
                            return null;

                    }
                }

                

              

                // The launcher gets every argument, including the mode; an older executable gets
                // only the file path, or nothing when no file was given.
                if (LauncherArgs.Args.Count() >1)
                    args = createIn? LauncherArgs.Args : new string[] { LauncherArgs.Args[1] };
                else
                    args = createIn ? LauncherArgs.Args : new string[] { };

                string location = "";
                string regPath = string.Empty;
               
                string mod = LauncherArgs.Args[0].ToLower();

                // The 7.8 keys serve the launcher and the 7 keys serve the older executables;
                // tender and bidder each map to one key, while viewer borrows one of theirs.
                if (createIn)
                {
                    if (mod == "tender" || mod == "z")
                        regPath = @"SOFTWARE\GZB7.8\招标";
                    else if (mod == "bidder" || mod == "t")
                        regPath = @"SOFTWARE\GTB7.8\投标";
                    else if (mod == "viewer" || mod == "v")
                    {
                        //检查7.8投标
                        var subKeys = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\GTB7.8")?.GetSubKeyNames();

                        // Viewer prefers the bidder key when its parent has subkeys and the key
                        // holds a Location value, falls back to the tender key on the same test,
                        // and gives up when neither passes.
                        if (subKeys == null || subKeys.Count() == 0 || Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\GTB7.8\投标")?.GetValue("Location") == null)
                        {
                            subKeys = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\GZB7.8")?.GetSubKeyNames();

                            if (subKeys == null || subKeys.Count() == 0 || Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\GZB7.8\招标")?.GetValue("Location") == null)
                                return null;
                            else
                                regPath = @"SOFTWARE\GZB7.8\招标";
                        }
                        else
                        {
                            regPath = @"SOFTWARE\GTB7.8\投标";
                        }
                    }
                }
                else
                {
                    if (mod == "tender" || mod == "z")
                        regPath = @"SOFTWARE\GZB7\招标";
                    else if (mod == "bidder" || mod == "t")
                        regPath = @"SOFTWARE\GTB7\投标";
                    else if (mod == "viewer" || mod == "v")
                    {
                        //检查7投标
                        var subKeys = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\GTB7")?.GetSubKeyNames();

                        // Same bidder-then-tender fallback as above, applied to the older keys.
                        if (subKeys == null || subKeys.Count() == 0 || Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\GTB7\投标")?.GetValue("Location") == null)
                        {
                            subKeys = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\GZB7")?.GetSubKeyNames();

                            if (subKeys == null || subKeys.Count() == 0 || Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\GZB7\招标")?.GetValue("Location") == null)
                                return null;
                            else
                                regPath = @"SOFTWARE\GZB7\招标";
                        }
                        else
                            regPath = @"SOFTWARE\GTB7\投标";
                    }
                }

                // Location is the install folder; the executable name is appended to it, so a
                // Location of D:\Tools with DALMELIO.Bidder.exe gives
                // D:\Tools\DALMELIO.Bidder.exe.
                Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regPath);

                if (regKey != null && regKey.GetValue("Location") != null)
                    location = regKey.GetValue("Location").ToString();
                else
                    return null;

                appPath = System.IO.Path.Combine(location, appExe);

                return appPath;
            }
            // No arguments, or an empty first argument, gives no target.
            return null;
        }

        private   bool IsDALMELIO_8(string comment)
        {
            try
            {
                // The comment is treated as loose JSON-like text: braces, brackets and quotes are
                // removed, and the rest is split on commas into key:value items. For example
                // {"CreateVers":"7.8.2","x":1} becomes CreateVers:7.8.2 and x:1, which returns
                // true.
                comment = comment.Replace("{", "").Replace("}", "").Replace("[", "").Replace("]", "").Replace("\"", "");
               
                string[] commentArr = comment.Split(',');

                foreach (string item in commentArr)
                {
                    // Only the first item whose key matches decides the result; a matching item
                    // with no colon throws on kvs[1], and that is caught as false.
                    if (item.StartsWith("CreateVers") || item.StartsWith("工具版本号"))
                    {
                        string[] kvs = item.Split(':');
                        if (kvs[1].StartsWith("7.8."))
                            return true;
                        else
                            return false;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }

        }

        public static string ReadComment(string zipfile)
        {
            string comment = "";
            // The end-of-central-directory record is 22 bytes when it has no comment, so the
            // search starts 22 bytes from the end and moves back one byte per attempt.
            int searchArea = 22;

            using (Stream stream = new FileStream(zipfile, FileMode.Open, FileAccess.Read))
            {
                stream.Seek(-searchArea, SeekOrigin.End);
                byte[] buffer = new byte[sizeof(UInt32)];

                do
                {
                    stream.Read(buffer, 0, buffer.Length);
                    if (BitConverter.ToUInt32(buffer, 0) == EndOfCentralDirectorySignature)
                    {
                        byte[] sa = new byte[searchArea - buffer.Length];
                        stream.Read(sa, 0, sa.Length);
                        // Within the bytes after the signature, offset 16 holds the two-byte
                        // comment length and the comment starts at offset 18.
                        int l = BitConverter.ToInt16(sa, 16);
                        // The comment is accepted only when it runs exactly to the end of the
                        // file; a 10-byte comment is found at searchArea 32, where sa holds 28 =
                        // 10 + 18 bytes. A zero length leaves the result empty.
                        if (l > 0 && sa.Length == l + 18)
                        {
                            comment = Encoding.Default.GetString(sa, 18, l);
                        }
                        // The first signature found from the end stops the search, even when the
                        // length check fails, which leaves the comment empty.
                        break;
                    }
                    // If no signature is found, the loop stops once the search window reaches the
                    // file's length, and an empty comment is returned.
                    searchArea++;
                    stream.Seek(-searchArea, SeekOrigin.End);
                } while (searchArea < stream.Length);

            }
            return comment;
        }
    }
}
