/*
 * Sets up reporting for unhandled exceptions from both the UI dispatcher and the application
 * domain, then stores the command-line arguments in LauncherArgs so MainWindow can pick which
 * program to start. Every failure, including one thrown inside a handler, is shown in a message
 * box with the same fixed prefix.
 */
using System;
using System.Windows;

namespace DALMELIO.StartUp
{
    static class LauncherArgs
    {
        /// <summary>
        /// Filled once in OnStartup; MainWindow.LoadApps reads it and may overwrite element 0 with
        /// a long mode name.
        /// </summary>
        public static string[] Args { set; get; }
    }

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {   
                Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;

                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
         
                LauncherArgs.Args = e.Args;
                base.OnStartup(e);                
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("软件启动异常，{0}", ex.Message));
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // ExceptionObject is not guaranteed to be an Exception, so the fallback shows the
                // terminating flag and the raw object instead.
                Exception ax = e.ExceptionObject as Exception;
                if (ax!=null)
                {
                    MessageBox.Show(string.Format("软件启动异常，{0}", ax.ToString()));
                }
                else
                {
                    MessageBox.Show(string.Format("软件启动异常，{0}:{1}",e.IsTerminating, e.ExceptionObject));
                }
               
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("软件启动异常，{0}", ex.Message));

            }
        }

        private void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                MessageBox.Show(string.Format("软件启动异常，{0}", e.Exception.ToString()));
                // Marking the exception handled keeps the application running after a UI-thread
                // exception instead of ending it.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("软件启动异常，{0}", ex.Message));
            }
        }
    }
}
