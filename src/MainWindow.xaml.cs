/*
 * Drives the audiometer's main window through a fixed sequence of steps: instruction, headphone
 * check, three low-level tests and analysis. The step is held by a CentralAudiometerController,
 * and every button, text block and the title are redrawn from the controller's state after each
 * action. Click handlers and routed commands call into the controller and then guiSettings, which
 * rebuilds button pictures, tooltips and instruction texts from the current step and test. Longer
 * jobs (client import, storing settings, reloading pictures, report export) run one at a time on
 * BackgroundWorker instances fed from a GUI-thread queue, and each completed handler must dispose
 * its worker and call startNextWorkerTask so the next job starts. Volatile flags let a click that
 * arrives before a job finishes request the client-data or settings window, which that job's
 * completed handler then opens. Visual, audio and client settings are loaded in the constructor
 * and saved when the window closes.
 */
using System;
using System.Timers;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Forms = System.Windows.Forms;
using Microsoft.Win32;
using ZentralAudiometer.Core;
using ZentralAudiometer.GUI;
using ZentralAudiometer.Properties;
using ZentralAudiometer.Helper;

namespace ZentralAudiometer
{	
	public partial class MainWindow : Window
	{
		#region --- Members ---

        /// <summary>
        /// Returns the same instance held in m_controller. That instance is also the window's
        /// DataContext, so XAML bindings and several button DataContexts read from it.
        /// </summary>
        public CentralAudiometerController Controller { get { return m_controller; } }

		/// <summary>
		/// Created together with the window and not replaced in this class. openClientDataWindow
		/// passes it by ref to ClientDataWindow.
		/// </summary>
		CentralAudiometerController m_controller = new CentralAudiometerController();

        /// <summary>
        /// Created in the constructor and recreated by btnMulti04_Click in test and headphone
        /// steps. guiSettings and the test buttons call Hide on it without a null check, so it must
        /// exist before the first refresh.
        /// </summary>
        AudioVolumeWindow m_audioVolumeWindow = null;
        /// <summary>
        /// Only one viewer is kept at a time: showTestVideo closes the previous one before creating
        /// the next, and Window_Closed closes the last one.
        /// </summary>
        VideoViewer m_videoViewerWindow = null;

		/// <summary>
		/// Relative path built in the constructor from the UI culture. btnHelp is enabled only
		/// while File.Exists finds this file.
		/// </summary>
		string m_helpFileName = "";
        string m_ppsIntroFileName = "";

        System.Windows.Threading.DispatcherTimer _timer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Two line breaks in a row, used as the paragraph separator between Inlines in the
        /// instruction and analysis texts.
        /// </summary>
        string newLine = Environment.NewLine + Environment.NewLine;
        /// <summary>
        /// The task at the head is the one currently running, and the tasks behind it are waiting.
        /// See newWorkerThread and startNextWorkerTask.
        /// </summary>
        WorkerTaskQueue m_workerTaskQueue = new WorkerTaskQueue();

        /// <summary>
        /// Colour for the bold section titles in txtMain, parsed once from an ARGB hex string.
        /// </summary>
        private static Color ColorHeader = (Color)ColorConverter.ConvertFromString("#FF126DB0");
        /// <summary>
        /// Colour for the final paragraph of a test that has no results in the analysis text.
        /// </summary>
        private static Color ColorRed = (Color)ColorConverter.ConvertFromString("#FFEE2020");

        /// <summary>
        /// Shared by the client-data and settings click handlers and by every worker task. Each
        /// user closes any existing instance before creating a new one, so at most one progress
        /// window is open.
        /// </summary>
        WorkerProgressWindow m_workerProgressWindow = null;
        /// <summary>
        /// Non-null while a worker task runs; every completed handler disposes it and sets it to
        /// null. btnMulti03_Click treats null as the sign that no task is busy before it starts the
        /// export.
        /// </summary>
        BackgroundWorker m_backgroundWorker = null;
        /// <summary>
        /// Recreated by startWorkerTask for each task. Only doWork_ControllerStoreNewSettings sets
        /// it.
        /// </summary>
        AutoResetEvent m_resetEvent = null;
        /// <summary>
        /// Set on the worker thread once the client list has been read, and by the import completed
        /// handler when the import fails. btnClientData_Click reads it on the GUI thread to decide
        /// whether the window must wait.
        /// </summary>
        volatile bool m_isClientListLoaded = false;   //ie. client list was loaded, or its import failed (threadsafe)
        /// <summary>
        /// Set by btnMenu_Click when the settings window has to wait for a task to finish.
        /// openSettingsWindow clears it again.
        /// </summary>
        volatile bool m_doOpenSettingsWindow = false; //ie. open settings window (threadsafe)
        /// <summary>
        /// Written on the GUI thread by CheckForChangedPictures and on the worker thread by
        /// doWork_ControllerUpdatePictureSettings.
        /// </summary>
        volatile bool m_arePicturesLoaded = false;    //ie. pictures are loaded (threadsafe)
        /// <summary>
        /// Reset at the start of each export and read by runWorkerCompleted_ControllerExport on the
        /// GUI thread once the worker has ended.
        /// </summary>
        String _exportErrorMessage;                   //ie. save error of exporting report, null if no error (threadsafe)
        /// <summary>
        /// Set when a client-data click arrives before the client list is loaded. The import
        /// completed handler then opens the window, and openClientDataWindow clears the flag.
        /// </summary>
        volatile bool m_doOpenClientDataWindow = false; //ie. open client data window (threadsafe)


        /// <summary>
        /// Level passed to every routine trace line of this class; error lines elsewhere in the
        /// class are logged with level 1 instead.
        /// </summary>
        private const int _logLevel = 11;

		#endregion

        #region --- Constructor and Initialization ---

		/// <summary>
		/// Order matters here. The license dialog runs before anything else is shown, then command
		/// bindings are added and InitializeComponent creates the named controls. Only after that
		/// are the controls touched, settings loaded and the background client import queued.
		/// </summary>
		public MainWindow()
		{
            Auxiliary.logprintLine(_logLevel, "MainWindow() 000");
            // For a culture whose two-letter name is "de" this yields "bass_de.chm". File.Exists
            // and Process.Start resolve it against the current working directory.
            m_helpFileName = "bass_" + App.Culture.TwoLetterISOLanguageName + ".chm";
            Auxiliary.logprintLine(_logLevel, "MainWindow() 001");
            // For "de" this yields "media\pps\de\intro.pps". multi02ButtonSettings enables its
            // button only if this file exists.
            m_ppsIntroFileName = "media\\pps\\" + App.Culture.TwoLetterISOLanguageName + "\\intro.pps";

            Auxiliary.logprintLine(_logLevel, "MainWindow() 002");
            if (!App.LicenseManager.IsLicenseValid)
            {
                Auxiliary.logprintLine(_logLevel, "MainWindow() 010");
                // The dialog edits a clone, so the controller's live settings stay untouched
                // unless the dialog returns true.
                CentralAudiometerSettings newSettings = (CentralAudiometerSettings)m_controller.Settings.Clone();
                LicenseDialog licenseDialog = new LicenseDialog(newSettings);
                Auxiliary.logprintLine(_logLevel, "MainWindow() 020");
                bool? licenseDialogResult = licenseDialog.ShowDialog();
                // ShowDialog yields false or null when the dialog is dismissed. Only an explicit
                // true stores the edited clone in the controller.
                if (licenseDialogResult.GetValueOrDefault() && licenseDialogResult.HasValue)
                {
                    Auxiliary.logprintLine(_logLevel, "MainWindow() 030");
                    m_controller.storeNewSettings(newSettings);
                }
                Auxiliary.logprintLine(_logLevel, "MainWindow() 040");
            }

            GUI.SplashScreen splashScreen = new GUI.SplashScreen(3000);
            splashScreen.Show();

            // custom command bindings
            this.CommandBindings.Add(new CommandBinding(CustomCommands.ClientData, this.btnClientData_Click, this.CanExecuteClientData));
            // Each step command is routed to the same handler as its button. Its CanExecute
            // handler copies that button's IsEnabled, so keyboard gestures follow whatever
            // buttonSettings decided.
            this.CommandBindings.Add(new CommandBinding(CustomCommands.Evaluation, this.btnEvaluate_Click, this.CanExecuteEvaluate));
            this.CommandBindings.Add(new CommandBinding(CustomCommands.HeadphoneTest, this.btnHeadphone_Click, this.CanExecuteHeadphone));
            this.CommandBindings.Add(new CommandBinding(CustomCommands.OrderAuditiv, this.btnOrderAuditiv_Click, this.CanExecuteOrderAuditiv));
            this.CommandBindings.Add(new CommandBinding(CustomCommands.Pitch, this.btnPitch_Click, this.CanExecutePitch));
            this.CommandBindings.Add(new CommandBinding(CustomCommands.Sequence, this.btnSequence_Click, this.CanExecuteSequence));
            this.CommandBindings.Add(new CommandBinding(CustomCommands.Help, this.btnHelp_Click, this.CanExecuteHelp));
            this.CommandBindings.Add(new CommandBinding(CustomCommands.ProblemReport, SettingsWindow.CreateErrorReport));
            // Start and Stop share btnMulti03_Click, which toggles on IsTestRunning. Only their
            // CanExecute handlers differ.
            this.CommandBindings.Add(new CommandBinding(CustomCommands.Start, this.btnMulti03_Click, this.CanExecuteStart));
            this.CommandBindings.Add(new CommandBinding(CustomCommands.Stop, this.btnMulti03_Click, this.CanExecuteStop));

            Auxiliary.logprintLine(_logLevel, "MainWindow() 060");
			InitializeComponent();
            Auxiliary.logprintLine(_logLevel, "MainWindow() 061");

            // Needs the controller's AudioPlayer, and must exist before the first guiSettings
            // call, which may call Hide on it.
            m_audioVolumeWindow = new AudioVolumeWindow(m_controller.AudioPlayer);
            Auxiliary.logprintLine(_logLevel, "MainWindow() 062");
			// Every controller event triggers a complete GUI refresh through controllerEvent.
			Controller.Event += new CentralAudiometerController.CentralAudiometerControllerEventHandler(controllerEvent);
            Auxiliary.logprintLine(_logLevel, "MainWindow() 063");
            // Puts the controller at the instruction step before the first refresh reads Step.
            Controller.setStepIntro();
            Auxiliary.logprintLine(_logLevel, "MainWindow() 064");
            this.DataContext = Controller;
            Auxiliary.logprintLine(_logLevel, "MainWindow() 065");
            // Must follow InitializeComponent because it writes fonts to paintView and pushes
            // audio and client values into the controller.
            LoadPropertiesSettings();
            Auxiliary.logprintLine(_logLevel, "MainWindow() 066");
            WindowState = WindowState.Maximized;

            Auxiliary.logprintLine(_logLevel, "MainWindow() 067");
            // Each test button binds to its own test object so its XAML bindings show that test's
            // state; btnEvaluate binds to the controller itself.
            btnOrderAuditiv.DataContext = Controller.TestOrderAuditiv;
            Auxiliary.logprintLine(_logLevel, "MainWindow() 068");
            btnPitch.DataContext = Controller.TestPitch;
            Auxiliary.logprintLine(_logLevel, "MainWindow() 069");
            btnSequence.DataContext = Controller.TestSequence;
            Auxiliary.logprintLine(_logLevel, "MainWindow() 070");
            btnEvaluate.DataContext = Controller;
            Auxiliary.logprintLine(_logLevel, "MainWindow() 071");
            // Bound to the current client object. Whenever CurrentClient is replaced this binding
            // must be set again, as openClientDataWindow and btnMulti04_Click do.
            btnClientData.DataContext = Controller.CurrentClient;
            Auxiliary.logprintLine(_logLevel, "MainWindow() 072");

            this.guiSettings();

            Auxiliary.logprintLine(_logLevel, "MainWindow() 080");
            m_isClientListLoaded = false;
            // Queued without progress title or message, so no progress window appears. Until it
            // completes, client-data and settings clicks are deferred to
            // runWorkerCompleted_ControllerImportBelreriaData.
            newWorkerThread(doWork_ControllerImportBelreriaData, runWorkerCompleted_ControllerImportBelreriaData);

            Auxiliary.logprintLine(_logLevel, "MainWindow() 090");
            // must still be in main thread
            string trueUpdateDir = App.CommonAppDataDirectory + @"\TrueUpdate\";
            Auxiliary.logprintLine(_logLevel, "MainWindow() 091");
            UpdateManager.initialize(trueUpdateDir);
            Auxiliary.logprintLine(_logLevel, "MainWindow() 092");

            Auxiliary.logprintLine(_logLevel, "MainWindow() 999");
		}

        #endregion

        #region --- GUI Settings ---

        /// <summary>
        /// Called from the constructor and from ResetVisualProperties. A font family is applied
        /// only when a non-empty name is stored, and a size only when it is above 0, so empty
        /// defaults keep the fonts set in XAML.
        /// </summary>
        private void LoadPropertiesSettings()
        {
            Auxiliary.logprintLine(_logLevel, "LoadPropertiesSettings 000");
            // binding visual settings
            TypeConverter lengthConverter = TypeDescriptor.GetConverter(typeof(GridLength));

            if (Properties.VisualSettings.Default.PaintViewFontFamilyName != null && Properties.VisualSettings.Default.PaintViewFontFamilyName.Length > 0)
            { paintView.FontFamily = new FontFamily(Properties.VisualSettings.Default.PaintViewFontFamilyName); }

            if (Properties.VisualSettings.Default.PaintViewFontSize > 0.0)
            { paintView.FontSize = Properties.VisualSettings.Default.PaintViewFontSize; }

            // binding audio settings
            Auxiliary.logprintLine(_logLevel, "LoadPropertiesSettings 010");
            // The device is selected by its stored description, then the overall, left and right
            // volume scalars are applied to the same player.
            m_controller.setAudioOutputDevice(Properties.Settings.Default.AudioOutputDeviceDescription);
            Auxiliary.logprintLine(_logLevel, String.Format("LoadPropertiesSettings 011: Volume   = {0}", Properties.Settings.Default.AudioVolume));
            m_controller.AudioPlayer.setVolumeScalar(Properties.Settings.Default.AudioVolume);
            Auxiliary.logprintLine(_logLevel, String.Format("LoadPropertiesSettings 012: Volume L = {0}", Properties.Settings.Default.AudioVolumeLeft));
            m_controller.AudioPlayer.setVolumeScalarLeft(Properties.Settings.Default.AudioVolumeLeft);
            Auxiliary.logprintLine(_logLevel, String.Format("LoadPropertiesSettings 013: Volume R = {0}", Properties.Settings.Default.AudioVolumeRight));
            m_controller.AudioPlayer.setVolumeScalarRight(Properties.Settings.Default.AudioVolumeRight);

            // binding client data
            Auxiliary.logprintLine(_logLevel, "LoadPropertiesSettings 020");
            // Stored client fields are restored only under a full license; otherwise the
            // controller keeps the client it already has.
            if (App.LicenseManager.IsFullLicense)
            {
                Client client = new Client();
                client.Lastname = Properties.Settings.Default.Client_Lastname;
                client.Firstname = Properties.Settings.Default.Client_Firstname;
                client.Birthday = Properties.Settings.Default.Client_Birthday;
                client.Gender = (Client.GenderType)Properties.Settings.Default.Client_Gender;
                m_controller.CurrentClient = client;
            }
            // Runs in both license cases, after any restored client has been assigned.
            m_controller.FillCurrentClientFromList();

            Auxiliary.logprintLine(_logLevel, "LoadPropertiesSettings 999");
        }

        /// <summary>
        /// Counterpart of LoadPropertiesSettings, called from Window_Closed. Each source is
        /// null-checked before it is copied, and both settings stores are saved even if nothing was
        /// copied. The save also persists values other code wrote to Settings.Default during the
        /// session, such as the picture change time.
        /// </summary>
        private void SavePropertiesSettings()
        {
            // prepare visual settings
            if (paintView != null)
            {
                Properties.VisualSettings.Default.PaintViewFontFamilyName = paintView.FontFamily.ToString();
                Properties.VisualSettings.Default.PaintViewFontSize = paintView.FontSize;
            }

            // prepare audio settings
            if (m_controller != null)
            {
                if (m_controller.AudioPlayer != null)
                {
                    // Saved as the description string, the same value setAudioOutputDevice
                    // receives on the next load.
                    Properties.Settings.Default.AudioOutputDeviceDescription = m_controller.AudioPlayer.OutputDeviceDescription;
                    Properties.Settings.Default.AudioVolume = m_controller.AudioPlayer.getVolumeScalar();
                    Properties.Settings.Default.AudioVolumeLeft = m_controller.AudioPlayer.getVolumeScalarLeft();
                    Properties.Settings.Default.AudioVolumeRight = m_controller.AudioPlayer.getVolumeScalarRight();
                }

                // prepare client data
                if (m_controller.CurrentClient != null)
                {
                    Properties.Settings.Default.Client_Lastname = m_controller.CurrentClient.Lastname;
                    Properties.Settings.Default.Client_Firstname = m_controller.CurrentClient.Firstname;
                    Properties.Settings.Default.Client_Birthday = m_controller.CurrentClient.Birthday;
                    // Gender is stored as an int and cast back to Client.GenderType on load.
                    Properties.Settings.Default.Client_Gender = (int)m_controller.CurrentClient.Gender;
                }
            }

            // save settings
            Properties.Settings.Default.Save();
            Properties.VisualSettings.Default.Save();
        }

        /// <summary>
        /// Handler for the controller's Event: any change leads to a complete redraw.
        /// </summary>
        private void controllerEvent(object sender, EventArgs e)
        {
            this.guiSettings();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

		/// <summary>
		/// Runs only if Window_Closing did not cancel. Child windows are closed, the controller is
		/// stopped and the worker is cancelled before settings are saved. Afterwards the trace log
		/// is copied over any existing file when a copy path is configured.
		/// </summary>
		private void Window_Closed(object sender, EventArgs ev)
		{
            if (m_audioVolumeWindow != null)
            {
                m_audioVolumeWindow.Close();
            }
            if (m_controller != null)
            {
                m_controller.stop();
            }

            if (m_backgroundWorker != null)
            {
                m_backgroundWorker.CancelAsync();
                m_backgroundWorker.Dispose();
                m_backgroundWorker = null;
            }
            if (m_workerProgressWindow != null)
            {
                m_workerProgressWindow.Close();
                m_workerProgressWindow = null;
            }
            if (m_videoViewerWindow != null)
            {
                m_videoViewerWindow.Close();
                m_videoViewerWindow = null;
            }

            SavePropertiesSettings();

            string traceLogPath = App.WorkingDirectory + "\\tracelog.txt";
            if (App.TraceLogCopyPath != null)
            {
                System.IO.File.Copy(traceLogPath, App.TraceLogCopyPath, true);
            }
		}

        /// <summary>
        /// Central refresh, called after nearly every action and on every controller event. It
        /// hides the volume window outside test and headphone steps, sets the title, and then
        /// recalculates buttons, the test grid and all texts.
        /// </summary>
        private void guiSettings()
        {
            if (!Controller.IsLowLevelTest && !Controller.IsStepHeadphoneTest)
            {
                m_audioVolumeWindow.Hide();
            }

            // Title text used while no client has been entered.
            string clientName = Properties.Resources.S00001;
            if (!m_controller.CurrentClient.IsEmpty)
            {
                // Only the first name, a space and the last name end up in the text.
                clientName = String.Format("{0} {1}", m_controller.CurrentClient.Firstname, m_controller.CurrentClient.Lastname, m_controller.CurrentClient.Birthday, m_controller.CurrentClient.Gender);
            }
            
            // The title reads application name, version, a dash and then the client text.
            this.Title = String.Format("{2} {1} - {0} ", clientName, App.Version,App.AppName);
            buttonSettings();
            gridTestSettings();
        }

        /// <summary>
        /// The test grid is visible only while a low-level test is selected that already has
        /// results; otherwise it is Hidden and keeps its layout space.
        /// </summary>
        private void gridTestSettings()
        {
            if (Controller.IsLowLevelTest && !Controller.IsTestEmpty)
            {
                this.gridTest.Visibility = Visibility.Visible;
            }
            else
            {
                this.gridTest.Visibility = Visibility.Hidden;
            }

            gridTestTextSettings();
        }

        /// <summary>
        /// Rebuilds all step text from scratch. Every text block is cleared and made visible first,
        /// so a step that hides a block must do so after this reset.
        /// </summary>
        private void gridTestTextSettings()
        {
            this.txtHeader.Inlines.Clear();
            this.txtHeader.Visibility = Visibility.Visible;

            this.txtMain.Visibility = Visibility.Visible;
            this.txtMain.Inlines.Clear();

            this.txtUsage.Visibility = Visibility.Visible;
            this.txtUsage.Inlines.Clear();

            // The test grid labels are set from resources on every refresh.
            this.lblActIsiValue.Text = Properties.Resources.S00077;
            this.lblActIsiNumber.Text = Properties.Resources.S00078;
            this.lblBestValue.Text = Properties.Resources.S00079;
            this.lblError.Text = Properties.Resources.S00080;

            this.txtPraise.Inlines.Clear();
            // Praise text comes from the running test's usePraise code: 0 clears it, 1 to 5 pick a
            // resource text, and any other value throws NotImplementedException.
            if (Controller.IsLowLevelTest && Controller.IsTestRunning)
            {
                switch (Controller.CurrentTest.usePraise())
                {
                    case 0:
                        this.txtPraise.Text = "";
                        break;

                    case 1:
                        this.txtPraise.Text = Properties.Resources.S00003;
                        break;

                    case 2:
                        this.txtPraise.Text = Properties.Resources.S00004;
                        break;

                    case 3:
                        this.txtPraise.Text = Properties.Resources.S00005;
                        break;

                    case 4:
                        this.txtPraise.Text = Properties.Resources.S00006;
                        break;
                    case 5:
                        this.txtPraise.Text = Properties.Resources.S00007;
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }

            // The usage hint for the selected test appears only while that test is stopped and
            // already has results; a running or empty test clears it.
            if (Controller.IsLowLevelTest && !Controller.IsTestRunning && !Controller.CurrentTest.IsEmpty)
            {
                switch (Controller.CurrentTest.Type)
                {
                    case CentralAudiometerTest.TestType.OrderAuditiv:
                        this.txtTestUsage.Text = Properties.Resources.S00008;
                        break;

                    case CentralAudiometerTest.TestType.Pitch:
                        this.txtTestUsage.Text = Properties.Resources.S00009;
                        break;

                    case CentralAudiometerTest.TestType.Sequence:
                        this.txtTestUsage.Text = Properties.Resources.S00010;
                        break;

                    default:
                        throw new NotImplementedException();
                }
            }
            else
            {
                this.txtTestUsage.Text = "";
            }

            // Header, main text and usage text follow the current step. For the three test steps
            // the explanatory paragraphs appear only before the test has results or while it is
            // stopped and empty; otherwise main and usage text are hidden to leave room for the
            // test grid.
            switch (Controller.Step)
            {
                case CentralAudiometerController.StepType.None:
                    this.txtHeader.Text = Properties.Resources.S00011;
                    this.txtMain.Inlines.Add(Properties.Resources.S00012);
                    break;

                case CentralAudiometerController.StepType.Instruction:
                    this.txtHeader.Text = Properties.Resources.S00013;
                    this.txtMain.Inlines.Add(Properties.Resources.S00014 + newLine + Properties.Resources.S00015 + newLine + Properties.Resources.S00016 + newLine + Properties.Resources.S00017);
                    // The usage hint depends on whether a client has been entered yet.
                    if (m_controller.CurrentClient.IsEmpty)
                    {
                        this.txtUsage.Inlines.Add(Properties.Resources.S00018);
                    }
                    else
                    {
                        this.txtUsage.Inlines.Add(Properties.Resources.S00019);
                    }
                    break;

                case CentralAudiometerController.StepType.Headphone:
                    this.txtHeader.Text = Properties.Resources.S00020;
                    this.txtMain.Inlines.Add(Properties.Resources.S00021 + newLine + Properties.Resources.S00022 + newLine + Properties.Resources.S00023 + newLine + Properties.Resources.S00024);
                    this.txtUsage.Inlines.Add(Properties.Resources.S00025);
                    break;

                case CentralAudiometerController.StepType.OrderAuditiv:
                    // The test object's own Header supplies the title, and the same applies to the
                    // other two test steps.
                    this.txtHeader.Text = m_controller.TestOrderAuditiv.Header;

                    if (!Controller.IsTestRunning && Controller.IsTestEmpty)
                    {
                        this.txtMain.Inlines.Add(newLine);
                        // Each section starts with a bold, header-coloured title Run, followed by
                        // its resource sentences joined with single spaces.
                        this.txtMain.Inlines.Add(new Run(Properties.Resources.S00026) { Foreground = new SolidColorBrush(ColorHeader),  FontWeight = FontWeights.Bold });
                        this.txtMain.Inlines.Add(newLine);
                        this.txtMain.Inlines.Add(Properties.Resources.S00027 + " " + Properties.Resources.S00028 + " " + Properties.Resources.S00029 + " " + Properties.Resources.S00030);
                        this.txtMain.Inlines.Add(newLine);
                        this.txtMain.Inlines.Add(newLine);
                        this.txtMain.Inlines.Add(new Run(Properties.Resources.S00031) { Foreground = new SolidColorBrush(ColorHeader), FontWeight = FontWeights.Bold });
                        this.txtMain.Inlines.Add(newLine);
                        this.txtMain.Inlines.Add(Properties.Resources.S00032 + " " + Properties.Resources.S00033 + " " + Properties.Resources.S00034);
                        this.txtMain.Inlines.Add(newLine);
                        this.txtUsage.Inlines.Add(Properties.Resources.S00035);
                    }
                    else
                    {
                        this.txtMain.Visibility = Visibility.Hidden;
                        this.txtUsage.Visibility = Visibility.Hidden;  
                    }
                    break;

                case CentralAudiometerController.StepType.Pitch:
                    this.txtHeader.Text = m_controller.TestPitch.Header;

                    if (!Controller.IsTestRunning && Controller.IsTestEmpty)
                    {
                        this.txtMain.Inlines.Add(newLine);
                        this.txtMain.Inlines.Add(new Run(Properties.Resources.S00026) { Foreground = new SolidColorBrush(ColorHeader), FontWeight = FontWeights.Bold });
                        this.txtMain.Inlines.Add(newLine);
                        this.txtMain.Inlines.Add(Properties.Resources.S00036 + " " + Properties.Resources.S00037 + " " + Properties.Resources.S00038);
                        this.txtMain.Inlines.Add(newLine);
                        this.txtMain.Inlines.Add(newLine);
                        this.txtMain.Inlines.Add(new Run(Properties.Resources.S00031) { Foreground = new SolidColorBrush(ColorHeader), FontWeight = FontWeights.Bold });
                        this.txtMain.Inlines.Add(newLine);
                        this.txtMain.Inlines.Add(Properties.Resources.S00039 + " " + Properties.Resources.S00040);
                        this.txtUsage.Inlines.Add(Properties.Resources.S00035);
                    }
                    else
                    {
                        this.txtMain.Visibility = Visibility.Hidden;
                        this.txtUsage.Visibility = Visibility.Hidden;      
                    }
                    break;

                case CentralAudiometerController.StepType.Sequence:
                    this.txtHeader.Text = m_controller.TestSequence.Header;

                    if (!Controller.IsTestRunning && Controller.IsTestEmpty)
                    {
                        this.txtMain.Inlines.Add(newLine);
                        this.txtMain.Inlines.Add(new Run(Properties.Resources.S00026) { Foreground = new SolidColorBrush(ColorHeader), FontWeight = FontWeights.Bold });

                        this.txtMain.Inlines.Add(newLine);
                        this.txtMain.Inlines.Add(Properties.Resources.S00041 + " " + Properties.Resources.S00042 + " " + Properties.Resources.S00043 + " " + Properties.Resources.S00044);
                        this.txtMain.Inlines.Add(newLine);
                        this.txtMain.Inlines.Add(newLine);
                        this.txtMain.Inlines.Add(new Run(Properties.Resources.S00031) { Foreground = new SolidColorBrush(ColorHeader), FontWeight = FontWeights.Bold });

                        this.txtMain.Inlines.Add(newLine);
                        this.txtMain.Inlines.Add(Properties.Resources.S00045 + " " + Properties.Resources.S00046 + " " + Properties.Resources.S00047);
                        this.txtUsage.Inlines.Add(Properties.Resources.S00035);
                    }
                    else
                    {
                        this.txtMain.Visibility = Visibility.Hidden;
                        this.txtUsage.Visibility = Visibility.Hidden;
                    }
                    break; 
                // The analysis step builds its whole text in analysisTextSettings.
                case CentralAudiometerController.StepType.Analysis:
                    analysisTextSettings();
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Writes a personal-data line and one block per low-level test into txtMain. The usage
        /// hint depends on whether any test has results.
        /// </summary>
        private void analysisTextSettings()
        {
            this.txtHeader.Text = Properties.Resources.S00048;
            Client client = Controller.CurrentClient;
            string personalData = Properties.Resources.S00049;
            if (!client.IsEmpty)
            {
                // Placeholders are {0} first name, {1} last name and {4} gender text, then a
                // resource label with {2} birthday as a short date, and another label with {3}
                // age.
                string clientData = @"{0} {1}, {4}, " + Properties.Resources.S00135 + " {2}, " + Properties.Resources.S00136 + " {3}";
                personalData = String.Format(clientData, client.Firstname, client.Lastname, client.Birthday.ToShortDateString(), client.Age, client.GenderString);
            }
            
            this.txtMain.Inlines.Add(new Run(Properties.Resources.S00050) { Foreground = new SolidColorBrush(ColorHeader), FontWeight = FontWeights.Bold });
            this.txtMain.Inlines.Add(" " + personalData );
            this.txtMain.Inlines.Add(newLine);

            // The blocks are appended in a fixed order: OrderAuditiv, Pitch, Sequence.
            analysisTestTextSettings(m_controller.TestOrderAuditiv.Header, m_controller.TestOrderAuditiv.AnalysisTextList, m_controller.TestOrderAuditiv.IsEmpty );
            analysisTestTextSettings(m_controller.TestPitch.Header, m_controller.TestPitch.AnalysisTextList, m_controller.TestPitch.IsEmpty);
            analysisTestTextSettings(m_controller.TestSequence.Header, m_controller.TestSequence.AnalysisTextList, m_controller.TestSequence.IsEmpty);

            if (!Controller.AreLowLevelTestsEmpty)
            {
                this.txtUsage.Inlines.Add(Properties.Resources.S00052);
            }
            else
            {
                this.txtUsage.Inlines.Add(Properties.Resources.S00051);
            }
        }

        /// <summary>
        /// Appends a bold header, then each paragraph followed by a double line break, and draws
        /// the last paragraph red when the test is empty. With three paragraphs and isTestEmpty
        /// true, paragraphs 0 and 1 are plain and paragraph 2 is red. With an empty list only the
        /// header is written.
        /// </summary>
        private void analysisTestTextSettings(string header, List<string> paragraphList, bool isTestEmpty)
        {
            this.txtMain.Inlines.Add(newLine);
            this.txtMain.Inlines.Add(new Run(header) { Foreground = new SolidColorBrush(ColorHeader), FontWeight = FontWeights.Bold });

            this.txtMain.Inlines.Add(newLine);
            for (int i = 0; i < paragraphList.Count; i++)
            {
                string myLine = paragraphList[i];
                if (isTestEmpty && i == paragraphList.Count - 1)
                {
                    this.txtMain.Inlines.Add(new Run(myLine) { Foreground = new SolidColorBrush(ColorRed) });
                }
                else
                {
                    this.txtMain.Inlines.Add(myLine);
                }
                
                this.txtMain.Inlines.Add(newLine);
            }
        }

        /// <summary>
        /// Gate for user-input commands, taken straight from the controller.
        /// </summary>
        public void CanExecuteUserInput(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Controller.IsUserInputEnabled;
        }

        /// <summary>
        /// This and the following CanExecute handlers copy the matching button's IsEnabled, so
        /// buttonSettings decides for mouse and keyboard alike.
        /// </summary>
        public void CanExecuteUserInputMiddle(object sender, CanExecuteRoutedEventArgs e)
        {
            
            e.CanExecute = this.btnMiddle.IsEnabled;
        }

        /// <summary>
        /// False while a test or a report creation runs, as set in buttonSettings.
        /// </summary>
        public void CanExecuteClientData(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.btnClientData.IsEnabled;
        }

        public void CanExecuteHeadphone(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.btnHeadphone.IsEnabled;
        }

        public void CanExecuteOrderAuditiv(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.btnOrderAuditiv.IsEnabled;
        }

        public void CanExecutePitch(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.btnPitch.IsEnabled;
        }

        public void CanExecuteSequence(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.btnSequence.IsEnabled;
        }

        public void CanExecuteEvaluate(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.btnEvaluate.IsEnabled;
        }

        /// <summary>
        /// True only while the culture's help file exists.
        /// </summary>
        public void CanExecuteHelp(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.btnHelp.IsEnabled;
        }

        /// <summary>
        /// Derives the enabled state of every button from IsTestRunning and
        /// IsReportCreationRunning, then sets the visibility of the lower bar. The content setters
        /// run last because their pictures depend on the IsEnabled values just assigned.
        /// </summary>
        private void buttonSettings()
        {
            // top button bar
            btnIntro.IsEnabled = !Controller.IsTestRunning;
            btnClientData.IsEnabled = !Controller.IsTestRunning && !Controller.IsReportCreationRunning;
            btnHeadphone.IsEnabled = !Controller.IsTestRunning;
            btnOrderAuditiv.IsEnabled = !Controller.IsTestRunning && !Controller.IsReportCreationRunning;
            btnPitch.IsEnabled = !Controller.IsTestRunning && !Controller.IsReportCreationRunning;
            btnSequence.IsEnabled = !Controller.IsTestRunning && !Controller.IsReportCreationRunning;
            btnEvaluate.IsEnabled = !Controller.IsTestRunning && !Controller.IsReportCreationRunning;
            // Checked on every refresh, so a help file added later enables the button on the next
            // redraw.
            btnHelp.IsEnabled = System.IO.File.Exists(m_helpFileName);
            btnLogo.IsEnabled = true;

            // right button bar
            btnMenu.IsEnabled = !Controller.IsTestRunning && !Controller.IsReportCreationRunning;
            // Next depends only on the running flags because CanNext is always true. Previous also
            // needs CanPrevious, which is false at the instruction step.
            btnNext.IsEnabled = !Controller.IsTestRunning && !Controller.IsReportCreationRunning && CanNext;
            btnPrevious.IsEnabled = !Controller.IsTestRunning && !Controller.IsReportCreationRunning && CanPrevious;

            // down button bar
            Visibility visibility = (Controller.IsLowLevelTest ? Visibility.Visible : Visibility.Hidden);
            // Left, right and repeat show only in a low-level test; Hidden keeps their layout
            // slots.
            btnLeft.Visibility = visibility;
            btnRight.Visibility = visibility;
            btnRepeat.Visibility = visibility;
            

            if (Controller.IsTestSequence)
            {
                btnMiddle.Visibility = Visibility.Visible;
            }
            else
            {
                // Collapsed rather than Hidden, so the check below gives its column no width.
                btnMiddle.Visibility = Visibility.Collapsed;
            }

            if (btnMiddle.Visibility != Visibility.Visible)
            {
                // Column 3 holds btnMiddle. Its width is 0 pixels when the button is not visible,
                // otherwise 2 star units of the remaining width.
                this.downButtons.ColumnDefinitions[3].Width = new GridLength( 0, GridUnitType.Pixel);
            }
            else
            {
                this.downButtons.ColumnDefinitions[3].Width = new GridLength(2, GridUnitType.Star);
            }

            this.setLeftButtonContent();
            this.setMiddleButtonContent();
            this.setRightButtonContent();

            this.multi01ButtonSettings();
            this.multi02ButtonSettings();
            this.multi03ButtonSettings();
            this.multi04ButtonSettings();

        }

        /// <summary>
        /// Looks the button up by its XAML name. A name with no matching element gives null, and
        /// setting Content then throws NullReferenceException.
        /// </summary>
        private void setButtonPicture(String buttonName, bool isEnabled)
        {
            Button button = (Button)this.FindName(buttonName);
            setButtonPicture(button, buttonName, isEnabled);
        }

        /// <summary>
        /// The picture key drops the first three characters of the name. "btnStart" becomes
        /// "picStart_a" when enabled and "picStart_d" when disabled. FindResource throws if the key
        /// is missing, so every name used needs both variants.
        /// </summary>
        private void setButtonPicture(Button button, String buttonName, bool isEnabled)
        {
            String prefix = "pic" + buttonName.Substring(3) +"_";

            if (isEnabled)
            {
                button.Content = FindResource(prefix + "a");
            }
            else
            {
                button.Content = FindResource(prefix + "d");
            }
        }

        #endregion

        #region --- Events ---

        /// <summary>
        /// Navigation handlers set the step in the controller and then redraw. buttonSettings
        /// disables these buttons while a test runs.
        /// </summary>
        private void btnIntro_Click(object sender, RoutedEventArgs ev)
		{
            m_controller.setStepIntro();
            this.guiSettings();
		}

        private void btnHeadphone_Click(object sender, RoutedEventArgs ev)
        {
            m_controller.setStepHeadphone();
            this.guiSettings();
        }

        private void btnEvaluate_Click(object sender, RoutedEventArgs ev)
        {
            m_controller.setStepEvaluation();
            this.guiSettings();
        }

        private void btnHelp_Click(object sender, RoutedEventArgs ev)
        {
            // Process.Start opens the help file with the viewer associated with its extension.
            Process.Start(m_helpFileName);
        }

        private void btnLogo_Click(object sender, RoutedEventArgs ev)
        {
            Process.Start("http://www.normefen.example");
        }

        /// <summary>
        /// Redraws first, then either opens the client window at once or waits for the client list.
        /// While the import has not loaded the list, it shows a wait cursor and a progress window
        /// and leaves the opening to runWorkerCompleted_ControllerImportBelreriaData through
        /// m_doOpenClientDataWindow.
        /// </summary>
        private void btnClientData_Click(object sender, RoutedEventArgs ev)
        {
            this.guiSettings();
            if (!m_isClientListLoaded)
            {
                App.startWaitCursor();
                m_doOpenClientDataWindow = true;
                if (m_workerProgressWindow != null)
                {
                    m_workerProgressWindow.Close();
                    m_workerProgressWindow = null;
                }
                m_workerProgressWindow = new WorkerProgressWindow();
                m_workerProgressWindow.Title = ZentralAudiometer.Properties.Resources.S00065;
                m_workerProgressWindow.setText(ZentralAudiometer.Properties.Resources.S00066);
                m_workerProgressWindow.Show();
            }
            else
            {
                openClientDataWindow();
            }
        }

        /// <summary>
        /// Uses the same deferral as the client data. CheckForChangedPictures may queue a picture
        /// task, and while pictures are not loaded or the startup import is pending, the settings
        /// window is opened later by the matching completed handler.
        /// </summary>
        private void btnMenu_Click(object sender, RoutedEventArgs ev)
        {
            this.CheckForChangedPictures();
            if (!m_arePicturesLoaded || App.DoWaitForBelreriaInit)
            {
                App.startWaitCursor();
                m_doOpenSettingsWindow = true;
                if (m_workerProgressWindow != null)
                {
                    m_workerProgressWindow.Close();
                    m_workerProgressWindow = null;
                }
                m_workerProgressWindow = new WorkerProgressWindow();
                m_workerProgressWindow.Title = ZentralAudiometer.Properties.Resources.S00194;
                m_workerProgressWindow.setText(ZentralAudiometer.Properties.Resources.S00193);
                m_workerProgressWindow.Show();
            }
            else
            {
                openSettingsWindow();
            }
        }

        /// <summary>
        /// Shows the settings dialog modally. On a true result the new settings are stored on a
        /// worker task with a progress window, while the font changes are applied at once on the
        /// GUI thread.
        /// </summary>
        private void openSettingsWindow()
        {
            m_doOpenSettingsWindow = false;
            SettingsWindow settingsWindow = new SettingsWindow(this, m_controller.Settings, paintView.FontFamily, paintView.FontSize);
            Nullable<bool> settingsWindowResult = settingsWindow.ShowDialog();
            if (settingsWindowResult.GetValueOrDefault() && settingsWindowResult.HasValue)
            {
                // store settings
                this.newWorkerThread(doWork_ControllerStoreNewSettings, runWorkerCompleted_ControllerStoreNewSettings, Properties.Resources.S00163, Properties.Resources.S00164, settingsWindow.NewSettings);
                // set visual settings
                paintView.FontFamily = settingsWindow.VisualSettings.FontFamily;
                paintView.FontSize = settingsWindow.VisualSettings.FontSize;
            }
            this.guiSettings();
        }

        /// <summary>
        /// Checks whether the pictures have to be updated and starts a worker task to reload them, if necessary.
        /// </summary>
        private void CheckForChangedPictures()
        {
            string RegSubKey = "Software\\NormeFen\\Kundendaten";
            DateTime changeDateTime;
            // A missing or unparsable registry value counts as no change, so the pictures are
            // treated as loaded.
            if (DateTime.TryParse(Auxiliary.GetRegistryValue(RegSubKey, "PictureChangeDateTime"), out changeDateTime))
            {
                // A reload is needed when the logo or signature file is missing, or when the
                // registry time is later than the time saved after the last reload.
                if (!System.IO.File.Exists(m_controller.Settings.LogoFilename) || !System.IO.File.Exists(m_controller.Settings.SignatureFilename) || changeDateTime > Properties.Settings.Default.InternPictureChangeDateTime)
                {
                    //the logofiles don't exist or the registry entries that the mt-system needs are a new version as the corresponding entries in the ZTA-system.
                    //-> load pictures new (and because this is potentially timeconsuming use a thread)
                    m_arePicturesLoaded = false;
                    // The flag stays false until this task's doWork sets it; btnMenu_Click then
                    // defers the settings window to the completed handler.
                    newWorkerThread(doWork_ControllerUpdatePictureSettings, runWorkerCompleted_ControllerUpdatePictureSettings, Properties.Resources.S00193, Properties.Resources.S00194);
                }
                else
                {
                    m_arePicturesLoaded = true;
                }
            }
            else
            {
                m_arePicturesLoaded = true;
            }
        }

        /// <summary>
        /// Each test button hides the volume window first, selects its test in the controller and
        /// then redraws.
        /// </summary>
        private void btnOrderAuditiv_Click(object sender, RoutedEventArgs ev)
        {
            m_audioVolumeWindow.Hide();
            m_controller.chooseTestOrderAuditiv();
            this.guiSettings();
        }

        private void btnPitch_Click(object sender, RoutedEventArgs ev)
        {
            m_audioVolumeWindow.Hide();
            m_controller.chooseTestPitch();
            this.guiSettings();
        }

        private void btnSequence_Click(object sender, RoutedEventArgs ev)
        {
            m_audioVolumeWindow.Hide();
            m_controller.chooseTestSequence();
            this.guiSettings();
        }

        #region Button Statuses

        /// <summary>
        /// Picture and tooltip depend on the selected test: OrderAuditiv uses a left/right picture,
        /// Pitch the first of two, Sequence the first of three. With no test selected only
        /// visibility is set.
        /// </summary>
        private void setLeftButtonContent()
        {
            Button button = btnLeft;
            button.Visibility = (Controller.IsLowLevelTest ? Visibility.Visible : Visibility.Hidden);

            if (Controller.IsTestOrderAuditiv)
            {
                setButtonPicture(button, "btnLeftOf2", button.IsEnabled);
                button.ToolTip = Properties.Resources.S00156;
                return;
            }

            if (Controller.IsTestPitch)
            {
                setButtonPicture(button, "btnFirstOf2", button.IsEnabled);
                button.ToolTip = Properties.Resources.S00157;
                return;
            }

            if (Controller.IsTestSequence)
            {
                setButtonPicture(button, "btnFirstOf3", button.IsEnabled);
                button.ToolTip = Properties.Resources.S00158;
                return;
            }
        }

        /// <summary>
        /// The middle button is used only by the Sequence test; for the two-choice tests it is
        /// Collapsed.
        /// </summary>
        private void setMiddleButtonContent()
        {
            Button button = btnMiddle;

            if (Controller.IsTestOrderAuditiv)
            {
                button.Visibility = Visibility.Collapsed;
                return;
            }

            if (Controller.IsTestPitch)
            {
                button.Visibility = Visibility.Collapsed;
                return;
            }
  
            if (Controller.IsTestSequence)
            {
                // Shown only while in a low-level test, so selecting Sequence outside a test step
                // leaves the button hidden.
                button.Visibility = (Controller.IsLowLevelTest ? Visibility.Visible : Visibility.Hidden);
                setButtonPicture(button, "btnSecondOf3", button.IsEnabled);
                button.ToolTip = Properties.Resources.S00159;
                return;
            }
        }

        private void setRightButtonContent()
        {
            Button button = btnRight;
            // Set on every call, so switching to a non-test step hides the button even when no
            // test branch matches.
            button.Visibility = (Controller.IsLowLevelTest ? Visibility.Visible : Visibility.Hidden);

            if (Controller.IsTestOrderAuditiv)
            {
                setButtonPicture(button, "btnRightOf2", button.IsEnabled);
                button.ToolTip = Properties.Resources.S00160;
                return;
            }

            if (Controller.IsTestPitch)
            {
                setButtonPicture(button, "btnSecondOf2", button.IsEnabled);
                button.ToolTip = Properties.Resources.S00161;
                return;
            }

            if (Controller.IsTestSequence)
            {
                setButtonPicture(button, "btnThirdOf3", button.IsEnabled);
                button.ToolTip = Properties.Resources.S00162;
                return;
            }
        }

        /// <summary>
        /// Re-runs the content setter so the picture switches between its _a and _d variants
        /// whenever IsEnabled changes, including changes made by bindings.
        /// </summary>
        private void btnLeft_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs ev)
        {
            this.setLeftButtonContent();
        }

        private void btnMiddle_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs ev)
        {
            this.setMiddleButtonContent();
        }

        private void btnRight_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs ev)
        {
            this.setRightButtonContent();
        }

        #endregion

        /// <summary>
        /// The answer buttons only forward the choice to the controller without redrawing here.
        /// </summary>
        private void btnRight_Click(object sender, RoutedEventArgs ev)
        {
            m_controller.userInputRight();
        }

        private void btnMiddle_Click(object sender, RoutedEventArgs ev)
        {
            m_controller.userInputMiddle();
        }

        private void btnLeft_Click(object sender, RoutedEventArgs ev)
        {
            m_controller.userInputLeft();
        }

        /// <summary>
        /// Asks the controller to repeat the current item.
        /// </summary>
        private void btnRepeat_Click(object sender, RoutedEventArgs e)
        {
            m_controller.userInputRetry();
        }

        /// <summary>
        /// Both the .wmv and the .png must exist under the media directory's video folder for the
        /// culture. "Intro" with language "de" checks video\de\Intro.wmv and video\de\Intro.png.
        /// </summary>
        private bool existsTestVideo(string fileName)
        {
            string videoDir = m_controller.MediaDirectory + "\\video\\" + App.Culture.TwoLetterISOLanguageName + "\\";
            string fullFileName = videoDir + fileName + ".wmv";
            bool wmvVideoFlag = System.IO.File.Exists(fullFileName);
            fullFileName = videoDir + fileName + ".png";
            bool pngFlag = System.IO.File.Exists(fullFileName);
            
            return (wmvVideoFlag && pngFlag);
        }

        /// <summary>
        /// Closes any open viewer first, then passes the video, its picture and the player's output
        /// device name to a new viewer.
        /// </summary>
        private void showTestVideo(string fileName)
        {
            if (m_videoViewerWindow != null)
            {
                m_videoViewerWindow.Close();
                m_videoViewerWindow = null;
            }
            string videoDir = m_controller.MediaDirectory + "\\video\\" + App.Culture.TwoLetterISOLanguageName + "\\";
            string wmvFileName = videoDir + fileName + ".wmv";
            m_videoViewerWindow = new VideoViewer(wmvFileName, videoDir + fileName + ".png", m_controller.m_audioPlayer.OutputDeviceName);

            // A false result from LocationFromProperty falls back to centring on the screen.
            if (!Auxiliary.LocationFromProperty(m_videoViewerWindow, "VideoViewer"))
            {
                m_videoViewerWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            }

            m_videoViewerWindow.Show();
        }

        /// <summary>
        /// Plays the intro video at the instruction step, otherwise the video of the selected test.
        /// An unknown test type throws NotImplementedException.
        /// </summary>
        private void btnMulti01_Click(object sender, RoutedEventArgs ev)
        {
            this.guiSettings();
            if (Controller.IsStepInstruction)
            {
                this.showTestVideo("Intro");
                return;
            }

            switch (Controller.CurrentTest.Type)
            {
                case CentralAudiometerTest.TestType.OrderAuditiv:
                    showTestVideo("Hörtakt");
                    break;

                case CentralAudiometerTest.TestType.Pitch:
                    showTestVideo("Tonhöhe");
                    break;

                case CentralAudiometerTest.TestType.Sequence:
                    this.showTestVideo("Tonfolge");
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        private void btnMulti01_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs ev)
        {
            this.multi01ButtonSettings();
        }

        /// <summary>
        /// Starts as Collapsed and is shown only at the instruction step or in a low-level test.
        /// There it is enabled only when the matching video and picture files exist; in every other
        /// step it stays collapsed and disabled.
        /// </summary>
        private void multi01ButtonSettings()
        {
            Button button = btnMulti01;
            button.Visibility = Visibility.Collapsed;
            if (Controller.IsStepInstruction)
            {
                button.Visibility = Visibility.Visible;
                button.IsEnabled = this.existsTestVideo("Intro");
                setButtonPicture(button, "btnVideoInfo", button.IsEnabled);
                button.ToolTip = Properties.Resources.S00165;
                return;
            }

            if (Controller.IsLowLevelTest)
            {
                button.Visibility = Visibility.Visible;
                switch (Controller.CurrentTest.Type)
                {
                    case CentralAudiometerTest.TestType.OrderAuditiv:
                        button.IsEnabled = this.existsTestVideo("Hörtakt");
                        break;

                    case CentralAudiometerTest.TestType.Pitch:
                        button.IsEnabled = this.existsTestVideo("Tonhöhe");
                        break;

                    case CentralAudiometerTest.TestType.Sequence:
                        button.IsEnabled = this.existsTestVideo("Tonfolge");
                        break;

                    default:
                        throw new NotImplementedException();
                }

                setButtonPicture(button, "btnVideoInfo", button.IsEnabled);
                button.ToolTip = Properties.Resources.S00166;
                return;
            }

            button.IsEnabled = false;
        }

        private void btnMulti02_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs ev)
        {
            this.multi02ButtonSettings();
        }

        /// <summary>
        /// At the instruction step it opens the intro presentation with its associated program. In
        /// a test step it toggles the audio check between start and stop. It redraws afterwards
        /// either way.
        /// </summary>
        private void btnMulti02_Click(object sender, RoutedEventArgs ev)
        {
            if (Controller.IsStepInstruction)
            {
                Process.Start(m_ppsIntroFileName);
            }
            else if (Controller.IsLowLevelTest)
            {
                if (!Controller.IsAudioTestRunning)
                {
                    m_controller.startAudioTest();
                }
                else
                {
                    m_controller.stop(); 
                }
            }
            this.guiSettings();
        }

        /// <summary>
        /// The same button is a presentation launcher at the instruction step and an audio-check
        /// button in test steps; in every other step it is collapsed.
        /// </summary>
        private void multi02ButtonSettings()
        {
            Button button = btnMulti02;
            if (Controller.IsStepInstruction)
            {
                button.Visibility = Visibility.Visible;
                button.IsEnabled = !Controller.IsTestRunning &&
                                   System.IO.File.Exists(m_ppsIntroFileName);
                setButtonPicture(button, "btnAuxInfo", button.IsEnabled);
                button.ToolTip = Properties.Resources.S00167;
            }
            else if (Controller.IsLowLevelTest)
            {
                button.Visibility = Visibility.Visible;
                button.IsEnabled = !Controller.IsTestRunning;
                setButtonPicture(button, "btnAudioTest", button.IsEnabled);
                button.ToolTip = Properties.Resources.S00168;
            }
            else
            {
               button.Visibility = Visibility.Collapsed;
            }
        }

        private void btnMulti03_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs ev)
        {
            this.multi03ButtonSettings();
        }

        /// <summary>
        /// Start is allowed in a low-level test, the headphone step or the analysis step, and only
        /// while no test runs. In the analysis step it leads to report creation through
        /// btnMulti03_Click.
        /// </summary>
        private void CanExecuteStart(object sender, CanExecuteRoutedEventArgs e)
        {
            Auxiliary.logprintLine(_logLevel, "CanExecuteStart 000");
            if (Controller.IsLowLevelTest || Controller.IsStepHeadphoneTest || Controller.IsStepAnalysis)
            {
                Auxiliary.logprintLine(_logLevel, "CanExecuteStart 010");
                if (!Controller.IsTestRunning)
                {
                    Auxiliary.logprintLine(_logLevel, "CanExecuteStart 020: true");
                    e.CanExecute = true;
                }
                else
                {
                    Auxiliary.logprintLine(_logLevel, "CanExecuteStart 030: false");
                    e.CanExecute = false;
                }
            }
            else
            {
                Auxiliary.logprintLine(_logLevel, "CanExecuteStart 040: false");
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Stop is allowed in the same steps while either a test or the audio check runs.
        /// </summary>
        private void CanExecuteStop(object sender, CanExecuteRoutedEventArgs e)
        {
            Auxiliary.logprintLine(_logLevel, "CanExecuteStop 000");
            if (Controller.IsLowLevelTest || Controller.IsStepHeadphoneTest || Controller.IsStepAnalysis)
            {
                Auxiliary.logprintLine(_logLevel, "CanExecuteStop 010");
                if (Controller.IsTestRunning || Controller.IsAudioTestRunning )
                {
                    Auxiliary.logprintLine(_logLevel, "CanExecuteStop 020: true");
                    e.CanExecute = true;
                }
                else
                {
                    Auxiliary.logprintLine(_logLevel, "CanExecuteStop 030: false");
                    e.CanExecute = false;
                }
            }
            else
            {
                Auxiliary.logprintLine(_logLevel, "CanExecuteStop 040: false");
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// In test and headphone steps it toggles the test. Restarting a low-level test that
        /// already has results needs a Yes first; No or Cancel leave it untouched. In the analysis
        /// step it starts the report export unless a worker is busy.
        /// </summary>
        private void btnMulti03_Click(object sender, RoutedEventArgs ev)
        {
            Auxiliary.logprintLine(_logLevel, "btnMulti03_Click 000");
            if (Controller.IsLowLevelTest || Controller.IsStepHeadphoneTest)
            {
                if (Controller.IsLowLevelTest && !Controller.IsTestEmpty && !Controller.IsTestRunning)
                {
                    MessageBoxResult result = MessageBox.Show(ZentralAudiometer.Properties.Resources.S00169, ZentralAudiometer.Properties.Resources.S00170, MessageBoxButton.YesNoCancel);

                    if (result != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }
                if (!Controller.IsTestRunning)
                {
                    m_controller.start();
                }
                else
                {
                    m_controller.stop(); 
                }
            }
            else if (Controller.IsStepAnalysis)
            {
                if (m_backgroundWorker == null)
                {
                    // An export needs at least one test result and a valid client; otherwise a
                    // warning is shown and no task starts.
                    if (Controller.AreLowLevelTestsEmpty)
                    {
                        MessageBox.Show(ZentralAudiometer.Properties.Resources.S00171, ZentralAudiometer.Properties.Resources.S00172, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                    else if (!Controller.CurrentClient.IsValid)
                    {
                        MessageBox.Show(ZentralAudiometer.Properties.Resources.S00173, ZentralAudiometer.Properties.Resources.S00174, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                    // Set before the redraw so buttonSettings disables navigation during the
                    // export; runWorkerCompleted_ControllerExport clears it.
                    Controller.IsReportCreationRunning = true;
                    this.guiSettings();
                    newWorkerThread(doWork_ControllerExport, runWorkerCompleted_ControllerExport, ZentralAudiometer.Properties.Resources.S00175, ZentralAudiometer.Properties.Resources.S00176);
                }
                else
                {
                    // While any worker task is busy, such as the startup import, the request is
                    // only logged and dropped.
                    Auxiliary.logprintLine(1, "Backgroundworker kann nicht starten, da er noch verwendet wird.");
                }
            }

            this.guiSettings();
        }

        /// <summary>
        /// In test and headphone steps the button is always enabled and shows start or stop
        /// according to IsTestRunning. In the analysis step it creates the report and is disabled
        /// while one is being created or the startup import is unfinished.
        /// </summary>
        private void multi03ButtonSettings()
        {
            Button button = btnMulti03;
            if( Controller.IsLowLevelTest || Controller.IsStepHeadphoneTest)
            {
                button.Visibility = Visibility.Visible;
                button.IsEnabled = true;
                if (!Controller.IsTestRunning)
                {
                    setButtonPicture(button, "btnStart", button.IsEnabled);
                    button.ToolTip = Properties.Resources.S00177;                 
                }
                else
                {  
                    setButtonPicture(button, "btnStop", button.IsEnabled);
                    button.ToolTip = Properties.Resources.S00178;                   
                }
            }
            else if (Controller.IsStepAnalysis)
            {
                button.Visibility = Visibility.Visible;
                button.IsEnabled = !Controller.IsReportCreationRunning && !App.DoWaitForBelreriaInit;
                setButtonPicture(button, "btnCreateReport", button.IsEnabled);
                button.ToolTip = Properties.Resources.S00179;               
            }
            else
            {
                button.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// In test and headphone steps it recreates the volume window each time, at its stored
        /// location or next to the button. In the analysis step, after a Yes, it clears all test
        /// results and replaces the client with an empty one.
        /// </summary>
        private void btnMulti04_Click(object sender, RoutedEventArgs ev)
        {
            if (Controller.IsLowLevelTest || Controller.IsStepHeadphoneTest)
            {
                m_audioVolumeWindow.Close();
                m_audioVolumeWindow = null;
                m_audioVolumeWindow = new AudioVolumeWindow(m_controller.AudioPlayer);
                if (!Auxiliary.LocationFromProperty(m_audioVolumeWindow, "AudioVolumeWindow"))
                {
                    // Offsets of minus the window's width and height, plus btnMulti01's height,
                    // place the window relative to btnMulti04's top-left corner. The screen point
                    // is then multiplied by the scaling factor and truncated to whole units.
                    System.Windows.Point ptTopRight = btnMulti04.PointToScreen(new Point(-m_audioVolumeWindow.Width, -m_audioVolumeWindow.Height + btnMulti01.ActualHeight));
                    m_audioVolumeWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                    m_audioVolumeWindow.Left = (int)(ptTopRight.X * Auxiliary.getScalingFactor());
                    m_audioVolumeWindow.Top = (int)(ptTopRight.Y * Auxiliary.getScalingFactor());
                }
                m_audioVolumeWindow.Show();

                // Set after Show so the volume window stays above non-topmost windows such as the
                // main window.
                m_audioVolumeWindow.Topmost = true;
            }
            else if (Controller.IsStepAnalysis)
            {

                MessageBoxResult result = MessageBox.Show(ZentralAudiometer.Properties.Resources.S00180, ZentralAudiometer.Properties.Resources.S00181, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    m_controller.resetTests();
                    m_controller.CurrentClient = new Client();
                    // The button must be rebound because the client object was replaced.
                    this.btnClientData.DataContext = Controller.CurrentClient;
                }
            }
            this.guiSettings();   
        }

        /// <summary>
        /// In a low-level test this is a volume button disabled while the test runs, and in the
        /// headphone step a volume button that is always enabled. In the analysis step it is a
        /// reset button, enabled when results or a client exist and no report is being created.
        /// </summary>
        private void multi04ButtonSettings()
        {
            Button button = btnMulti04;
            if (Controller.IsLowLevelTest)
            {
                button.Visibility = Visibility.Visible;
                button.IsEnabled = !Controller.IsTestRunning;
                setButtonPicture(button, "btnVolume", button.IsEnabled);
                button.ToolTip = Properties.Resources.S00182; 
            }
            else if (Controller.IsStepHeadphoneTest)
            {
                button.Visibility = Visibility.Visible;
                button.IsEnabled = true; 
                setButtonPicture(button, "btnVolume", button.IsEnabled);
                button.ToolTip = Properties.Resources.S00183; 
            }
            else if (Controller.IsStepAnalysis)
            {
                button.Visibility = Visibility.Visible;
                button.IsEnabled = (!Controller.AreLowLevelTestsEmpty || !Controller.CurrentClient.IsEmpty) && !Controller.IsReportCreationRunning;
                setButtonPicture(button, "btnReset", button.IsEnabled);
                button.ToolTip = Properties.Resources.S00184;
            }
            else
            {
                button.Visibility = Visibility.Collapsed;
            }
        }

        private void btnMulti04_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Moves back one step by calling the target step's click handler. From the headphone step
        /// it first opens the client data if no client exists, then goes to the instruction step.
        /// At None and Instruction it does nothing.
        /// </summary>
        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            switch (m_controller.Step)
            {
                case CentralAudiometerController.StepType.Headphone:
                    if (m_controller.CurrentClient.IsEmpty)
                    {
                        btnClientData_Click(this, new RoutedEventArgs());
                    }
                    btnIntro_Click(this, new RoutedEventArgs());
                    break;

                case CentralAudiometerController.StepType.OrderAuditiv:
                    btnHeadphone_Click(this, new RoutedEventArgs());
                    break;

                case CentralAudiometerController.StepType.Pitch:
                    btnOrderAuditiv_Click(this, new RoutedEventArgs());
                    break;

                case CentralAudiometerController.StepType.Sequence:
                    btnPitch_Click(this, new RoutedEventArgs());
                    break;

                case CentralAudiometerController.StepType.Analysis:
                    btnSequence_Click(this, new RoutedEventArgs());
                    break;

                case CentralAudiometerController.StepType.None:
                case CentralAudiometerController.StepType.Instruction:
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Moves one step forward by calling the target step's click handler. At the analysis step
        /// it creates the report if none exists yet; otherwise it offers the reset and returns to
        /// the instruction step.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            switch (m_controller.Step)
            {
                case CentralAudiometerController.StepType.None:
                    btnIntro_Click(this, new RoutedEventArgs());
                    break;

                case CentralAudiometerController.StepType.Instruction:
                    if (m_controller.CurrentClient.IsEmpty)
                    {
                        // If the list is loaded, the modal client window blocks until it closes
                        // and the headphone step follows. If not, the window is deferred and the
                        // headphone step is shown at once.
                        btnClientData_Click(this, new RoutedEventArgs());
                    }
                    btnHeadphone_Click(this, new RoutedEventArgs());
                    break;

                case CentralAudiometerController.StepType.Headphone:
                    btnOrderAuditiv_Click(this, new RoutedEventArgs());
                    break;

                case CentralAudiometerController.StepType.OrderAuditiv:
                    btnPitch_Click(this, new RoutedEventArgs());
                    break;

                case CentralAudiometerController.StepType.Pitch:
                    btnSequence_Click(this, new RoutedEventArgs());
                    break;

                case CentralAudiometerController.StepType.Sequence:
                    btnEvaluate_Click(this, new RoutedEventArgs());
                    break;

                case CentralAudiometerController.StepType.Analysis:
                    if (!m_controller.IsReportCreated)
                    {
                        btnMulti03_Click(this, new RoutedEventArgs());
                    }
                    else
                    {
                        btnMulti04_Click(this, new RoutedEventArgs());
                        btnIntro_Click(this, new RoutedEventArgs());
                    }
                    break;

                default:
                    throw new NotImplementedException();
            }
        }
        #endregion

        #region Threading
        /// <summary>
        /// Queue for worker tasks.
        /// Never call members of this class from a thread other than the main GUI thread.
        /// </summary>
        private class WorkerTaskQueue : Queue<WorkerTask>
        {
            public WorkerTaskQueue() : base() { }
            /// <summary>
            /// True when no task is queued or running, since the running task stays at the head.
            /// </summary>
            public bool IsEmpty { get { return (this.Count == 0); } }
        }

        /// <summary>
        /// One worker task which is executed in an extra thread.
        /// Never call members of this class from a thread other than the main GUI thread.
        /// </summary>
        internal class WorkerTask
        {
            /// <summary>
            /// Bundles everything startWorkerTask needs. A progress window is shown only when both
            /// title and message are non-null.
            /// </summary>
            public WorkerTask(Action<object, DoWorkEventArgs> doWorkEventHandler, Action<object, RunWorkerCompletedEventArgs> runWorkerCompletedEventHandler, String progressMessage, String progressTitle, Object runWorkerArgument)
            {
                DoWorkEventHandler = doWorkEventHandler;
                RunWorkerCompletedEventHandler = runWorkerCompletedEventHandler;
                ProgressMessage = progressMessage;
                ProgressTitle = progressTitle;
                RunWorkerArgument = runWorkerArgument;
            }
            internal Action<object, DoWorkEventArgs> DoWorkEventHandler;
            internal Action<object, RunWorkerCompletedEventArgs> RunWorkerCompletedEventHandler;
            internal String ProgressMessage;
            internal String ProgressTitle;
            internal Object RunWorkerArgument;
        }

        

        /// <summary>
        /// Appends a worker task to m_workerTaskQueue and starts it, if the queue is empty.
        /// The method must be called from the GUI thread!
        /// </summary>
        /// <param name="doWorkEventHandler">The method that shall be executed.</param>
        /// <param name="runWorkerCompletedEventHandler">The method that shall be executed if doWork is completed.</param>
        /// <param name="progressMessage">Message that will be shown in the worker progress window. Set to null, if no worker progress window shall be shown.</param>
        /// <param name="progressTitle">Title of the worker progress window. Set to null, if no worker progress window shall be shown.</param>
        /// <param name="runWorkerArgument">Argument that doWork receives.</param>
        public void newWorkerThread(Action<object, DoWorkEventArgs> doWorkEventHandler, Action<object, RunWorkerCompletedEventArgs> runWorkerCompletedEventHandler, String progressMessage, String progressTitle, Object runWorkerArgument)
        {
            // The task is only wrapped here; the queue decides below whether it runs now or waits.
            WorkerTask workerTask = new WorkerTask(doWorkEventHandler, runWorkerCompletedEventHandler, progressMessage, progressTitle, runWorkerArgument);

            // An empty queue means no task runs, so the new task is enqueued and started at once.
            // It stays at the head until its completed handler dequeues it.
            if (m_workerTaskQueue.IsEmpty)
            {
                //the queue is empty, so start doWork
                appendWorkerTask(workerTask);
                startWorkerTask(workerTask);
            }
            else
            {
                // A task is already running, so a generic waiting window is shown if none is open.
                // The new task starts later from startNextWorkerTask.
                if (m_workerProgressWindow == null)
                {
                    m_workerProgressWindow = new WorkerProgressWindow();
                    m_workerProgressWindow.setText(Properties.Resources.S00195);
                    m_workerProgressWindow.Title = Properties.Resources.S00196;
                    m_workerProgressWindow.Show();
                }
                appendWorkerTask(workerTask);
            }
        }

        /// <summary>
        /// Appends a task to the m_workerTaskQueue.
        /// This must be called from the GUI thread only!
        /// </summary>
        /// <param name="task"></param>
        private void appendWorkerTask(WorkerTask task)
        {
            m_workerTaskQueue.Enqueue(task);
        }

        /// <summary>
        /// Called at the end of every completed handler: it removes the finished task at the head
        /// and starts the next one found by Peek, leaving it at the head while it runs. With a
        /// queue of [A, B], finishing A starts B and leaves [B]; finishing B empties the queue and
        /// starts nothing. Dequeue throws on an empty queue, so this must run only after a queued
        /// task.
        /// </summary>
        private void startNextWorkerTask()
        {
            //throw first worker task
            m_workerTaskQueue.Dequeue();
            if (!m_workerTaskQueue.IsEmpty)
            {
                WorkerTask pendingWorkerTask = m_workerTaskQueue.Peek();
                startWorkerTask(pendingWorkerTask);
            }
        }

        /// <summary>
        /// Starts doWork as described by task without appending a task in m_workerTaskQueue.
        /// </summary>
        /// <param name="task"></param>
        private void startWorkerTask(WorkerTask task)
        {
            // Overwrites the shared fields for this task. The previous worker must already have
            // been disposed and set to null by its completed handler.
            m_backgroundWorker = new BackgroundWorker();
            m_resetEvent = new AutoResetEvent(false);
            m_backgroundWorker.WorkerSupportsCancellation = true;
            m_backgroundWorker.WorkerReportsProgress = true;
            m_backgroundWorker.DoWork += new DoWorkEventHandler(task.DoWorkEventHandler);
            m_backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(progressChanged);
            m_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(task.RunWorkerCompletedEventHandler);
            // A progress window appears only when both title and message are given. It replaces
            // any waiting window opened by newWorkerThread.
            if ((task.ProgressTitle != null) && (task.ProgressMessage != null))
            {
                App.startWaitCursor();
                if (m_workerProgressWindow != null)
                {
                    m_workerProgressWindow.Close();
                    m_workerProgressWindow = null;
                }
                m_workerProgressWindow = new WorkerProgressWindow();
                m_workerProgressWindow.Title = task.ProgressTitle;
                m_workerProgressWindow.setText(task.ProgressMessage);
                m_workerProgressWindow.Show();
            }

            // A null argument uses the parameterless overload, so ea.Argument is null in doWork
            // either way.
            if (task.RunWorkerArgument == null)
            {
                m_backgroundWorker.RunWorkerAsync();
            }
            else
            {
                m_backgroundWorker.RunWorkerAsync(task.RunWorkerArgument);
            }
        }

        /// <summary>
        /// Adds a workertask to m_workerTaskQueue and starts it, if m_workerTaskQueue is empty and otherwise waits until the task is started via the worker complete thread method.
        /// This function has to be called from the GUI thread!
        /// </summary>
        /// <param name="doWork"></param>
        /// <param name="runWorkerCompleted"></param>
        /// <param name="progressMessage"></param>
        /// <param name="progressTitle"></param>
        private void newWorkerThread(Action<object, DoWorkEventArgs> doWork, Action<object, RunWorkerCompletedEventArgs> runWorkerCompleted, String progressMessage, String progressTitle)
        {
            // Overload for a task with a progress window and no argument.
            newWorkerThread(doWork, runWorkerCompleted, progressMessage, progressTitle, null);
        }

        private void newWorkerThread(Action<object, DoWorkEventArgs> doWork, Action<object, RunWorkerCompletedEventArgs> runWorkerCompleted, Object runWorkerArgument)
        {
            // Overload for a task with an argument and no progress window.
            newWorkerThread(doWork, runWorkerCompleted, null, null, runWorkerArgument);
        }

        private void newWorkerThread(Action<object, DoWorkEventArgs> doWork, Action<object, RunWorkerCompletedEventArgs> runWorkerCompleted)
        {
            // Overload for a silent task without argument, as used for the startup import.
            newWorkerThread(doWork, runWorkerCompleted, null, null, null);
        }

        /// <summary>
        /// Forwards progress reports to whichever progress window is currently open.
        /// BackgroundWorker raises this on the GUI thread because the worker was created there.
        /// </summary>
        internal void progressChanged(object sender, ProgressChangedEventArgs ea)
        {
            if (m_workerProgressWindow != null)
            {
                m_workerProgressWindow.worker_ProgressChanged(sender, ea);
            }
        }

        #region doWork_ControllerExport, runWorkerCompleted_ControllerExport

        /// <summary>
        /// Runs on the worker thread. An exception from export is caught and its message kept for
        /// the completed handler, so it never reaches ea.Error.
        /// </summary>
        private void doWork_ControllerExport(object sender, DoWorkEventArgs ea)
        {
            _exportErrorMessage = null;

            try
            {
                m_controller.export();
            }
            catch (Exception ex)
            {
                _exportErrorMessage = ex.Message;
                m_backgroundWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Closes the progress window, restores the cursor, reports any stored export error, clears
        /// the report flag and redraws. The worker is disposed before startNextWorkerTask because
        /// that method assigns a new worker to the same field.
        /// </summary>
        private void runWorkerCompleted_ControllerExport(object sender, RunWorkerCompletedEventArgs ea)
        {
            if (m_workerProgressWindow != null)
            {
                m_workerProgressWindow.worker_RunWorkerCompleted(sender, ea);
            }
            App.stopWaitCursor();

            if (_exportErrorMessage != null)
            {
                MessageBox.Show(ZentralAudiometer.Properties.Resources.S00185 + Environment.NewLine + _exportErrorMessage, ZentralAudiometer.Properties.Resources.S00186, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            
            m_controller.IsReportCreationRunning = false;
            guiSettings();
            if (m_backgroundWorker != null)
            {
                m_backgroundWorker.Dispose();
                m_backgroundWorker = null;
            }
            startNextWorkerTask();
        }

        #endregion

        #region doWork_ControllerImportBelreriaData, runWorkerCompleted_ControllerImportBelreriaData

        /// <summary>
        /// Runs on the worker thread at startup. It asks BelreriaDemand to write the client list
        /// and salutation into files in the export directory, then reads them back. Blank
        /// salutation settings get resource defaults, and if any default was filled the settings
        /// are saved and sent back with an import command.
        /// </summary>
        private void doWork_ControllerImportBelreriaData(object sender, DoWorkEventArgs ea)
        {
            //clientlist
            BelreriaDemand belreriaDemand = new BelreriaDemand();
            string exportFileName = m_controller.getExportDirectory() + @"\ClientList.txt";
            belreriaDemand.addCommand_ExportClientList(exportFileName);
            //salutation
            string exportFileNameSalutation = m_controller.getExportDirectory() + @"\Salutation.txt";
            belreriaDemand.addCommand_ExportSalutation(exportFileNameSalutation);
            //execute
            belreriaDemand.execute();
            //import
            m_controller.readCompleteClientList(exportFileName);
            // Set right after the list is read, so it does not depend on the salutation steps
            // below. If anything before this throws, the completed handler sets it instead.
            m_isClientListLoaded = true;
            m_controller.readSalutation(exportFileNameSalutation);
            //some settings
            bool settingsChanged = false;
            CentralAudiometerSettings newSettings = new CentralAudiometerSettings();
            newSettings.SalutationAddressFemale = Properties.Settings.Default.SalutationAddressFemale;
            newSettings.SalutationAddressMale = Properties.Settings.Default.SalutationAddressMale;
            newSettings.SalutationLetterFemale = Properties.Settings.Default.SalutationLetterFemale;
            newSettings.SalutationLetterMale = Properties.Settings.Default.SalutationLetterMale;
            // Each blank or whitespace-only value is replaced with its resource text both in the
            // settings store and in newSettings, which is what gets sent back.
            if (String.IsNullOrWhiteSpace(Properties.Settings.Default.SalutationAddressFemale))
            {
                newSettings.SalutationAddressFemale = Properties.Settings.Default.SalutationAddressFemale = Properties.Resources.S00307;
                settingsChanged = true;
            }
            if (String.IsNullOrWhiteSpace(Properties.Settings.Default.SalutationAddressMale))
            {
                newSettings.SalutationAddressMale = Properties.Settings.Default.SalutationAddressMale = Properties.Resources.S00306;
                settingsChanged = true;
            }
            if (String.IsNullOrWhiteSpace(Properties.Settings.Default.SalutationLetterFemale))
            {
                newSettings.SalutationLetterFemale = Properties.Settings.Default.SalutationLetterFemale = Properties.Resources.S00309;
                settingsChanged = true;
            }
            if (String.IsNullOrWhiteSpace(Properties.Settings.Default.SalutationLetterMale))
            {
                newSettings.SalutationLetterMale = Properties.Settings.Default.SalutationLetterMale = Properties.Resources.S00308;
                settingsChanged = true;
            }
            if (String.IsNullOrWhiteSpace(Properties.Settings.Default.ReportTemplateID))
            {
                // A blank report template ID also gets a fixed default, but that value is not part
                // of newSettings.
                Properties.Settings.Default.ReportTemplateID = "4000800001";
                settingsChanged = true;
            }
            if (settingsChanged)
            {
                Properties.Settings.Default.Save();

                BelreriaDemand salutationDemand = new BelreriaDemand();
                salutationDemand.addCommand_ImportSalutation(newSettings);
                salutationDemand.execute();
            }
        }

        /// <summary>
        /// On error the exception is only logged, and the client list is marked loaded anyway so
        /// deferred clicks can proceed. The startup-wait flag is then cleared, and a deferred
        /// client-data request takes precedence over a deferred settings request.
        /// </summary>
        private void runWorkerCompleted_ControllerImportBelreriaData(object sender, RunWorkerCompletedEventArgs ea)
        {
            if (m_workerProgressWindow != null)
            {
                m_workerProgressWindow.worker_RunWorkerCompleted(sender, ea);
            }
            App.stopWaitCursor();
            if (ea.Error != null)
            {
                Auxiliary.logprintLine(1, "runWorkerCompleted_ControllerImportBelreriaData: " + ea.Error.Message);
                m_isClientListLoaded = true;
            }
            App.DoWaitForBelreriaInit = false;
            guiSettings();
            if (m_doOpenClientDataWindow)
            {
                openClientDataWindow();
            }
            else if (m_doOpenSettingsWindow)
            {
                openSettingsWindow();
            }
            if (m_backgroundWorker != null)
            {
                m_backgroundWorker.Dispose();
                m_backgroundWorker = null;
            }
            startNextWorkerTask();
        }

        #endregion

        #region doWork_ControllerStoreNewSettings, runWorkerCompleted_ControllerStoreNewSettings

        /// <summary>
        /// Stores the settings that openSettingsWindow passed as the RunWorkerAsync argument.
        /// </summary>
        private void doWork_ControllerStoreNewSettings(object sender, DoWorkEventArgs ea)
        {
            m_controller.storeNewSettings((CentralAudiometerSettings)ea.Argument);

            m_resetEvent.Set();
        }

        /// <summary>
        /// Uses the same cleanup order as the other completed handlers: progress window, cursor,
        /// redraw, dispose, next task.
        /// </summary>
        private void runWorkerCompleted_ControllerStoreNewSettings(object sender, RunWorkerCompletedEventArgs ea)
        {
            if (m_workerProgressWindow != null)
            {
                m_workerProgressWindow.worker_RunWorkerCompleted(sender, ea);
            }
            App.stopWaitCursor();
            guiSettings();
            if (m_backgroundWorker != null)
            {
                m_backgroundWorker.Dispose();
                m_backgroundWorker = null;
            }
            startNextWorkerTask();
        }
        #endregion

        #region doWork_ControllerUpdatePictureSettings, runWorkerCompleted_ControllerUpdatePictureSettings

        /// <summary>
        /// Reloads the pictures, then copies the registry change time into the settings so
        /// CheckForChangedPictures sees no change next time. The value is persisted by the next
        /// Settings.Save, for example in SavePropertiesSettings on close.
        /// </summary>
        private void doWork_ControllerUpdatePictureSettings(object sender, DoWorkEventArgs ea)
        {
            m_controller.updatePictureSettings();
            DateTime newDateTime;
            if (DateTime.TryParse(Auxiliary.GetRegistryValue("Software\\NormeFen\\Kundendaten", "PictureChangeDateTime"), out newDateTime))
            {
                Properties.Settings.Default.InternPictureChangeDateTime = newDateTime;
            }
            // Set on the worker thread; the completed handler then opens any settings window that
            // was waiting.
            m_arePicturesLoaded = true;
        }

        /// <summary>
        /// Opens a deferred settings window only after the redraw, so the window sees the current
        /// button state.
        /// </summary>
        private void runWorkerCompleted_ControllerUpdatePictureSettings(object sender, RunWorkerCompletedEventArgs ea)
        {
            if (m_workerProgressWindow != null)
            {
                m_workerProgressWindow.worker_RunWorkerCompleted(sender, ea);
            }
            App.stopWaitCursor();
            guiSettings();
            if (m_doOpenSettingsWindow)
            {
                openSettingsWindow();
            }
            if (m_backgroundWorker != null)
            {
                m_backgroundWorker.Dispose();
                m_backgroundWorker = null;
            }
            startNextWorkerTask();
        }

        #endregion

        /// <summary>
        /// Positions the modal window below the client button unless a saved location exists. After
        /// it closes, btnClientData is rebound first to a throwaway Client and then to the current
        /// one, so its bindings are re-evaluated even when CurrentClient is the same object as
        /// before.
        /// </summary>
        private void openClientDataWindow()
        {
            m_doOpenClientDataWindow = false;
            ClientDataWindow clientDataWindow = new ClientDataWindow(ref m_controller);
            if (!Auxiliary.LocationFromProperty(clientDataWindow, "ClientDataWindow"))
            {
                // The button's bottom-left corner is converted to screen coordinates and scaled as
                // the volume window is.
                Point ptRightTop = btnClientData.PointToScreen(new Point(0, btnClientData.ActualHeight));
                clientDataWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                clientDataWindow.Left = (int)(ptRightTop.X * Auxiliary.getScalingFactor());
                clientDataWindow.Top = (int)(ptRightTop.Y * Auxiliary.getScalingFactor());
            }
            clientDataWindow.ShowDialog();
            //refresh gui
            btnClientData.DataContext = new Client();
            btnClientData.DataContext = Controller.CurrentClient;
            this.guiSettings();
        }

        #endregion

        /// <summary>
        /// Copies the trace log to a text file the user chooses, and remembers the chosen folder
        /// for next time.
        /// </summary>
        private void fehlerDateiErzeugenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Forms.SaveFileDialog saveFileDialog = new Forms.SaveFileDialog();
            saveFileDialog.Filter = "txt files (*.txt)|*.txt";
            saveFileDialog.FilterIndex = 2;
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.AddExtension = true;
            saveFileDialog.AutoUpgradeEnabled = true;
            saveFileDialog.CheckFileExists = false;
            saveFileDialog.CheckPathExists = true;
            if (Properties.Settings.Default.TraceLogExportDirectory != null && Properties.Settings.Default.TraceLogExportDirectory.Length > 0)
            {
                saveFileDialog.InitialDirectory = Properties.Settings.Default.TraceLogExportDirectory;
            }
            else
            {
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }

            DateTime dt = DateTime.Now;
            // Produces "Problembericht - <AppName> - year-month-day_hour-minute.txt", with month,
            // day, hour and minute padded to two digits; month 3, for example, becomes 03.
            string fileName = String.Format("{8} - {7} - {0}-{1:00}-{2:00}_{3:00}-{4:00}.{6}",
                dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, "txt", App.AppName, "Problembericht");
            saveFileDialog.FileName = fileName;
            if (saveFileDialog.ShowDialog() != Forms.DialogResult.OK)
            {
                return;
            }
            fileName = saveFileDialog.FileName;

            Properties.Settings.Default.TraceLogExportDirectory = Path.GetDirectoryName(fileName);
            Properties.Settings.Default.Save();

            // Overwrites the target file if it already exists.
            System.IO.File.Copy((App.WorkingDirectory + "\\tracelog.txt"), fileName, true);

            System.Windows.MessageBox.Show(Properties.Resources.S00053);
        }

        #region reset properties
        /// <summary>
        /// Resets only the visual settings store to its defaults and then reloads all properties,
        /// which re-applies the fonts and also the audio and client values.
        /// </summary>
        internal void ResetVisualProperties()
        {
            Auxiliary.logprintLine("ResetVisualProperties 000");

            ZentralAudiometer.Properties.VisualSettings.Default.Reset();
            LoadPropertiesSettings();
        }

        /// <summary>
        /// Asks for confirmation only when tests have results but no report has been created; any
        /// answer other than Yes cancels the closing.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_controller != null && !m_controller.AreLowLevelTestsEmpty && !m_controller.IsReportCreated)
            {
                if (MessageBox.Show(Properties.Resources.S00151, Properties.Resources.S00152, MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    e.Cancel = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Inform that software shall be closed soon.
        /// </summary>
        public void MyClose()
        {
            // From another thread the close is queued on the main window's dispatcher and the
            // method returns before the window closes. On the GUI thread the window closes
            // directly.
            if (!this.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.MainWindow.Dispatcher.BeginInvoke(
                    (Action)(() =>
                    {
                        this.Close();
                    }));
                return;
            }

            Close();
        }

        /// <summary>
        /// Always true, so btnNext depends only on the test and report flags.
        /// </summary>
        public bool CanNext
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// False only at the instruction step, which is the first step reachable backwards.
        /// </summary>
        public bool CanPrevious
        {
            get
            {
                if (m_controller.Step == CentralAudiometerController.StepType.Instruction)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
	}
}
