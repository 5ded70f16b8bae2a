/*
 * Runs a hearing test session on the UI dispatcher thread. The current step selects one of three
 * test objects, and three one-shot dispatcher timers pace each trial. Each trial runs in order:
 * the delay timer fires, the next audio file is loaded and played, the play timer opens user
 * input, and an answer either ends the run or restarts the delay, while the duration timer caps
 * the whole run. The controller also plays a headphone check file and a sample file per test,
 * exports results and a report through a demand object, and loads or stores settings, pictures,
 * salutations and a client list from the registry, application settings and key=value text files.
 * Listeners follow changes through PropertyChanged and through Event, which SendMsgStatusChanged
 * raises after each step of the test flow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Threading;
using System.ComponentModel;
using ZentralAudiometer.Helper;
using DirectShowLib;
using System.Text;
using System.IO.Ports;
using ZentralAudiometer;
using System.Threading;
using System.Runtime.CompilerServices;


namespace ZentralAudiometer.Core
{
    /// <summary>
    /// Controller
    /// </summary>
    public class CentralAudiometerController : INotifyPropertyChanged
    {
        /// <summary>
        /// Passed as the level argument to every log call in this class.
        /// </summary>
        private const int _logLevel = 11;

        /// <summary>
        /// Set only by startAudioTest and cleared only by stopAudioTest. IsAudioTestRunning reads
        /// it, and stop() and durationTimerTick check it to route to stopAudioTest.
        /// </summary>
        private bool m_isAudioTest = false;
        /// <summary>
        /// Test object for the current step, assigned through CurrentTest by the choose methods. It
        /// is null until one of them runs. IsTestRunning and IsTestEmpty allow for null, but
        /// processUserInput and the trial timer handlers call it directly, so they need a test to
        /// have been chosen.
        /// </summary>
        private CentralAudiometerTest m_pTest;

        /// <summary>
        /// Fires once the loaded audio file's duration has passed; its handler opens user input for
        /// the answer.
        /// </summary>
        private DispatcherTimer m_playTimer;
        /// <summary>
        /// Pause before each trial's sound, started by startTest and again after each accepted
        /// answer.
        /// </summary>
        private DispatcherTimer m_delayTimer;
        /// <summary>
        /// Upper bound for a whole run: the test's duration time for trials, or the file length for
        /// the headphone check and the audio sample.
        /// </summary>
        private DispatcherTimer m_durationTimer;

        /// <summary>
        /// Set when a trial run starts and reset to tick zero whenever a run or sample ends.
        /// </summary>
        private DateTime m_startTime;

        /// <summary>
        /// Filled by getExportDirectory on its first call; null means the lookup has not happened
        /// yet.
        /// </summary>
        private string m_exportDirectory;

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// [CallerMemberName] supplies the calling member's name when no argument is given, but
        /// every call here passes a name explicitly, including setters that announce other,
        /// dependent properties.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            // The check keeps a notice with no subscribers from invoking a null delegate, which
            // would throw NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs( propertyName ));
            }
        }
        #endregion INotifyPropertyChanged Members

        #region Button-Events 

        /**********************************************
          * processUserInput
          **********************************************/
        internal void userInputRight()
        {
            // Each of the four button wrappers only maps its button to a UserInputType. Whether
            // the answer counts is decided in processUserInput.
            processUserInput(CentralAudiometerTest.UserInputType.Right);
        }

        internal void userInputMiddle()
        {
            processUserInput(CentralAudiometerTest.UserInputType.Middle);
        }

        internal void userInputLeft()
        {
            processUserInput(CentralAudiometerTest.UserInputType.Left);
        }

        internal void userInputRetry()
        {
            processUserInput(CentralAudiometerTest.UserInputType.Retry);
        }

        #endregion

        #region Test Implementierung

        /**********************************************
          * processUserInput 
          **********************************************/
        private void processUserInput(CentralAudiometerTest.UserInputType userInput)
        {
            // An answer is forwarded only while the current test reports running. The test is then
            // asked again, so an answer that completes its last item ends the run right here
            // rather than through a timer.
            Auxiliary.logprintLine(_logLevel, "Controller::processUserInput() 000 : " + userInput);

            // Unknown carries no answer and is dropped before the test sees it.
            if (userInput == CentralAudiometerTest.UserInputType.Unknown)
                return;

            if (m_pTest.isRunning())
            {
                // Hands the answer to the test object. Afterwards the controller only looks at
                // isRunning to pick the next step.
                m_pTest.eventHandler(userInput);
                SendMsgStatusChanged();

                if (m_pTest.isRunning() == false)
                {
                    // Tests sollte geendet haben -> beende Test
                    endTest(CentralAudiometerTest.StatusType.None);
                }
                else
                {
                    // Input stays closed through the coming pause and sound; playTimerTick sets it
                    // back to true once the next file has played.
                    IsUserInputEnabled = false;
                    // Restarts the trial cycle: when the delay expires, delayTimerTick loads and
                    // plays the test's next audio file.
                    startDelayTimer(m_pTest.getDelayTime());
                }
            }
        }

        /// <summary>
        /// Writes the results of every non-empty test and a report to one export path, then locks
        /// further test steps until resetTests. The file name comes from getExportFileName and is
        /// placed under RootDirectory, or under the registry's ExportDirectory value if the key and
        /// value exist. Returns exportData's result, which is 0 on every path where exportData
        /// returns; its failures arrive as exceptions.
        /// </summary>
        internal int export()
        {
            // With all three tests empty there is nothing to write, so this throws a resource
            // message before any flag changes.
            if ( AreLowLevelTestsEmpty == true )
                throw new Exception( ZentralAudiometer.Properties.Resources.S00139 );

            // Announced through PropertyChanged so listeners can show that a report is in
            // progress; it is cleared after exportData returns.
            IsReportCreationRunning = true;

            // Name einer Exportdatei berechnen
            string fileName = getExportFileName();

            // zuerst das Root-Verzeichnis als Ziel-Verzeichnis festlegen
            string path = this.RootDirectory;

            // jetzt aus der Registry ein Unter-Verzeichnis zum Ablegen
            // von Audiometer-Messdaten anlegen
            string subKey = @"Software\Normefen\" + App.RegistryName + @"\CurrentVersion";
            // Same lookup as getExportDirectory, but it is repeated on each export rather than
            // read from m_exportDirectory.
            if (Auxiliary.IsRegistryKeyExisting(subKey) == true)
            {
                const string valueName = @"ExportDirectory";
                string value = Auxiliary.GetRegistryValue(subKey, valueName);
                if (value != null)
                    path = value;
            }

            // Example: a path of C:\data and a name of Last_First_<stamp> give
            // C:\data\Last_First_<stamp>.xml. exportData later swaps the extension to get the
            // report name.
            string fullFilePath = path + "\\" + fileName + ".xml";

            // Export durchführen
            int res = exportData(fullFilePath);

            // wenn eine Person nur in das Datenblatt eingegeben wurde, dann diese in die Personenliste übernehmen
            if ( res == 0 && m_client.IsEditable == true )
            {
                // Clearing IsEditable also keeps the same client from being appended a second time
                // on a later export.
                m_client.IsEditable = false;
                m_clientList.Add(m_client);
            }

            // bis zu einem Reset of Tests weitere Testschritte nicht möglich
            IsLocked = true;
            IsReportCreationRunning = false;
            // Only export sets this true. startTest, a new CurrentClient, resetTests and
            // createFakeTests set it back to false.
            IsReportCreated = true;

            return res;
        }

        /// <summary>
        /// Returns the session to a fresh round: it unlocks test steps, clears all three tests, and
        /// resets the report, intro and headphone flags. Step is left as it was.
        /// </summary>
        internal void resetTests()
        {
            IsLocked = false;
            m_testOrderAuditiv.reset();
            m_testPitch.reset();
            m_testSequence.reset();
            IsReportCreated = false;
            IsIntroDone = false;
            IsHeadphoneDone = false;
        }

        /// <summary>
        /// Controller Variablen
        /// </summary>
        private CentralAudiometerSettings m_settings = new CentralAudiometerSettings();

        /// <summary>
        /// The setter swaps the whole settings object and notifies. storeNewSettings assigns it the
        /// result of Clone() rather than the caller's instance.
        /// </summary>
        public CentralAudiometerSettings Settings
        {
            get { return m_settings; }
            set 
            {
                if( m_settings != value )
                {
                    m_settings = value;
                    NotifyPropertyChanged("Settings");
                }
            }
        }

        private Client m_client = new Client();

        public Client CurrentClient
        {
            get { return m_client; }
            set
            {
                if (m_client != value)
                {
                    m_client = value;
                    // A different client clears IsReportCreated, so a report made for the previous
                    // client no longer counts as created.
                    IsReportCreated = false;
                    NotifyPropertyChanged("CurrentClient");
                }
            }
        }

        public CentralAudiometerTest CurrentTest
        {
            get { return this.m_pTest; }
            set
            {
                // Assigning the same instance returns early, so repeated choose calls raise no
                // PropertyChanged.
                if ( value == m_pTest )
                    return;

                m_pTest = value;
                NotifyPropertyChanged("CurrentTest");
            }
        }

        /// wird der Dreifach-Button-Test angeboten ?
        public bool IsThreeButtonTest
        {
            // Only the sequence step uses three answer buttons; IsUserInputMiddleEnabled builds on
            // this.
            get { return IsTestSequence; }
        }
        /// wird der Zweifach-Button-Test angeboten ?
        public bool IsLowLevelTest
        {
            // True on any of the three test steps. start() uses it to decide whether a trial run
            // begins.
            get { return IsTestOrderAuditiv || IsTestPitch || IsTestSequence; }
        }

        /// werden gerade Eingaben des Tester akzeptiert ?
        private bool m_isUserInputEnabled = false;

        public bool IsUserInputEnabled
        {
            get { return m_isUserInputEnabled; }
            set
            {
                if( value != m_isUserInputEnabled )
                {
                    m_isUserInputEnabled = value;
                    NotifyPropertyChanged("IsUserInputEnabled");
                    // The middle button's state derives from this flag, so its change is announced
                    // together with it.
                    NotifyPropertyChanged("IsUserInputMiddleEnabled");
                }
            }
        }
        public bool IsUserInputMiddleEnabled
        {
            // The middle button works only when input is open and the sequence step is active.
            get { return IsUserInputEnabled && IsThreeButtonTest; }
        }

        private StepType m_step = StepType.None;

        public StepType Step
        {
            get { return m_step; }
            set 
            {
                if( value != m_step )
                {
                    m_step= value;
                    NotifyPropertyChanged("Step");
                    // IsUserInputMiddleEnabled depends on Step through IsThreeButtonTest, so a
                    // step change announces it too.
                    NotifyPropertyChanged("IsUserInputMiddleEnabled");
                }
            }
        }

        /// Arbeitsvariablen

        /// Alle Tests
        private CentralAudiometerTestOderAuditiv m_testOrderAuditiv = new CentralAudiometerTestOderAuditiv();
        /// Alle Tests
        private CentralAudiometerTestPitch m_testPitch = new CentralAudiometerTestPitch();
        /// Alle Tests
        private CentralAudiometerTestSequence m_testSequence = new CentralAudiometerTestSequence();

        /// <summary>
        /// The three test objects live as long as the controller and are cleared with reset()
        /// rather than replaced. These getters expose them as the base test type.
        /// </summary>
        public CentralAudiometerTest TestOrderAuditiv
        {
            get { return m_testOrderAuditiv; }
        }

        public CentralAudiometerTest TestPitch
        {
            get { return m_testPitch; }
        }

        public CentralAudiometerTest TestSequence
        {
            get { return m_testSequence; }
        }

        /// <summary>
        /// Filled by readCompleteClientList and extended by export. The capacity of 1 is only an
        /// initial size.
        /// </summary>
        private List<Client> m_clientList = new List<Client>(1);

        /// <summary>
        /// Auto-property with no change notice. export sets it; the constructor and resetTests
        /// clear it.
        /// </summary>
        public bool IsLocked
        {
            get;set;
        }

        /// <summary>
        /// volatile makes a read on any thread see the latest write without taking a lock.
        /// </summary>
        public volatile bool m_isReportCreationRunning = false;
        public bool IsReportCreationRunning
        {
            get { return m_isReportCreationRunning; }
            set {
                    if (m_isReportCreationRunning != value)
                    {
                        m_isReportCreationRunning = value;
                        NotifyPropertyChanged("IsReportCreationRunning");
                    }
                }
        }

        private bool m_isReportCreated = false;
        public bool IsReportCreated
        {
            get { return m_isReportCreated;}
            private set { 
                        if (m_isReportCreated != value) 
                        { 
                            m_isReportCreated = value; 
                            NotifyPropertyChanged( "IsReportCreated");
                        } 
                        }
        }

        private bool m_isIntroDone = false;     
        public bool IsIntroDone
        {
            get { return m_isIntroDone; }
            // Set true only by setStepIntro and reset only by resetTests.
            private set
            {
                if (m_isIntroDone != value)
                {
                    m_isIntroDone = value;
                    NotifyPropertyChanged("IsIntroDone");
                }
            }
        }

        private bool m_isHeadphoneDone = false;
        public bool IsHeadphoneDone
        {
            get { return m_isHeadphoneDone; }
            private set
            {
                if (m_isHeadphoneDone != value)
                {
                    // Set true when the headphone file starts and reset by resetTests.
                    m_isHeadphoneDone = value;
                    NotifyPropertyChanged("IsHeadphoneDone");
                }
            }
        }


        #endregion

        #region Konstruktor/Destruktor

        /*******************************************
        * Konstruktor
        ********************************************/
        public CentralAudiometerController()
        {
            Auxiliary.logprintLine(_logLevel, "CentralAudiometerController 000");

            // Both directories come from the process's current working directory, so they depend
            // on where the program was started, not where the executable lies.
            RootDirectory = Directory.GetCurrentDirectory();
            MediaDirectory = Directory.GetCurrentDirectory() + @"\media";

            readSettings();

            // Timerinstanzen aufbauen
            m_playTimer = new DispatcherTimer( DispatcherPriority.Send);
            // Send is the highest dispatcher priority, so ticks run ahead of other queued work on
            // this thread. Each handler stops its own timer first, which turns these repeating
            // timers into one-shot timers.
            m_playTimer.Tick += playTimerTick;
            m_delayTimer = new DispatcherTimer( DispatcherPriority.Send);
            m_delayTimer.Tick += delayTimerTick;
            m_durationTimer = new DispatcherTimer( DispatcherPriority.Send);
            m_durationTimer.Tick += durationTimerTick;

            Auxiliary.logprintLine(_logLevel, "CentralAudiometerController 010");

            // The player gets a null first argument and the audio subfolder of MediaDirectory. The
            // load calls elsewhere pass only relative names such as BB800R.wav.
            m_audioPlayer = new CentralAudiometerAudioPlayer_NAudio(null, MediaDirectory + @"\audio");

            Auxiliary.logprintLine(_logLevel, "CentralAudiometerController 020");

            if (m_audioPlayer == null)
            {
                Auxiliary.logprintLine(_logLevel, "CentralAudiometerController 030");
                throw new Exception("Audioplayer is not initialized");
            }

            Auxiliary.logprintLine(_logLevel,"CentralAudiometerController 040");

            // Starting in StepType.None means start() runs nothing until a step is chosen.
            Step = StepType.None;
            IsLocked = false;

            Auxiliary.logprintLine(_logLevel, "CentralAudiometerController 999");
        }

        #endregion

        #region Allgemeine Methoden
            
        /// <summary>
        /// Moves to the instruction step and records that the intro was shown; only resetTests
        /// clears that record.
        /// </summary>
        internal void setStepIntro()
        {
            Step = StepType.Instruction;
            IsIntroDone = true;
        }

        internal void setStepHeadphone()
        {
            Step = StepType.Headphone;
        }
     
        /// <summary>
        /// Analysis is the last real step; nextStep wraps from it back to Instruction.
        /// </summary>
        internal void setStepEvaluation()
        {
            Step = StepType.Analysis;
        } 
  
        /**********************************************
        * SendMsgNoAudioFile
        **********************************************/
        private void SendMsgNoAudioFile()
        {
        }

        /*******************************************
         * SendMsgStatusChanged
         ********************************************/
        private void SendMsgStatusChanged()
        {
            // Raises Event with empty arguments, the general refresh notice sent after each change
            // in the test flow.
            OnEvent(EventArgs.Empty);
        }

        /*******************************************
        * SendMsgTestFinished
        ********************************************/
        private void SendMsgTestFinished()
        {
        }

        /// <summary>
        /// Applies the device to the live player and records it in Settings. Only storeNewSettings
        /// writes Settings.AudioOutputDeviceDescription into application settings.
        /// </summary>
        public void setAudioOutputDevice(string devName)
        {
            Auxiliary.logprintLine(_logLevel, "CentralAudiometerController.setAudioOutputDevice 000 : \"" + devName + "\"" );

            m_audioPlayer.OutputDeviceDescription = devName;
            Settings.AudioOutputDeviceDescription = devName;

            Auxiliary.logprintLine(_logLevel, "CentralAudiometerController.setAudioOutputDevice 999");
        }

        #endregion

        #region Start-/StopTest

        /*******************************************
         * start
         ********************************************/
        public void start()
        {
            Auxiliary.logprintLine(_logLevel, "Controller::start() 000" );

            // While a trial runs or the headphone file plays, start does nothing.
            if( IsTestRunning == true)
            {
                Auxiliary.logprintLine(_logLevel, "Controller::start() 010" );
                return;
            }

            // The headphone step is checked before the test steps. On Instruction, Analysis or
            // None nothing starts.
            if( IsStepHeadphoneTest == true )
            {
                Auxiliary.logprintLine(_logLevel, "Controller::start() 020" );
                startHeadPhoneTest();
            }
            else
            if( IsLowLevelTest == true )
            {
                Auxiliary.logprintLine(_logLevel, "Controller::start() 030" );
                startTest();
            }
            else
            {
                Auxiliary.logprintLine(_logLevel, "Controller::start() 040" );
                // nichts weiter
            }
            
            Auxiliary.logprintLine(_logLevel, "Controller::start() 999" );
        }

        /// macht alle Tests zu
        public void stop()
        {
            Auxiliary.logprintLine(_logLevel, "Controller::stop() 000" );

            // A running audio sample takes priority: it is stopped and the step-based stop is
            // skipped.
            if (IsAudioTestRunning == true)
            {
                stopAudioTest();
                return;
            }
            else
            {
                // Only the headphone step and the three test steps have something to stop; all
                // other steps fall through.
                switch (Step)
                {
                    case StepType.Headphone:
                        stopHeadPhoneTest();
                        break;

                    case StepType.OrderAuditiv: 
                    case StepType.Pitch: 
                    case StepType.Sequence:
                        cancelTest();
                        break;
                }
            }

            Auxiliary.logprintLine(_logLevel, "Controller::stop() 999" );
        }

        private void startHeadPhoneTest()
        {
            Auxiliary.logprintLine(_logLevel, "Controller::startHeadPhoneTest() 000" );

            if (IsTestRunning == true)
                return;

            // Stopping first ends any file still playing before the next load. The file is then
            // looked up in a folder named by the UI culture's two-letter code, for example
            // de\LinksRechts.wav.
            m_audioPlayer.stop();

            /// Datei laden 
            if( m_audioPlayer.load(App.Culture.TwoLetterISOLanguageName  +  @"\LinksRechts.wav") == false )
            {
                SendMsgNoAudioFile();
            }

            // The flag is set before playback starts and does not depend on load's result.
            IsHeadphoneDone = true;

            // Start Player
            m_audioPlayer.play();

            // Kopfhoerer-Test zuende, wenn APlayer zu ist
            startDurationTimer(m_audioPlayer.getDuration());

            // The duration timer just started fires after the file's length, and durationTimerTick
            // then calls endTest for the headphone step.
            SendMsgStatusChanged();

            Auxiliary.logprintLine(_logLevel, "Controller::startHeadPhoneTest() 999" );
        }

        private void stopHeadPhoneTest()
        {
            Auxiliary.logprintLine(_logLevel, "Controller::stopHeadPhoneTest() 000" );

            // Only the player is stopped. A pending duration tick later reaches endTest, which
            // returns at once because IsTestRunning is then false.
            m_audioPlayer.stop();

            Auxiliary.logprintLine(_logLevel, "Controller::stopHeadPhoneTest() 999" );
        }

        private void startTest()
        {
            Auxiliary.logprintLine(_logLevel, "Controller::startTest() 000" );

            // A second start while a run is active is ignored, so timers are never doubled.
            if (IsTestRunning == true)
            {
                Auxiliary.logprintLine(_logLevel, "Controller::startTest() 010" );
                return;
            }

            // A new run makes any earlier report no longer current.
            IsReportCreated = false;

            // Timer starten für ohnehin maximale im Dialog verbrachte Zeit
            startDurationTimer(m_pTest.getDurationTime());

            // hier für Auswertung merken
            m_startTime = System.DateTime.Now;

            Auxiliary.logprintLine(_logLevel, "Controller::startTest() 020" );

            // The client's age is handed to the test before start() so it is set when the run
            // begins.
            m_pTest.setAge( CurrentClient.Age);
            m_pTest.start();

            Auxiliary.logprintLine(_logLevel, "Controller::startTest() 021" );

            // Input stays closed through the first delay and the first sound; playTimerTick opens
            // it.
            IsUserInputEnabled = false;

            // Timer starten, um eine gewisse Zeit zu warten, bevor reagiert werden darf
            startDelayTimer(m_pTest.getDelayTime());

            SendMsgStatusChanged();

            Auxiliary.logprintLine(_logLevel, "Controller::startTest() END");
        }

        public void startAudioTest()
        {
            Auxiliary.logprintLine(_logLevel, "Controller::startAudioTest() 000" );

            // Only one of a trial run and an audio sample may be active at a time.
            if (IsTestRunning == true || IsAudioTestRunning == true)
            {
                Auxiliary.logprintLine(_logLevel, "Controller::startAudioTest() 010" );
                return;
            }

            Auxiliary.logprintLine(_logLevel, "Controller::startAudioTest() 020" );

            // Marks the sample run so that stop() and durationTimerTick route to stopAudioTest.
            m_isAudioTest = true;

            IsUserInputEnabled = false;

            Auxiliary.logprintLine(_logLevel, "Controller::startAudioTest() 030" );

            // Lade- und Startbedingungen der Dateien testen
            m_audioPlayer.stop();

            string strAudioFile = null;
            // Each test step plays its own fixed sample file: BB800R.wav for the order step,
            // TB800M.wav for sequence and SB80R.wav for pitch.
            if (IsTestOrderAuditiv)
            {
                m_testOrderAuditiv.getResourceID("BB800R.wav");
                strAudioFile = "BB800R.wav";
            }
            else if (IsTestSequence)
            {
                m_testSequence.getResourceID("TB800M.wav");
                strAudioFile = "TB800M.wav";
            }
            else if (IsTestPitch)
            {
                m_testPitch.getResourceID("SB80R.wav");
                strAudioFile = "SB80R.wav";
            }
            if (m_audioPlayer.load(strAudioFile) == false)
            {
                SendMsgNoAudioFile();
            }


            // Start Player
            m_audioPlayer.play();

            // Timer starten für ohnehin maximale im Dialog verbrachte Zeit
            startDurationTimer(m_audioPlayer.getDuration());

            SendMsgStatusChanged();

            Auxiliary.logprintLine(_logLevel, "Controller::startAudioTest() 999" );
        }

        private void durationTimerTick( object sender, EventArgs e)
        {
            // The timer is stopped first so it fires only once per start.
            killDurationTimer();

            // Checked in priority order. A running trial test ends with DurationStop. Otherwise a
            // sample run is stopped. Otherwise, on the headphone step, endTest runs and acts only
            // if the file is still playing. A sample run cannot start while a test runs, so during
            // a sample the first branch does not match.
            if ((IsTestOrderAuditiv || IsTestSequence || IsTestPitch) && m_pTest.isRunning())
            {
                endTest(CentralAudiometerTest.StatusType.DurationStop);
            }
            else
            if( IsAudioTestRunning == true )
            {
                stopAudioTest();
            }
            else    
            if( IsStepHeadphoneTest == true )
            {
                endTest(CentralAudiometerTest.StatusType.None);
            }
            
            SendMsgStatusChanged();
        }

        /*******************************************
         * delayTimerTick
         ********************************************/
        private void delayTimerTick( object sender, EventArgs e)
        {
            Auxiliary.logprintLine(_logLevel, String.Format("Controller::delayTimerTick 000") );
            killDelayTimer();

            // If the run ended during the pause, for example through cancelTest, the tick only
            // sends a status notice.
            if (m_pTest.isRunning() == true)
            {
                m_pTest.showPraise(false);

                // nächsten Ton vorbereiten
                string nextAudioFileName = m_pTest.getCurrentAudioFileName();
                // nächste Audiodatei in Player laden
                m_audioPlayer.stop();

                // nur f. Testzweck
                m_pTest.getCurrentAudioResourceID();

                if (m_audioPlayer.load(nextAudioFileName) == false)
                {
                    SendMsgNoAudioFile();
                }

                // The play timer gets the loaded file's duration, so input opens only after the
                // sound has finished.
                Auxiliary.logprintLine(_logLevel, "Controller::delayTimerTick  095");

                /// Audioplayer starten
                m_audioPlayer.play();

                // Timer starten, um Zeit zu warten, solange AudioDatei ausgegeben wird
                startPlayTimer(m_audioPlayer.getDuration());

                Auxiliary.logprintLine(_logLevel, "Controller::delayTimerTick  096");
            }

            SendMsgStatusChanged();

            Auxiliary.logprintLine(_logLevel, "Controller::delayTimerTick  999");
        }

        /*******************************************
        * playTimerTick
        ********************************************/
        /// <summary>
        /// wird aufgerufen, wenn die Audiodatei fertig abgespielt ist
        /// </summary>
        private void playTimerTick( object sender, EventArgs e)
        {
            Auxiliary.logprintLine(_logLevel, String.Format("playTimerTick 000"));
            killPlayTimer();

            // Input opens only while the run is still going; a run ended during playback leaves it
            // closed.
            if (m_pTest.isRunning() == true)
            {
                Auxiliary.logprintLine(_logLevel, String.Format("playTimerTick 100"));
                
                IsUserInputEnabled = true;

                // user-Prozentscore zuruecksetzen
                m_pTest.inputStarted();
            }

            SendMsgStatusChanged();
        }

        private void stopAudioTest()
        {
            // Stops the player and all three timers so no pending tick acts after the sample, then
            // clears the start time and the sample flag.
            m_audioPlayer.stop();
            killPlayTimer();
            killDelayTimer();
            killDurationTimer();

            m_startTime = new DateTime( 0);

            m_isAudioTest = false;

            SendMsgStatusChanged();
        }

        /// <summary>
        /// hintergruendig wird erst beendet, wenn alle Timer aus sind
        /// </summary>
        public void cancelTest()
        {
            // With no active run there is nothing to cancel; otherwise endTest stops the test
            // object with Canceled status.
            if( IsTestRunning == false )
                return;

            endTest(CentralAudiometerTest.StatusType.Canceled);
        }

        private void endTest(CentralAudiometerTest.StatusType endStatus)
        {
            // Returns with no effect unless a trial test is running or the headphone file is
            // playing.
            if( IsTestRunning == false )
                return;

            m_audioPlayer.stop();

            IsUserInputEnabled = false;

            // The headphone step only needs a status notice. On a test step the test object is
            // stopped with the given status, except for DurationStop, where that call is skipped.
            if (IsStepHeadphoneTest)
            {
                SendMsgStatusChanged();
            }
            else if (IsTestOrderAuditiv || IsTestSequence || IsTestPitch)
            {
                if (endStatus != CentralAudiometerTest.StatusType.DurationStop)
                    m_pTest.stop(endStatus);

                killDelayTimer();
            }

            // Timer stoppen da evtl. noch ein DurationTimer aktiv
            killPlayTimer();
            // All three timers are stopped whatever the step, so no tick from this run reaches the
            // next one.
            killDelayTimer();  
            killDurationTimer();

            SendMsgTestFinished();

            // Tick zero stands for "no run in progress".
            m_startTime = new DateTime( 0);
            
        }

        #endregion

        #region Test Auswahl

        /*****************************************
        * chooseTestOrderAuditiv
        ******************************************/
        public void chooseTestOrderAuditiv()
        {
            // Switching tests is refused while a run is active, so the current test object cannot
            // change under the running timers.
            if( IsTestRunning == true)
                return;

            Step = StepType.OrderAuditiv;
            CurrentTest = m_testOrderAuditiv;
            SendMsgStatusChanged();
        }

        /*****************************************
        * chooseTestSequence
        ******************************************/
        public void chooseTestSequence()
        {
            // Same pattern as chooseTestOrderAuditiv, for the three-button sequence step.
            if( IsTestRunning == true)
                return;

            Step = StepType.Sequence;
            CurrentTest = m_testSequence;
            SendMsgStatusChanged();
        }

        /*****************************************
        * chooseTestPitch
        ******************************************/
        public void chooseTestPitch()
        {
            // Same pattern as chooseTestOrderAuditiv, for the pitch step.
            if( IsTestRunning == true)
                return;

            Step = StepType.Pitch;
            CurrentTest = m_testPitch;
            SendMsgStatusChanged();
        }

        #endregion

        #region Queries

        /// <summary>
        /// Each step query compares m_step directly, and none raises its own PropertyChanged.
        /// </summary>
        public bool IsTestOrderAuditiv
        {
            get { return m_step == StepType.OrderAuditiv; }
        }
        public bool IsTestSequence
        {
            get { return m_step == StepType.Sequence; }
        }
        public bool IsTestPitch
        {
            get { return m_step == StepType.Pitch; }
        }
        public bool IsStepInstruction
        {
            get { return m_step == StepType.Instruction; }
        }
        public bool IsStepHeadphoneTest
        {
            get { return m_step == StepType.Headphone; }
        }
        public bool IsStepAnalysis
        {
            get { return m_step == StepType.Analysis; }
        }

        /*******************************************
        * IsTestRunning
        ********************************************/
        public bool IsTestRunning
        {
            get {
                Auxiliary.logprintLine(_logLevel, "Controller.IsTestRunning.get 000" );
                // A run counts as active in two ways: the current test object reports running, or
                // the headphone step is active and the player is still playing. A sample run is
                // tracked separately by IsAudioTestRunning. Each read writes a log line.
                return ( m_pTest != null && m_pTest.isRunning() ) || (IsStepHeadphoneTest && m_audioPlayer != null && m_audioPlayer.isPlaying()); 
            }
        }

        public bool IsAudioTestRunning
        {
            get { return m_isAudioTest; }
        }


        /***********************************************
        * IsTestEmpty
        ************************************************/
        public bool IsTestEmpty
        {
            get
            {
                // With no test chosen yet, the current test counts as empty.
                return (m_pTest == null || m_pTest.IsEmpty);
            }
        }

        public bool AreLowLevelTestsEmpty
        {
            // True only when none of the three tests holds data; export throws in that case.
            get { return m_testOrderAuditiv.IsEmpty && m_testPitch.IsEmpty && m_testSequence.IsEmpty; }
        }
        #endregion
        
        #region Step&Test

        /*******************************************
        * isNextStepAnalysis
        ********************************************/
        public bool isNextStepAnalysis()
        {
            // Uses the enum order. From Sequence (5), 5 + 1 = 6 = Analysis gives true; from Pitch
            // (4), 5 is not Analysis, so it gives false.
            return m_step + 1 == StepType.Analysis;
        }

        /*******************************************
        * nextStep
        ********************************************/
        private void nextStep()
        {
            // Any running trial or sample is stopped before the step moves, so no timer from the
            // old step acts on the new one.
            if (IsTestRunning == true)
                cancelTest();

            if (IsAudioTestRunning == true)
                stopAudioTest();

            // Steps advance by enum value, for example Headphone (2) to OrderAuditiv (3). From
            // Analysis the cycle wraps to Instruction and clears all three tests for a new round.
            if (m_step != StepType.Analysis)    
                Step = m_step + 1;
            else
                if (m_step == StepType.Analysis)
            {
                Step = StepType.Instruction;
                m_testOrderAuditiv.reset();
                m_testSequence.reset();
                m_testPitch.reset();
            }

            // Landing on a test step makes its test current; at most one of these three checks is
            // true.
            if (IsTestOrderAuditiv)
                chooseTestOrderAuditiv();
            if (IsTestSequence)
                chooseTestSequence();
            if (IsTestPitch)
                chooseTestPitch();
        }

        /*******************************************
        * previousStep
        ********************************************/
        private void previousStep()
        {
            if (IsTestRunning == true)
                cancelTest();

            if (IsAudioTestRunning == true)
                stopAudioTest();

            // Instruction is the lowest step reached going back; for example, OrderAuditiv (3)
            // goes to Headphone (2).
            if (m_step != StepType.Instruction)
                Step = m_step - 1;

            if (IsTestOrderAuditiv)
                chooseTestOrderAuditiv();
            if (IsTestSequence)
                chooseTestSequence();
            if (IsTestPitch)
                chooseTestPitch();
        }

        #endregion

        #region Timer
        /*******************************************
        * startPlayTimer
        ********************************************/
        private void startPlayTimer(int playTime)
        {
            // Values are milliseconds, as returned by the player's and test's duration and delay
            // getters.
            Auxiliary.logprintLine(_logLevel, String.Format("Start Play Timer {0} milliseconds", playTime));
            m_playTimer.Interval = TimeSpan.FromMilliseconds(playTime);
            m_playTimer.Start();
        }

        /*******************************************
        * killPlayTimer
        ********************************************/
        private void killPlayTimer()
        {
            // Stopping a timer that is not running has no effect, so the kill methods may be
            // called repeatedly, as endTest and stopAudioTest do.
            m_playTimer.Stop();
            Auxiliary.logprintLine(_logLevel, String.Format("Stop Play Timer "));
        }

        /*******************************************
        * startDelayTimer
        ********************************************/
        private void startDelayTimer(int delay)
        {
            Auxiliary.logprintLine(_logLevel, String.Format("Start Delay Timer {0} milliseconds", delay ));
            // Interval is set before Start. On a DispatcherTimer that is already running, a new
            // Interval restarts its countdown.
            m_delayTimer.Interval = TimeSpan.FromMilliseconds(delay);
            m_delayTimer.Start();
        }

        /*******************************************
        * killDelayTimer
        ********************************************/
        private void killDelayTimer()
        {
            m_delayTimer.Stop();
            Auxiliary.logprintLine(_logLevel, String.Format("Stop Delay Timer "));
        }

        /*******************************************
        * startDurationTimer
        ********************************************/
        private void startDurationTimer(int duration)
        {
            Auxiliary.logprintLine(_logLevel, String.Format("Start Duration Timer {0} milliseconds", duration ));
            m_durationTimer.Interval = TimeSpan.FromMilliseconds( duration);
            m_durationTimer.Start();
        }

        /*******************************************
        * killDurationTimer
        ********************************************/
        private void killDurationTimer()
        {
            m_durationTimer.Stop();
            Auxiliary.logprintLine(_logLevel, String.Format("Stop Duration Timer "));
        }

        #endregion  

        #region Export

        /**********************************************
          * getBestIsi
          **********************************************/
        private int getBestIsi(CentralAudiometerTest.TestType test)
        {
            // Dispatches to the matching test object. Any other TestType value falls past the
            // switch and throws ArgumentOutOfRangeException.
            switch( test )
            {
                case CentralAudiometerTest.TestType.OrderAuditiv:
                    return m_testOrderAuditiv.getBestIsi();
                case CentralAudiometerTest.TestType.Pitch:
                    return m_testPitch.getBestIsi();
                case CentralAudiometerTest.TestType.Sequence:
                    return m_testSequence.getBestIsi();
            }

            throw new ArgumentOutOfRangeException("test");
        }

        /**********************************************
          * getRefValue
          **********************************************/
        private int getRefValue(CentralAudiometerTest.TestType test)
        {
            // Same dispatch as getBestIsi, for each test's reference value.
            switch( test )
            {
                case CentralAudiometerTest.TestType.OrderAuditiv:
                    return m_testOrderAuditiv.getRefValue();
                case CentralAudiometerTest.TestType.Pitch:
                    return m_testPitch.getRefValue();
                case CentralAudiometerTest.TestType.Sequence:
                    return m_testSequence.getRefValue();
            }

            throw new ArgumentOutOfRangeException("test");
        }

        private string getExportFileName()
        {
            // Built from the current client's last and first names plus local time down to the
            // second, so two exports for one client within the same second produce the same name.
            return CurrentClient.Lastname + "_" + CurrentClient.Firstname + "_" + System.DateTime.Now.ToString("yyyyMMdd-HHmmss" );
        }

        /**********************************************
          * getIdealValue
          **********************************************/
        private int getIdealValue(CentralAudiometerTest.TestType test)
        {
            switch( test )
            {
                case CentralAudiometerTest.TestType.OrderAuditiv:
                    return m_testOrderAuditiv.getIdealValue();
                case CentralAudiometerTest.TestType.Pitch:
                    return m_testPitch.getIdealValue();
                case CentralAudiometerTest.TestType.Sequence:
                    return m_testSequence.getIdealValue();
            }

            throw new ArgumentOutOfRangeException("test");
        }

        /**********************************************
          * getTargetValue
          **********************************************/
        private int getTargetValue(CentralAudiometerTest.TestType test)
        {
            switch( test )
            {
                case CentralAudiometerTest.TestType.OrderAuditiv:
                    return m_testOrderAuditiv.getTargetValue();
                case CentralAudiometerTest.TestType.Pitch:
                    return m_testPitch.getTargetValue();
                case CentralAudiometerTest.TestType.Sequence:
                    return m_testSequence.getTargetValue();
            }

            throw new ArgumentOutOfRangeException("test");
        }

        /**********************************************
          * exportData
          **********************************************/
        private int exportData(string fullFilePath)
        {
            // Each non-empty test writes its part using the shared path and returns an XML file
            // name, which is queued for import. The tests are handled in the order sequence,
            // order, pitch. The report command is queued after all imports, and nothing runs until
            // execute().
            BelreriaDemand demand = new BelreriaDemand();

            string xmlFile;

            // wenn Sequenz, dann nur MittelTest
            if( m_testSequence.IsEmpty == false )
            {
                xmlFile = m_testSequence.exportData(fullFilePath, CurrentClient);
                demand.addCommand_Import( xmlFile); 
            }

            // ONS-Test
            if (m_testOrderAuditiv.IsEmpty == false)
            {
                xmlFile = m_testOrderAuditiv.exportData(fullFilePath, CurrentClient);
                demand.addCommand_Import( xmlFile); 
            }

            // NPS-Test
            if (m_testPitch.IsEmpty == false)
            {
                xmlFile = m_testPitch.exportData(fullFilePath, CurrentClient);
                demand.addCommand_Import(xmlFile); 
            }

            // die soll im selben Verzeichnis wie das XML abgelegt werden
            int idx = fullFilePath.LastIndexOf(".");
            // Cuts at the last dot: C:\data\Last_First_<stamp>.xml becomes
            // C:\data\Last_First_<stamp>, and appending .doc places the report next to the XML.
            string fileName = fullFilePath .Substring( 0, idx); 

            // Audiometrie-Report
            fileName += ".doc";
            // The report is built for CurrentClient with the template ID from application
            // settings.
            demand.addCommand_CreateAutoReportAndExport(CurrentClient, "F073",ZentralAudiometer.Properties.Settings.Default.ReportTemplateID, fileName );

            // execute
            demand.execute();

            // Dokument im Word zeigen
            try
            {
                // Word-Report-Datei öffnen
                Process.Start(fileName);
            }
            catch (Exception e)
            {
                // Opening the report with its associated application can fail. The stack trace
                // goes to Trace, and the caller gets an exception naming the report file.
                Trace.WriteLine(e.StackTrace);
                throw new Exception(string.Format(Properties.Resources.S00138, fileName));
            }

            return 0;
        }

        #endregion

        #region Erzeugung FakeTest

        /*******************************************
         * createFakeTests
         ********************************************/
        private void createFakeTests(int bestIsi)
        {
            // Fills all three tests with generated data from one value and clears IsReportCreated,
            // so a report can be made without a real run.
            m_testOrderAuditiv.createFakeTest( bestIsi);
            m_testSequence.createFakeTest( bestIsi);
            m_testPitch.createFakeTest( bestIsi);

            IsReportCreated = false;
        }
        #endregion Erzeugung FakeTest

        #region Rest

        /// <summary>
        /// Both directory properties are set once in the constructor.
        /// </summary>
        public string RootDirectory { get; private set; }

        public string MediaDirectory { get; private set; }

        public void FillCurrentClientFromList()
        {
            // Finds a list entry equal to CurrentClient under Client's == comparison and copies
            // its data into the current instance, keeping the same CurrentClient reference. With
            // no match nothing changes.
            Client find = getCompleteClientList().Find( (Client c) => { return c == CurrentClient; });
            if( find != null )
                CurrentClient.FillWith(find);
        }

        #endregion

        #region MediaRelated

        /// den Audio-Player mit dem Namen des gewuenschten Audiogeraetes fuellen
        public CentralAudiometerAudioPlayer m_audioPlayer;

        public CentralAudiometerAudioPlayer AudioPlayer
        {
            get
            {
                Auxiliary.logprintLine(_logLevel, "CentralAudiometerController.AudioPlayer.get");
                return m_audioPlayer;
            }
        }

        #endregion MediaRelated


        #region EventHandler

        #region Events

        public delegate void CentralAudiometerControllerEventHandler(object sender, EventArgs e);

        // Event
        public event CentralAudiometerControllerEventHandler Event;

        /// <summary>
        /// Virtual so a subclass can intercept status notices. The null check skips raising when no
        /// one has subscribed.
        /// </summary>
        protected virtual void OnEvent(EventArgs e)
        {
            if(Event != null)
                Event( this, e );
        }
        #endregion

        #endregion

        #region ECA Version 2.0

        /// <summary>
        /// Values run consecutively from None = 0 to Analysis = 6. nextStep, previousStep and
        /// isNextStepAnalysis do arithmetic on them, so inserting a member shifts the step order.
        /// </summary>
        public enum StepType : int
        {
            None,
            Instruction,
            Headphone,
            OrderAuditiv,
            Pitch,
            Sequence,
            Analysis,
            NB_Steps  // muss immer am Ende stehen
        };

        #endregion

        /// <summary>
        /// Customer contact data comes from a registry key with German value names; logo,
        /// signature, salutation and audio device come from application settings. storeNewSettings
        /// writes back to the same key and value names.
        /// </summary>
        internal void readSettings()
        {
            string subKey;
            subKey = @"Software\NormeFen\Kundendaten";

            Settings.Name = Auxiliary.GetRegistryValue(subKey, @"Name");
            Settings.Mail = Auxiliary.GetRegistryValue(subKey, @"Mail");
            Settings.Phone = Auxiliary.GetRegistryValue(subKey, @"Telefon");
            Settings.Fax = Auxiliary.GetRegistryValue(subKey, @"Fax");
            Settings.Organization = Auxiliary.GetRegistryValue(subKey, @"Organisation");
            Settings.Street = Auxiliary.GetRegistryValue(subKey, @"Strasse");
            Settings.ZipCode = Auxiliary.GetRegistryValue(subKey, @"PLZ");
            Settings.City = Auxiliary.GetRegistryValue(subKey, @"Stadt");

            Settings.LogoFilename = ZentralAudiometer.Properties.Settings.Default.LogoFilename;
            Settings.LogoHeight = ZentralAudiometer.Properties.Settings.Default.LogoHeight;
            Settings.LogoLeft = ZentralAudiometer.Properties.Settings.Default.LogoLeft;
            Settings.LogoWidth = ZentralAudiometer.Properties.Settings.Default.LogoWidth;
            Settings.SignatureFilename = ZentralAudiometer.Properties.Settings.Default.SignatureFilename;
            Settings.SignatureHeight = ZentralAudiometer.Properties.Settings.Default.SignatureHeight;
            Settings.SignatureLeft = ZentralAudiometer.Properties.Settings.Default.SignatureLeft;
            Settings.SignatureWidth = ZentralAudiometer.Properties.Settings.Default.SignatureWidth;
            Settings.SalutationAddressMale = ZentralAudiometer.Properties.Settings.Default.SalutationAddressMale;
            Settings.SalutationAddressFemale = ZentralAudiometer.Properties.Settings.Default.SalutationAddressFemale;
            Settings.SalutationAddressChild = ZentralAudiometer.Properties.Settings.Default.SalutationAddressChild;
            Settings.SalutationLetterMale = ZentralAudiometer.Properties.Settings.Default.SalutationLetterMale;
            Settings.SalutationLetterFemale = ZentralAudiometer.Properties.Settings.Default.SalutationLetterFemale;
            Settings.SalutationLetterChild = ZentralAudiometer.Properties.Settings.Default.SalutationLetterChild;

            Settings.AudioOutputDeviceDescription = ZentralAudiometer.Properties.Settings.Default.AudioOutput;

        }

        internal void storeNewSettings(CentralAudiometerSettings newSettings)
        {
            // All five comparisons run against the old Settings before it is replaced, so each
            // group's change is known from the previous values.
            bool bNewUserData = !Settings.EqualUserData(newSettings);
            bool bNewLogo = !Settings.EqualLogo(newSettings);
            bool bNewSig = !Settings.EqualSignature(newSettings);
            bool bNewSalut = !Settings.EqualSalutation(newSettings);
            bool bNewAudioSettings = !Settings.EqualAudioSettings(newSettings);

            if (bNewUserData || bNewLogo || bNewAudioSettings || bNewSig || bNewSalut)
            {
                // Settings changes only if at least one group differs.
                Settings = (CentralAudiometerSettings)newSettings.Clone();
            }

            if (bNewUserData)
            {
                // Only customer data goes to the registry; readSettings reads the same key and
                // value names.
                String section = @"Software\NormeFen\Kundendaten";

                Auxiliary.SetRegistryValue(section, @"Name", Settings.Name);
                Auxiliary.SetRegistryValue(section, @"Mail", Settings.Mail);
                Auxiliary.SetRegistryValue(section, @"Telefon", Settings.Phone);
                Auxiliary.SetRegistryValue(section, @"Fax", Settings.Fax);
                Auxiliary.SetRegistryValue(section, @"Organisation", Settings.Organization);
                Auxiliary.SetRegistryValue(section, @"Strasse", Settings.Street);
                Auxiliary.SetRegistryValue(section, @"PLZ", Settings.ZipCode);
                Auxiliary.SetRegistryValue(section, @"Stadt", Settings.City);
            }

            bool bExecuteNeccessary = false;
            // Commands are only queued here; execute runs them once at the end, and only if
            // something was added.
            var demand = new BelreriaDemand();

            if (bNewLogo || bNewSig)
            {
                if (bNewLogo)
                {
                    ZentralAudiometer.Properties.Settings.Default.LogoFilename = Settings.LogoFilename;
                    ZentralAudiometer.Properties.Settings.Default.LogoHeight = Settings.LogoHeight;
                    ZentralAudiometer.Properties.Settings.Default.LogoLeft = Settings.LogoLeft;
                    ZentralAudiometer.Properties.Settings.Default.LogoWidth = Settings.LogoWidth;

                    demand.addCommand_ImportLogo(Settings);
                    bExecuteNeccessary = true;
                }
                if (bNewSig)
                {
                    ZentralAudiometer.Properties.Settings.Default.SignatureFilename = Settings.SignatureFilename;
                    ZentralAudiometer.Properties.Settings.Default.SignatureHeight = Settings.SignatureHeight;
                    ZentralAudiometer.Properties.Settings.Default.SignatureLeft = Settings.SignatureLeft;
                    ZentralAudiometer.Properties.Settings.Default.SignatureWidth = Settings.SignatureWidth;

                    demand.addCommand_ImportSignature(Settings);
                    bExecuteNeccessary = true;
                }

                // Records when pictures last changed; set whenever the logo or signature changed.
                ZentralAudiometer.Properties.Settings.Default.InternPictureChangeDateTime = DateTime.Now;
            }
            if (bNewSalut)
            {
                ZentralAudiometer.Properties.Settings.Default.SalutationAddressMale = Settings.SalutationAddressMale;
                ZentralAudiometer.Properties.Settings.Default.SalutationAddressFemale = Settings.SalutationAddressFemale;
                ZentralAudiometer.Properties.Settings.Default.SalutationAddressChild = Settings.SalutationAddressChild;
                ZentralAudiometer.Properties.Settings.Default.SalutationLetterMale = Settings.SalutationLetterMale;
                ZentralAudiometer.Properties.Settings.Default.SalutationLetterFemale = Settings.SalutationLetterFemale;
                ZentralAudiometer.Properties.Settings.Default.SalutationLetterChild = Settings.SalutationLetterChild;

                demand.addCommand_ImportSalutation(Settings);
                bExecuteNeccessary = true;
            }

            // The audio device is only stored in application settings; no demand command is queued
            // for it.
            if (bNewAudioSettings)
            {
                ZentralAudiometer.Properties.Settings.Default.AudioOutput = Settings.AudioOutputDeviceDescription;
            }

            if (bExecuteNeccessary)
                demand.execute();

            // Application settings are saved on every call, even when nothing changed.
            ZentralAudiometer.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Pulls logo and signature geometry and file names through a demand export, writes each
        /// value into both Settings and application settings by chained assignment, then saves.
        /// left, height, width and the file name are shared by both calls, so a key missing from
        /// the signature file keeps the logo's value.
        /// </summary>
        internal void updatePictureSettings()
        {
            string strTag;
            double left = 0f, height = 0f, width = 0f;
            string pictureFileName = "";

            strTag = CentralAudiometerController.getLogoTag();
            getPictureDataFromBelreria(strTag, ref left, ref height, ref width, ref pictureFileName);
            ZentralAudiometer.Properties.Settings.Default.LogoLeft = Settings.LogoLeft = left;
            ZentralAudiometer.Properties.Settings.Default.LogoHeight = Settings.LogoHeight = height;
            ZentralAudiometer.Properties.Settings.Default.LogoWidth = Settings.LogoWidth = width;
            ZentralAudiometer.Properties.Settings.Default.LogoFilename = Settings.LogoFilename = pictureFileName;

            strTag = CentralAudiometerController.getSignatureTag();
            getPictureDataFromBelreria(strTag, ref left, ref height, ref width, ref pictureFileName);
            ZentralAudiometer.Properties.Settings.Default.SignatureLeft = Settings.SignatureLeft = left;
            ZentralAudiometer.Properties.Settings.Default.SignatureHeight = Settings.SignatureHeight = height;
            ZentralAudiometer.Properties.Settings.Default.SignatureWidth = Settings.SignatureWidth = width;
            ZentralAudiometer.Properties.Settings.Default.SignatureFilename = Settings.SignatureFilename = pictureFileName;

            ZentralAudiometer.Properties.Settings.Default.Save();
        }

        static private string getSignatureTag()
        {
            return "Signature";
        }

        static private string getLogoTag()
        {
            return "Logo";
        }

        private void getPictureDataFromBelreria(string tag, ref double left, ref double height, ref double width, ref string pictureFileName)
        {
            // The demand writes pictureLogo.txt or pictureSignature.txt into the export directory,
            // and this method then reads that file back.
            string exportFileName = this.getExportDirectory() + @"\" + "picture" + tag + ".txt";

            var demand = new BelreriaDemand();
            demand.addCommand_ExportPicture(tag, getExportDirectory(), exportFileName);
            demand.execute();

            var reader = new StreamReader(exportFileName, Encoding.UTF8);
            string line = "";

            bool bStart = false;
            var nf = CultureInfo.InvariantCulture.NumberFormat;

            while ((line = reader.ReadLine()) != null)
            {
                // The header is [LogoSettings] or [SignatureSettings]. Lines before it are
                // skipped; after it, every following line is read as key=value.
                if(line.StartsWith("[" +tag + "Settings]") )
                {
                    bStart = true;
                    continue;
                }

                if (bStart == true)
                {
                    // Example: Left=12.5 splits into Left and 12.5. Invariant culture parsing
                    // expects a dot as the decimal separator.
                    string[] token = line.Split('=');

                    if (token[0] == "Left")
                        
                        left = double.Parse(token[1], nf);

                    if (token[0] == "Height")
                        height = double.Parse(token[1], nf);

                    if (token[0] == "Width")
                        width = double.Parse(token[1], nf);

                    if (token[0] == "PictureFilename")
                    {
                        // The file name is taken only when the line splits into exactly two parts.
                        // An empty value after '=' still counts and gives an empty name.
                        if (token.Length == 2)
                            pictureFileName = token[1];
                    }
                }
            }

            reader.Close();
        }

        /// <summary>
        /// Expects [PersonList] on the first line and Size=n on the second. A missing header, a
        /// missing Size line or an unparsable number leaves size at 0, and the method returns with
        /// the list emptied.
        /// </summary>
        internal void readCompleteClientList(String fileName)
        {
            m_clientList.Clear();

            var reader = new StreamReader(fileName, Encoding.UTF8);
            string line = "";

            // erste Zeile zunaechst ueberlesen
            int size = 0;
            string[] token;
            // Exceptions from reading or parsing the header end up here and leave size at 0.
            try
            { 
                line = reader.ReadLine();
                if( line != null && line.Contains("[PersonList]") )
                {
                    line = reader.ReadLine();
                    if (line != null && line.Contains("Size=") )
                    {
                        token = line.Split('=');
                        size = int.Parse(token[1]);
                    }
                }
            }
            catch( Exception )
            {
            }
            
            if(size == 0)
            {
                reader.Close();
                return;
            }

            // Fields collect in client until the next [Client] line, or the end of the file,
            // completes it.
            var client = new Client();
            while ((line = reader.ReadLine()) != null)
            {
                if(line.StartsWith("[Client]") )
                {
                    // Each [Client] line completes the previous block; a block that gathered no
                    // fields is not added.
                    client.IsEditable = false;

                    if( client.IsEmpty == false) 
                    {
                        // Without a full license, reading stops at the first non-empty client.
                        // That client is then added after the loop, so the list holds one entry.
                        if( App.LicenseManager.IsFullLicense )
                            m_clientList.Add(client);
                        else
                            break;
                    }

                    client = new Client();
                    continue;
                }

                token = line.Split('=');
                if( token.Length == 2 )
                {
                    if (token[0] == "Firstname")
                        client.Firstname = token[1];
                    if (token[0] == "Lastname")
                        client.Lastname = token[1];
                    // Birthday must match dd.MM.yyyy exactly, or ParseExact throws
                    // FormatException.
                    if (token[0] == "Birthday")
                        client.Birthday = DateTime.ParseExact( token[1], "dd.MM.yyyy", CultureInfo.InvariantCulture);
                    // Gender is stored as the integer value of Client.GenderType.
                    if (token[0] == "Gender")
                        client.Gender = (Client.GenderType) int.Parse(token[1]);
                }
            }

            // The last block has no following [Client] line, so it is added here after the loop.
            client.IsEditable = false;
            m_clientList.Add(client);

            reader.Close();

            // Refreshes CurrentClient's data from a matching entry in the newly read list.
            FillCurrentClientFromList();
        }

        internal List<Client> getCompleteClientList()
        {
            return m_clientList;
        }

        internal string getExportDirectory()
        {
            // Looked up once per controller: RootDirectory, or the ExportDirectory registry value
            // when the key exists and the value is present. Later calls return the cached path.
            if (m_exportDirectory == null)
            {
                // zunaechst Root-Directory nehmen
                string path = this.RootDirectory;

                // nachsehen ob in der Registry ein weiters Verzeichnis hinterlegt ist
                string subKey = @"Software\Normefen\" + App.RegistryName + @"\CurrentVersion";
                if (Auxiliary.IsRegistryKeyExisting(subKey) == true)
                {
                    const string valueName = @"ExportDirectory";
                    string value = Auxiliary.GetRegistryValue(subKey, valueName);
                    if (value != null)
                        path = value;
                }

                m_exportDirectory = path;
            }

            return m_exportDirectory;
        }

        /// <summary>
        /// Reads key=value lines and copies the six known salutation keys into both Settings and
        /// application settings. Lines with other keys, no '=' or more than one '=' are ignored,
        /// and settings are saved once at the end.
        /// </summary>
        internal void readSalutation(string fileName)
        {
            var reader = new StreamReader(fileName, Encoding.UTF8);
            string line = "";
            string[] token;

            while ((line = reader.ReadLine()) != null)
            {
                token = line.Split('=');

                if( token.Length == 2 )
                {
                    if (token[0] == "SalutationAddressMale")
                        ZentralAudiometer.Properties.Settings.Default.SalutationAddressMale = Settings.SalutationAddressMale = token[1];
                    if (token[0] == "SalutationAddressFemale")
                        ZentralAudiometer.Properties.Settings.Default.SalutationAddressFemale = Settings.SalutationAddressFemale = token[1];
                    if (token[0] == "SalutationAddressChild")
                        ZentralAudiometer.Properties.Settings.Default.SalutationAddressChild = Settings.SalutationAddressChild = token[1];
                    if (token[0] == "SalutationLetterMale")
                        ZentralAudiometer.Properties.Settings.Default.SalutationLetterMale = Settings.SalutationLetterMale = token[1];
                    if (token[0] == "SalutationLetterFemale")
                        ZentralAudiometer.Properties.Settings.Default.SalutationLetterFemale = Settings.SalutationLetterFemale = token[1];
                    if (token[0] == "SalutationLetterChild")
                        ZentralAudiometer.Properties.Settings.Default.SalutationLetterChild = Settings.SalutationLetterChild = token[1];
                }
            }
            reader.Close();
            ZentralAudiometer.Properties.Settings.Default.Save();
        }

    }

}
