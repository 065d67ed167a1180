/*
 * Logs any exception the WPF dispatcher reports as unhandled, with its stack trace and source,
 * then ends the process with exit code -1.
 */
namespace CALRIVEX.monitor
{
    using ASM970.monitor.WriteLog;
    using ASM970.Lib.WriteLog;
    using System;
    using System.Windows;
    using System.Windows.Threading;

    public partial class App : Application
    {
        public App() { }
        private ClsOutputLog Output = new ClsOutputLog(0);

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marked handled so WPF's default crash does not preempt the log write and exit below.
            e.Handled = true;
            Output.OutputLog("[Error]Application_DispatcherUnhandledException ExceptionMessage:" + e.Exception.Message + "\nExceptionStackTrace:" + e.Exception.StackTrace + "\nSource:" + e.Exception.Source + "\nToString:" + e.Exception.ToString() + "\n" + e.Exception.TargetSite?.Module.ToString(), LogLevel.Error);
            Output = null;
            Environment.Exit(-1);
        }
    }
}
