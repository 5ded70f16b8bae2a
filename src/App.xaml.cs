/*
 * Runs start-up in a fixed order: it points the current directory and the trace log at the
 * executable's folder, reads the trace copy path and the language from the current user's
 * registry, and sets the culture for all threads. It then hands the registry path to the licence
 * manager and opens the audio player. Only after that does it build and show the main window. If
 * the audio player fails, the program ends before any window exists.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using ZentralAudiometer.Core;
using ZentralAudiometer.Helper;
using ZentralAudiometer.License;

namespace ZentralAudiometer
{
    /// <summary>
    /// Start of the program: trace log, culture, licence, audio device, main window.
    /// </summary>
    public partial class App : Application
    {
        public static readonly string AppName = "ZentralAudiometer";
        public static readonly string RegistryName = "ZentralAudiometer";
        public static readonly string Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public static readonly string ShortVersion = "1.0";

        /// <summary>
        /// Holds the executable's folder without a trailing backslash, so later paths add their own
        /// "\\", as the trace log name does.
        /// </summary>
        public static string WorkingDirectory;
        public static string CommonAppDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Normefen\" + AppName;
        public static string TraceLogCopyPath;
        public static CultureInfo Culture;
        public static LicenseManager LicenseManager;

        // true until the start-up import of the Belreria data has ended
        public static bool DoWaitForBelreriaInit = true;

        /// <summary>
        /// Sets the cursor for the whole application until stopWaitCursor clears it; a second call
        /// does not stack, so calls are meant to come in pairs.
        /// </summary>
        public static void startWaitCursor()
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public static void stopWaitCursor()
        {
            Mouse.OverrideCursor = null;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Arbeitsverzeichnis und Tracelog
            WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
            // Makes relative file paths resolve against the executable's folder, not the folder
            // the program was launched from.
            Directory.SetCurrentDirectory(WorkingDirectory);
            Trace.Listeners.Add(new TextWriterTraceListener(WorkingDirectory + "\\tracelog.txt"));
            // Flushes after each write, so the log is complete up to its last line even if the
            // process ends abruptly.
            Trace.AutoFlush = true;
            Auxiliary.logprintLine(AppName + " " + Version + " start");

            string registryPath = @"Software\Normefen\" + RegistryName + @"\CurrentVersion";
            TraceLogCopyPath = Auxiliary.GetRegistryValue(registryPath, "TraceLogCopyPath");

            // Sprache
            string language = Auxiliary.GetRegistryValue(@"SOFTWARE\Normefen\" + RegistryName + @"\" + ShortVersion, "Language");
            // An empty or missing Language value falls back to German (Germany); a value such as
            // "en-US" is used as given.
            Culture = new CultureInfo(String.IsNullOrEmpty(language) ? "de-DE" : language);
            Thread.CurrentThread.CurrentCulture = Culture;
            Thread.CurrentThread.CurrentUICulture = Culture;
            // These defaults cover threads created later, which would otherwise start with the
            // system culture.
            CultureInfo.DefaultThreadCurrentCulture = Culture;
            CultureInfo.DefaultThreadCurrentUICulture = Culture;
            BelreriaDemand.m_langID = Culture.Name;

            // Lizenz
            LicenseManager = new LicenseManager(AppName, Version, "ZA");
            LicenseManager.InitializeFromRegistry(registryPath);

            // Audiogeraet
            try
            {
                CentralAudiometerAudioPlayer_NAudio.Initialize();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AppName, MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
                return;
            }

            // the main window shows the licence dialog and the splash screen first: none of them may end the program
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            MainWindow mainWindow = new MainWindow();
            MainWindow = mainWindow;
            // The mode changes only after the constructor has run, so from here on closing the
            // main window ends the program.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            mainWindow.Show();
        }
    }
}
