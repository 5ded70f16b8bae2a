/*
 * Runs one adaptive listening test in which the subject must name the side a sound came from, and
 * exposes its progress to data binding through INotifyPropertyChanged. Derived classes supply the
 * ISI list, side names, file-name prefix, result coefficients and resource lookup, while this base
 * class owns the run loop. start() resets state, jumps to the configured starting ISI and draws
 * the first sound. Each eventHandler() call records a ResultItem, updates the sliding error window
 * and either moves the ISI index and draws again or ends the run through stop(), which computes
 * the pseudo-age with calcResult() before setting the final status. Status texts, the analysis and
 * the XML export read the state this loop leaves behind.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Documents;
using System.Xml;
using ZentralAudiometer.Core;
using ZentralAudiometer.Helper;

namespace ZentralAudiometer.Core
{
    /// <summary>
    /// Classe abstraite qui est dérivée par les classes de test :
    /// - OrderTest : Hörtakt
    /// - PitchTest : Tonhöhe
    /// - SequenceTest : Tonfolge
    /// </summary>
    public abstract class CentralAudiometerTest : INotifyPropertyChanged
    {
        // types spécifiques à l'audiometrie centrale
        public enum TestType
        {
            [Description("unbekannt")]
            None = 0,
            [Description("Hörtakt")]
            OrderAuditiv = 2,
            [Description("Tonhöhe")]
            Pitch = 4,
            [Description("Tonfolge")]
            Sequence = 7

        }

        // permet d'enregistrer les résultats d'un test
        public enum StatusType { None, Running, Canceled, MaxItemsStop, MaxErrorStop, DurationStop, MinIsiStop, DemoStop }

        // les différentes valeurs pour les résultats du test
        public enum UserInputType { Unknown, Right, Middle, Left, Retry }

        /// <summary>
        /// Slot states of the sliding error window: Unused until an answer has filled the slot,
        /// then Error or NoError.
        /// </summary>
        public enum ErrorType { Unused, Error, NoError }

        // expérimentation MVVM //
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the calling member's name, or for an explicit name when a
        /// derived property such as IsEmpty or ActualIsiValue changes as a side effect; nothing
        /// happens when no handler is attached.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public TestType Type // type du test
        {
            get { return m_testType; }
        }
        private StatusType m_status; // resultat du test actuel
        /// <summary>
        /// A new status records IsEmpty and IsExecuted beforehand so their notifications fire only
        /// when they actually flip: None to Running flips IsEmpty from true to false while
        /// IsExecuted stays false, and Running to MaxErrorStop flips only IsExecuted. Assigning the
        /// same status raises nothing.
        /// </summary>
        public StatusType Status
        {
            get { return m_status; }
            set
            {
                if (m_status != value)
                {
                    bool isEmptyOld = this.IsEmpty;
                    bool isExecutedOld = this.IsExecuted;
                    m_status = value;
                    NotifyPropertyChanged();
                    // Notify for dependent properties
                    if (isEmptyOld != this.IsEmpty)
                    { NotifyPropertyChanged("IsEmpty"); }
                    if (isExecutedOld != this.IsExecuted)
                    { NotifyPropertyChanged("IsExecuted"); }
                }
            }
        }
        /// <summary>
        /// True only before start or after reset; AnalysisTextList then stops after the preamble
        /// and one fixed text.
        /// </summary>
        public bool IsEmpty
        {
            get { return (this.Status == StatusType.None); }
        }
        /// <summary>
        /// True for Canceled and every Stop value, false before start and while running.
        /// </summary>
        public bool IsExecuted
        {
            get { return ((this.Status != StatusType.None) && (this.Status != StatusType.Running)); }
        }

        // coefficients de la fonction de calcul du résultat
        protected double m_resultFunctionOffset;
        /// <summary>
        /// Set by derived classes; calcResult maps a best ISI to a pseudo-age as (BestIsi - offset)
        /// / factor and an age back to a reference ISI as age * factor + offset.
        /// </summary>
        protected double m_resultFunctionFactor;

        // nom du fichier à jouer pour le test en cours
        protected string m_currentFileName;
        // identifiant de la paire son courant : 0/1 ou 2/3 ou 4/5
        protected int m_currentId;

        /// <summary>
        /// -1 means no previous draw, so the first draw never counts as a repeat; m_nbRepetitions
        /// counts how many times in a row the same side index has followed itself.
        /// </summary>
        private int m_oldRndm = -1; // randomiser nb; eliminated duplicate
        private int m_nbRepetitions; // rand repetitions

        protected TestType m_testType; // hörtakt, tonhöhe ou tonfolge
        /// <summary>
        /// 0 means not yet computed since reset; calcResult stores a value from 20 to 99.
        /// </summary>
        protected int m_pseudoAge; // Ergebnis in yrs
        private int m_Age; // Proband's age in yrs
        /// <summary>
        /// Filled by calcResult from the age given to setAge; m_targetValue is half of it, rounded.
        /// </summary>
        protected int m_refValue; // Norm-Tabellenwert in ms
        protected int m_targetValue; // Zielwert
        protected int m_idealValue; // Idealwert

        // fileName prefix based upon test type
        protected string m_prefix;
        // existing sidename(s) and side(s) based upon test type
        protected List<string> m_sideName = new List<string>();

        /// <summary>
        /// Filled outside this class; the getters below hand out the live list, and an index
        /// outside it throws ArgumentOutOfRangeException from the list.
        /// </summary>
        protected List<string> m_possibleFileNames = new List<string>();

        public List<string> getPossibleFileNames() { return m_possibleFileNames; }
        public string getPossibleFileName(int index) { return m_possibleFileNames[index]; }

        // Debug sequence report
        private string m_debugSideSequence;

        // parametres configurables utilisés par le test
        private CentralAudiometerSetup m_setup;

        // nombre de répétition par oreille
        private int m_nbRepeatsLeft;
        /// <summary>
        /// Replay counters per side; each Retry increments the one matching the current correct
        /// answer, and the next recorded answer copies all three into its ResultItem and then
        /// zeroes them.
        /// </summary>
        private int m_nbRepeatsRight;
        private int m_nbRepeatsMiddle;

        /// <summary>
        /// One ResultItem per non-Retry answer, in answer order; cleared by reset() and handed to
        /// XMLWriter by exportData().
        /// </summary>
        private List<ResultItem> m_results = new List<ResultItem>();
        protected bool m_doShowPraise;
        private DateTime m_date;
        /// <summary>
        /// Start of the current answer timing; inputStarted() refreshes it and eventHandler
        /// subtracts it from the answer time to fill answerDelay.
        /// </summary>
        private DateTime m_dwInputStart = new DateTime();
        /// <summary>
        /// Holds the ISI index of each draw, next to m_debugSideSequence which concatenates the
        /// chosen side names; both are cleared by reset().
        /// </summary>
        private List<int> m_debugIsiSequence = new List<int>();
        private List<string> m_statusInfo = new List<string>();

        // retourne la liste des valeurs en ISI dans l'ordre de decroissant utiliser pour le test
        protected List<int> m_isiList = new List<int>();

        // index de l'isi actuellement utilisé (servira au calcul des résultats)
        private int m_ixIsi;
        private int m_isi;

        // index de l'item dans la liste de tirages utilisé (pour affichage de l'étape courante)
        private int m_ixItem;

        // la derniere mesure en ISI validée par le sujet
        protected int m_bestIsi;

        // La mesure du meilleur seuil atteint par le candidat (exprimé en Millisecondes)
        protected string m_measurement;

        // Bonne réponse pour le tirage
        protected UserInputType m_correctAnswer;

        /// <summary>
        /// Most recent answers with the newest at index 0; reset() fills it with one Unused entry
        /// per configured window slot (7 by default), and Error01 to Error07 address indices 0 to
        /// 6.
        /// </summary>
        private List<ErrorType> m_isError;
        /// <summary>
        /// Number of Error entries currently in the window, recounted from scratch after every
        /// answer.
        /// </summary>
        private int m_nbErrors;

        /// <summary>
        /// Position in m_isiList of the ISI being played; a change also notifies ActualIsiValue
        /// because that value is derived from the index. The setter accepts -1 and values past the
        /// end, which eventHandler then corrects or turns into a stop.
        /// </summary>
        public int ActualIsiIndex
        {
            get { return m_ixIsi; }
            set
            {
                if (m_ixIsi != value)
                {
                    m_ixIsi = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("ActualIsiValue");
                }
            }
        }
        /// <summary>
        /// Reads 0 whenever the test is not running or the index lies outside m_isiList, so callers
        /// never get an index exception from it.
        /// </summary>
        public int ActualIsiValue
        {
            get
            {
                if (isRunning() && (this.ActualIsiIndex < m_isiList.Count) && (this.ActualIsiIndex >= 0))
                {
                    return this.m_isiList[ActualIsiIndex];
                }
                else
                {
                    return 0;
                }
            }
            set { }
        }
        public string Measurement
        {

            get { return m_measurement; }
            set
            {
                if (m_measurement != value)
                {
                    m_measurement = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public UserInputType CorrectAnswer
        {

            get { return m_correctAnswer; }
            set
            {
                if (m_correctAnswer != value)
                {
                    m_correctAnswer = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public int ActualItemIndex
        {
            get { return m_ixItem; }
            set
            {
                if (m_ixItem != value)
                {
                    m_ixItem = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Lowest ISI answered correctly in this run, -1 until the first correct answer; a change
        /// is logged and also notifies BestIsiString, which shows --- for any value of 0 or below.
        /// </summary>
        public int BestIsi
        {
            get { return m_bestIsi; }
            set
            {
                if (m_bestIsi != value)
                {
                    Auxiliary.logprintLine(Auxiliary.LogEntryType.TestHeader1, String.Format("BestIsi.set {0}", value));
                    m_bestIsi = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged("BestIsiString");
                }
            }
        }
        public string BestIsiString
        {
            get
            {
                if (m_bestIsi > 0)
                {
                    return m_bestIsi.ToString();
                }
                else
                {
                    return "---";
                }
            }
            set { }
        }
        /// <summary>
        /// Error01 to Error07 expose window slots 0 to 6 one by one for binding; each setter
        /// notifies even when the value is unchanged.
        /// </summary>
        public ErrorType Error01
        {
            get { return m_isError[0]; }
            set
            {
                m_isError[0] = value;
                NotifyPropertyChanged();
            }
        }
        public ErrorType Error02
        {
            get { return m_isError[1]; }
            set
            {
                m_isError[1] = value;
                NotifyPropertyChanged();
            }
        }
        public ErrorType Error03
        {
            get { return m_isError[2]; }
            set
            {
                m_isError[2] = value;
                NotifyPropertyChanged();
            }
        }
        public ErrorType Error04
        {
            get { return m_isError[3]; }
            set
            {
                m_isError[3] = value;
                NotifyPropertyChanged();
            }
        }
        public ErrorType Error05
        {
            get { return m_isError[4]; }
            set
            {
                m_isError[4] = value;
                NotifyPropertyChanged();
            }
        }
        public ErrorType Error06
        {
            get { return m_isError[5]; }
            set
            {
                m_isError[5] = value;
                NotifyPropertyChanged();
            }
        }
        public ErrorType Error07
        {
            get { return m_isError[6]; }
            set
            {
                m_isError[6] = value;
                NotifyPropertyChanged();
            }
        }

        private ErrorType getErrorValue(int index)
        {
            return m_isError[index];
        }
        private void swapAllErrors()
        {
        }
        /// <summary>
        /// Shifts the window one slot toward the end through the bound properties, dropping the
        /// oldest entry held in Error07, and stores the new answer in Error01; copying from the end
        /// first keeps each value from being overwritten before it moves. Example: [E,N,N,N,N,N,E]
        /// plus NoError gives [N,E,N,N,N,N,N].
        /// </summary>
        private void setErrorValue(ErrorType isError)
        {
            Error07 = Error06;
            Error06 = Error05;
            Error05 = Error04;
            Error04 = Error03;
            Error03 = Error02;
            Error02 = Error01;
            Error01 = isError;
        }

        // called in derived classes constructors for method reset() polymorphy
        public abstract void fillInvariants();

        // les méthodes abstraites suivantes seront implémentées dans les classes dérivées
        public abstract void setCorrectAnswer(int ixName);
        /// <summary>
        /// chooseRandomAnswer treats -1 from getResourceID() as a missing sound for
        /// m_currentFileName and moves on to the next side.
        /// </summary>
        public abstract int getCurrentAudioResourceID();
        public abstract int getResourceID(string fName = "");
        public abstract string Header { get; }
        protected abstract string AnalysisPreamble { get; }
        protected abstract string AnalysisRecommandationVeryBad { get; }
        protected abstract string AnalysisRecommandationBad { get; }


        /// <summary>
        /// The positive recommendation texts are shared resources for every test type, whereas the
        /// preamble and the negative recommendations come from the derived class.
        /// </summary>
        string AnalysisRecommandationGood { get { return ZentralAudiometer.Properties.Resources.S00069; } }
        string AnalysisRecommandationVeryGood { get { return ZentralAudiometer.Properties.Resources.S00070; } }
        string AnalysisNoRecommandation { get { return ZentralAudiometer.Properties.Resources.S00071; } }

        /// <summary>
        /// Builds the analysis paragraph by paragraph: the preamble, then for an empty test only a
        /// fixed notice, otherwise the best-ISI line, the pseudo-age line and, once an age given
        /// through setAge has produced reference and target values, one recommendation. Example
        /// with target 50, reference 100 and ideal 30: BestIsi 120 or -1 gives very bad, 80 bad, 40
        /// good and 25 very good.
        /// </summary>
        public List<string> AnalysisTextList
        {
            get
            {
                List<string> analysis = new List<string>();

                analysis.Add(AnalysisPreamble);

                if (IsEmpty)
                {
                    analysis.Add(ZentralAudiometer.Properties.Resources.S00072);
                    return analysis;
                }

                // BestIsi exprimé en ms 
                if (m_bestIsi > 0)
                {
                    analysis.Add(String.Format(ZentralAudiometer.Properties.Resources.S00073, m_bestIsi, getMeasurement()));
                }
                else
                {
                    analysis.Add(String.Format(ZentralAudiometer.Properties.Resources.S00074));
                }

                if (m_pseudoAge > 0)
                {
                    analysis.Add(String.Format(ZentralAudiometer.Properties.Resources.S00075, m_pseudoAge));
                }
                else
                {
                    analysis.Add(String.Format(ZentralAudiometer.Properties.Resources.S00076));
                }

                if ((m_refValue > 0) && (m_targetValue > 0))
                {
                    // BestIsi below 0 means no correct answer at all, which is ranked together
                    // with results above the reference value.
                    if (BestIsi < 0 || BestIsi > m_refValue)
                    {
                        analysis.Add(String.Format(AnalysisRecommandationVeryBad, m_targetValue, m_measurement));
                    }
                    else if (BestIsi > m_targetValue && BestIsi <= m_refValue)
                    {
                        analysis.Add(String.Format(AnalysisRecommandationBad, m_targetValue, m_measurement));
                    }
                    else if (BestIsi <= m_targetValue && m_bestIsi > m_idealValue)
                    {
                        analysis.Add(String.Format(AnalysisRecommandationGood));
                    }
                    else if (BestIsi <= m_idealValue)
                    {
                        analysis.Add(String.Format(AnalysisRecommandationVeryGood));
                    }

                }
                return analysis;
            }
        }

        // selon la valeur ISI atteinte, usePraise() choisit le mot de félicitation :
	    // 0 = pas de félicitation
	    // 1 = GOOD JOB!!!
	    // 2 = Great!!!!
        // 3 = WOW!!!!!!!
	    // 4 = SOOO Fantastic !!!!!
        public virtual Int32 usePraise()
        {
    	    // Returns 0 whenever praise is off, which eventHandler sets after every wrong answer;
    	    // otherwise a lower current ISI earns a higher level: 200 gives 1, 100 gives 2, 50
    	    // gives 3 and 30 gives 4. Outside a run ActualIsiValue reads 0, so an active flag then
    	    // yields 4.
    	    if(! m_doShowPraise)
        	    return 0;
    	
            if( this.ActualIsiValue >=180 )
    	        return 1;
            if( this.ActualIsiValue >=70 )
    	        return 2;
            if( this.ActualIsiValue >=38 ) // jan26 +remplacement de 47 par 38
    	        return 3;
    	    return 4;
        }

        /// <summary>
        /// Sets the counters directly, then builds the setup object before calling reset(), which
        /// reads the error window size and restamps the start time through it. Runs before any
        /// derived constructor body, so m_isiList and m_sideName are still empty here.
        /// </summary>
        protected CentralAudiometerTest(int startIsi, int minIsi)
        {
            m_nbErrors = 0;

            this.Status = StatusType.None;
            m_oldRndm = -1;
            m_nbRepetitions = 0;
            this.ActualIsiIndex = 0;
            this.ActualItemIndex = 0;
            this.BestIsi = -1;

            m_pseudoAge = 0;
            m_Age = 0;
            m_refValue = 0;
            m_targetValue = 0;

            this.m_nbRepeatsLeft = 0;
            this.m_nbRepeatsRight = 0;
            this.m_nbRepeatsMiddle = 0;

            m_dwInputStart = DateTime.Now;

            // configure les paramètres pour le test audiometrique voulu
            m_setup = new CentralAudiometerSetup(startIsi, minIsi);

            // force une remise à zero des variables membres
            this.reset();
        }

        /// <summary>
        /// Order matters: reset() leaves the status at None, and Running must be set before
        /// chooseRandomAnswer because ActualIsiValue, used in the file name, reads 0 when not
        /// running. findIxIsi returns -1 if the start ISI is not in the list, in which case
        /// ActualIsiValue also reads 0.
        /// </summary>
        public void start()
        {
            this.reset();
            this.Status = StatusType.Running;
            this.ActualIsiIndex = findIxIsi(m_setup.getStartIsi());
            chooseRandomAnswer();
        }

        /// <summary>
        /// Computes the pseudo-age and reference values before changing the status, so handlers
        /// reacting to the Status notification already read the final results.
        /// </summary>
        public void stop( StatusType endStatus )
        {
            Auxiliary.logprintLine(Auxiliary.LogEntryType.TestHeader1, "Test::stop() 000");

            calcResult();

            this.Status = endStatus;

            Auxiliary.logprintLine(Auxiliary.LogEntryType.TestHeader1, "Test::stop() END\n");
        }

        // L'utilisateur a choisi l'oreille où il a entendu le son. 
        public void eventHandler(UserInputType answer)
        {
            // Taken first so that answerDelay excludes the bookkeeping below.
            DateTime dwAnswerTime = DateTime.Now;

            // Programm forcé à rejouer le son actuel ?
            if (answer == UserInputType.Retry)
            {
                // A replay neither records a result nor draws a new sound; it only counts one more
                // replay for the side currently expected, and throws NotImplementedException when
                // the expected answer is Unknown or Retry.
                switch (m_correctAnswer)
                {
                    case UserInputType.Left:
                        ++m_nbRepeatsLeft;
                        break;
                    case UserInputType.Middle:
                        ++m_nbRepeatsMiddle;
                        break;
                    case UserInputType.Right:
                        ++m_nbRepeatsRight;
                        break;
                    default: throw new NotImplementedException();
                }
                return; // sortie anticipée
            }

            ResultItem result = new ResultItem();
            // Reponse manuelle
            bool correctManualResult = this.isCorrectAnswer(answer);
            if (correctManualResult)
            {
                result.result = BelreriaDemand.getResource("S_Xml_correct");
            }
            else
            {
                result.result = BelreriaDemand.getResource("S_Xml_wrong");
            }
            // Captured before the index moves, so each item stores the ISI the answer was given
            // at.
            result.isi = ActualIsiValue;
            switch (m_correctAnswer)
            {
                case UserInputType.Left:
                    result.side = BelreriaDemand.getResource("S_Xml_left");
                    break;
                case UserInputType.Right:
                    result.side = BelreriaDemand.getResource("S_Xml_right");
                    break;
                case UserInputType.Middle:
                    result.side = BelreriaDemand.getResource("S_Xml_middle");
                    break;
                default: throw new NotImplementedException();
            }
            result.repeatCenter = m_nbRepeatsMiddle;
            result.repeatLeft = m_nbRepeatsLeft;
            result.repeatRight = m_nbRepeatsRight;
            // Counters restart so the next item carries only the replays made for its own sound.
            m_nbRepeatsLeft = m_nbRepeatsMiddle = m_nbRepeatsRight = 0;
            result.answerDelay = dwAnswerTime - m_dwInputStart;
            m_results.Add(result);

            // The window is shifted first and the errors recounted over all slots; with the
            // default limit of 3 in 7, a window [E,N,E,N,N,N,N] plus a wrong answer becomes
            // [E,E,N,E,N,N,N], three errors, and the wrong-answer branch stops with MaxErrorStop.
            setErrorValue((correctManualResult)?ErrorType.NoError:ErrorType.Error);
            m_nbErrors = 0;
            for (int ix = 0; ix < m_isError.Count(); ++ix)
            {
                m_nbErrors += (getErrorValue(ix) == ErrorType.Error) ? 1 : 0;
            }
            if (correctManualResult) // reponse correcte
            {
                m_doShowPraise = true;
                // -1 marks no best value yet, so the first correct answer always sets it; later
                // only a lower ISI replaces it.
                if (BestIsi == -1 || ActualIsiValue < m_bestIsi)
                {
                    BestIsi = ActualIsiValue;
                }

                // ActualItemIndex counts draws since start, so without a full license the run ends
                // when the eighth drawn item is answered, before the index moves.
                if (!App.LicenseManager.IsFullLicense && (ActualItemIndex >= CentralAudiometerSetup.NbMaxItemsDemo))
                {
                    // en démo on s'arrete au 8è item
                    stop(StatusType.DemoStop);
                    return;
                }

                // Les reponses correctes n'influent pas sur le nombre d'Erreurs
                if (ActualItemIndex >= m_setup.getNbMaxItems())
                {
                    // With the default limit of 40 the run ends on the answer to the fortieth
                    // drawn item.
                    stop(StatusType.MaxItemsStop);
                    return;
                }

                // A correct answer moves one step toward the start of m_isiList; stepping past
                // index 0 puts the index back at 0 and ends with MinIsiStop, as does landing on a
                // value below the configured minimum.
                ActualIsiIndex--; // go to previous ISI from collection
                if (ActualIsiIndex < 0)
                {
                    ActualIsiIndex = 0;
                    stop(StatusType.MinIsiStop);
                    return;
                }

                // seuil minimal atteint
                if (ActualIsiValue < m_setup.getMinIsi())
                {
                    stop(StatusType.MinIsiStop);
                    return;
                }
            }
            else
            {
                // Praise is cleared and the error limit is checked first, so an error stop takes
                // precedence over the demo and item limits.
                m_doShowPraise = false;
                if (m_nbErrors >= m_setup.getNbMaxErrors())
                {
                    stop(StatusType.MaxErrorStop);
                    return;
                }

                if (!App.LicenseManager.IsFullLicense && ActualItemIndex >= CentralAudiometerSetup.NbMaxItemsDemo)
                {
                    // en démo on s'arrete au 8è item
                    stop(StatusType.DemoStop);
                    return;
                }

                if( ActualItemIndex >= m_setup.getNbMaxItems() )
                {
                    stop(StatusType.MaxItemsStop);
                    return;
                }

                // A wrong answer moves by the configured step (4 by default) toward the end of the
                // list and is clamped to the last entry; with 10 entries, index 7 goes to 11 and
                // is clamped to 9.
                ActualIsiIndex += m_setup.getIsiIncreaseSteps(); // avance de N rangs. par exemple, avec un pas=8, on passe de 1 à 9; 9 à 17, 17 à 25
                if (ActualIsiIndex >= m_isiList.Count())
                {
                    ActualIsiIndex = m_isiList.Count() - 1;
                }
            }
            // Reached only when no stop fired; draws the next sound at the updated ISI.
            chooseRandomAnswer();
        }

        /// <summary>
        /// Returns every run-time field to its pre-start state and restamps m_date and the setup's
        /// start time; called by the constructor and by start(). It leaves m_Age, m_refValue,
        /// m_targetValue and the ISI and side lists untouched, so an age set earlier survives a
        /// restart.
        /// </summary>
        public void reset()
        {
            // The window is rebuilt with one Unused entry per slot; the Error01 to Error07
            // assignments then only raise notifications so bound views clear, and they need at
            // least seven slots to exist.
            m_isError = new List<ErrorType>(m_setup.getErrorWindowSize());
            for (int ix = 0; ix < m_setup.getErrorWindowSize(); ++ix)
            {
                m_isError.Add(ErrorType.Unused);
            }
            this.Error01 = ErrorType.Unused;
            this.Error02 = ErrorType.Unused;
            this.Error03 = ErrorType.Unused;
            this.Error04 = ErrorType.Unused;
            this.Error05 = ErrorType.Unused;
            this.Error06 = ErrorType.Unused;
            this.Error07 = ErrorType.Unused;
            this.m_nbErrors = 0;

            this.Status = StatusType.None;
            m_oldRndm = -1;
            m_nbRepetitions = 0;
            this.ActualIsiIndex = 0;
            this.ActualItemIndex = 0;
            this.BestIsi = -1;

            m_pseudoAge = 0;

            m_nbRepeatsLeft = m_nbRepeatsMiddle = m_nbRepeatsRight = 0;

            m_date = DateTime.Now; // remember time of test start

            m_doShowPraise = false; // no praise words on screen
            m_results.Clear();

            m_debugSideSequence = "";
            m_debugIsiSequence.Clear();

            m_setup.reset();
        }

        // answer : Centre, Right, Left
        private bool isCorrectAnswer(UserInputType answer)
        {
            return ( answer == this.CorrectAnswer);
        }

        public bool isRunning() { return this.Status == StatusType.Running; }

        /// <summary>
        /// getDurationTime converts the setup's 180 seconds to 180000 ms; getDelayTime is already
        /// in milliseconds (500 by default).
        /// </summary>
        public int getDurationTime() { return m_setup.getDurationTime(); }
        public int getDelayTime() { return m_setup.getDelayTime(); }
        public string getMeasurement() { return this.Measurement; }
        public int getBestIsi() { return this.BestIsi; }
        public int getRefValue() { return m_refValue; }
        public int getTargetValue() { return m_targetValue; }
        public int getIdealValue() { return m_idealValue; }

        // Create a test with specific result
        public void createFakeTest(int bestIsi)
        {
            this.Status = StatusType.DurationStop;
            this.BestIsi = bestIsi;
        }

        // tirage au sort de la réponse.
        // l'ordre des 3 possibilitlés (G,C,D) variera à chaque tirage, qui fait office de mélange
        private void chooseRandomAnswer()
        {
            // on empeche la génération de 2 sons identiques à la suite
            int newNb = 0;
            // loop is true when the last file name had no resource; the next attempt then rotates
            // to the following side instead of drawing again. After five attempts the last name is
            // kept whatever its lookup returned.
            bool loop = false;
            int tryNb = 0;
            string newFName;
            do
            {
                if (!loop)
                {
                    // generation of new Nb (range 0-2):
                    newNb = Auxiliary.GenerateRandomNumber(m_sideName.Count());

                    // Caps runs of the same side: after four identical draws the streak counter is
                    // 3 (with the default maximum of 4), so a fifth identical draw is rotated to
                    // the next side, wrapping to 0 after the last.
                    if (newNb == m_oldRndm && m_nbRepetitions >= m_setup.getMaxRepetitions() - 1)
                    {
                        ++newNb;
                        if (newNb == m_sideName.Count())
                        {
                            newNb = 0;
                        }
                    }
                }
                else
                {
                    ++newNb;
                    if (newNb == m_sideName.Count())
                        newNb = 0;
                }
                newFName = m_sideName[newNb];


                // Example: prefix P, ISI 120 and side name L give P120L.wav.
                m_currentFileName = m_prefix + this.ActualIsiValue.ToString() + newFName + ".wav";
                loop = (m_currentId = currentFileID()) == -1;
                ++tryNb;
            }
            while ((tryNb != 5) && loop != false);
            // A repeat of the previous side increments the streak and any other side restarts it
            // at 0; the comparison uses the final index after any rotation.
            m_nbRepetitions = (newNb == m_oldRndm) ? m_nbRepetitions + 1 : 0;
            m_oldRndm = newNb;


            // ActualItemIndex is 1 after the first sound of a run; the demo and item limits in
            // eventHandler compare against this count.
            ActualItemIndex += 1;

            // Le nom du fichier wave à jouer est maintenant choisi
            // On peut maintenant retrouver la bonne réponse attendue par l'usage en fonction du nom du fichier sonore
            setCorrectAnswer(newNb);

            m_debugSideSequence += newFName;
            m_debugIsiSequence.Add(ActualIsiIndex);
        }

        public string getCurrentAudioFileName() { return m_currentFileName; }

        /// <summary>
        /// Rebuilds the shared m_statusInfo list on every call, so a list returned earlier is
        /// cleared and refilled too. After a run it gives the date, the end reason, the best value
        /// and the pseudo-age; while running, the best value and the window. A pseudo-age of 0
        /// means calcResult has not run since reset and yields a single placeholder line.
        /// </summary>
        private List<string> getStatusInfo()
        {
            m_statusInfo.Clear();
            // date du demarrage du test
            // detail du resultat
            // nombre d'erreurs = se lit a la lecture de la fenetre saliante d'erreurs numerotées
            //            entre le premier mot et le second
            // taille de la fenetre saliante

            if (isRunning() == false)
            {
                if (m_pseudoAge == 0)
                {
                    m_statusInfo.Add(ZentralAudiometer.Properties.Resources.S00082);
                }
                else
                {
                    // resultat de la fenetre n est stockée dans m_isiIndex
                    if (m_date.Year > 2000)
                    {
                        String dateInfo = "   " + String.Format(ZentralAudiometer.Properties.Resources.S00140, m_date.ToShortDateString(), m_date.ToShortTimeString());
                        m_statusInfo.Add(dateInfo);
                    }

                    // specifik result literally :
                    String resultText;
                    switch (m_status)
                    {
                        case StatusType.None:
                            resultText = ZentralAudiometer.Properties.Resources.S00083;
                            break;
                        case StatusType.Running:
                            resultText = ZentralAudiometer.Properties.Resources.S00084;
                            break;
                        case StatusType.Canceled:
                            resultText = ZentralAudiometer.Properties.Resources.S00085;
                            break;
                        case StatusType.MaxErrorStop:
                            resultText = ZentralAudiometer.Properties.Resources.S00086;
                            break;
                        case StatusType.MaxItemsStop:
                            resultText = ZentralAudiometer.Properties.Resources.S00087;
                            break;
                        case StatusType.DurationStop:
                            resultText = ZentralAudiometer.Properties.Resources.S00088;
                            break;
                        case StatusType.MinIsiStop:
                            resultText = ZentralAudiometer.Properties.Resources.S00089;
                            break;
                        case StatusType.DemoStop:
                            resultText = ZentralAudiometer.Properties.Resources.S00203; // Demo test completed !
                            break;
                        default:
                            throw new NotImplementedException();

                    }
                    m_statusInfo.Add(ZentralAudiometer.Properties.Resources.S00128 + resultText);


                    Auxiliary.logprintLine(Auxiliary.LogEntryType.TestHeader1, String.Format("Test::getStatusInfo() 100 : BestIsi={0}", BestIsi));
                    // Best Level line
                    String bestValue;
                    if (BestIsi > 0)
                    {
                        bestValue = ZentralAudiometer.Properties.Resources.S00090 + BestIsi.ToString() + " " + getMeasurement();
                    }
                    else
                    {
                        bestValue = ZentralAudiometer.Properties.Resources.S00090 + "--- " + getMeasurement();
                    }
                    m_statusInfo.Add(bestValue);

                    // TestResult second command line
                    String result = ZentralAudiometer.Properties.Resources.S00091;
                    String line;
                    if (m_pseudoAge == 0)
                    {
                        line = result + ZentralAudiometer.Properties.Resources.S00092; // "--"
                    }
                    else
                    {
                        if (m_pseudoAge < 20) // AUX premier resultat a regler a 20
                        {
                            line = result + ZentralAudiometer.Properties.Resources.S00093; // "< 20"
                        }
                        else
                        {
                            if (m_pseudoAge > 99) // aux second resultat a regler a 99
                            {
                                line = result + ZentralAudiometer.Properties.Resources.S00094; // "> 99"
                            }
                            else
                            {
                                line = result + ZentralAudiometer.Properties.Resources.S00095 + m_pseudoAge.ToString() + ZentralAudiometer.Properties.Resources.S00096;
                            }
                        }
                    }
                    m_statusInfo.Add(line);
                }
            }
            else
            {
                if (BestIsi > 0)
                {
                    if (BestIsi > 0)
                    {
                        m_statusInfo.Add("   Bestwert: " + BestIsi.ToString() + " " + getMeasurement());
                    }
                    else
                    {
                        m_statusInfo.Add("   Bestwert: " + "--- " + getMeasurement());
                    }
                }
                else
                {
                    m_statusInfo.Add(ZentralAudiometer.Properties.Resources.S00097); // "   Bestwert : ---"
                }


                // deuxieme ligne : le nombre d'erreurs et la fenetre saliante des erreurs avec un "#" pour les erreurs
                String msg = "Antworten: " + m_nbErrors + "   |   ";

                // Example: window [E,N,N,E,N,Unused,Unused] prints # _ _ # _ _ _, since Unused
                // slots print like correct answers.
                for (int ix = 0; ix < m_isError.Count(); ix++)
                {
                    if (getErrorValue(ix) == ErrorType.Error)
                    {
                        msg += " #";
                    }
                    else
                    {
                        msg += " _";
                    }
                }
                m_statusInfo.Add(msg);
            }
            return m_statusInfo;
        }

        /// <summary>
        /// eventHandler overwrites this flag on every recorded answer.
        /// </summary>
        public void showPraise(bool showIt)
        {
            m_doShowPraise = showIt;
        }

        /// <summary>
        /// Recomputes at once, so AnalysisTextList gets reference and target values as soon as an
        /// age is given, also after the test has stopped. Example with offset 20 and factor 2: age
        /// 40 gives reference 100 and target 50.
        /// </summary>
        public void setAge(int age)
        {
            m_Age = age;
            calcResult();
        }

        // Write the test (settings and results) into a specific XML file.
        // The test type suffix is inserted before the extension of the given file path.
        // Microsoft XmlDocument can handle any kind of characters like german's umlaut
        public string exportData(string fullFilePath, Client client)
        {

            // TestType.None matches no case and leaves the suffix empty.
            String suffix = "";
            switch (m_testType)
            {
                case TestType.OrderAuditiv:
                    suffix = "_BrainA10"; // "Order";
                    break;
                case TestType.Pitch:
                    suffix = "_Sound10"; // "Pitch";
                    break;
                case TestType.Sequence:
                    suffix = "_Trio10"; // "Sequence";
                    break;
            }

            // The suffix goes before the last dot, so results.xml becomes results_Sound10.xml for
            // a pitch test; the path needs a dot, since LastIndexOf returns -1 otherwise and
            // Insert throws.
            int ind = fullFilePath.LastIndexOf(".");
            fullFilePath = fullFilePath.Insert(ind, suffix);

            // The returned path is the one actually written, suffix included.
            XMLWriter xmlWrite = new XMLWriter();
            xmlWrite.createResultFile(fullFilePath, m_testType, m_setup, client, m_results);
            return fullFilePath;
        }

        /// <summary>
        /// Restarts the answer timer used for answerDelay; without a call the delay runs from the
        /// previous call or from construction, since reset() leaves it alone.
        /// </summary>
        public void inputStarted()
        {
            m_dwInputStart = System.DateTime.Now;
        }

        /// <summary>
        /// chooseRandomAnswer sets m_currentFileName just before calling this, and uses -1 as the
        /// sign of a missing sound.
        /// </summary>
        private int currentFileID()
        {
            return getResourceID();
        }

        /// <summary>
        /// Linear search returning the first matching index, or -1 when the value is absent.
        /// </summary>
        private int findIxIsi(int isiValue)
        {
            for (int ix = 0; ix < m_isiList.Count(); ix++)
            {
                if (m_isiList[ix] == isiValue)
                {
                    return ix;
                }
            }
            return -1;
        }
        /// <summary>
        /// Rounds half away from zero: 2.5 gives 3, 2.49 gives 2 and -2.5 gives -3, whereas
        /// Math.Round rounds halves to even by default.
        /// </summary>
        public static double MyRound(double f)
        {
            float sign = Math.Sign(f);
            f = Math.Abs(f);
            float n = (int)f;
            double b = f - n;
            if (b >= 0.5)
                return (n + 1) * sign;
            else
                return n * sign;

        }

        /// <summary>
        /// Turns the best ISI into a pseudo-age clamped to 20..99, with 99 when there was no
        /// correct answer, and once an age is known derives the reference ISI and a target of half
        /// of it. Example with offset 20 and factor 2: BestIsi 100 gives (100 - 20) / 2 = 40,
        /// BestIsi 40 gives 10 which becomes 20, and age 37 gives reference 94 and target 47.
        /// </summary>
        private void calcResult()
        {
            Auxiliary.logprintLine(Auxiliary.LogEntryType.TestHeader1, "Test::calcResult() 000");
            Auxiliary.logprintLine(Auxiliary.LogEntryType.TestHeader1, String.Format("Test::calcResult() 010 : BestIsi={0}", BestIsi));
            // 0 counts as a measured value; only the -1 sentinel takes the fixed 99 path.
            if (BestIsi >= 0)
            {
                // en décimal
                m_pseudoAge = (int)CentralAudiometerTest.MyRound((BestIsi - m_resultFunctionOffset) / m_resultFunctionFactor);
                if (m_pseudoAge < 20)
                {
                    // selon les specs, un age < 20 est stocké à 20
                    m_pseudoAge = 20;
                }
                else
                {
                    if (m_pseudoAge > 99)
                    {
                        // selon les specs, un age > 99 est stocké à 99
                        m_pseudoAge = 99;
                    }
                }
            }
            else
            {
                // selon les specs, l'age est naturellement à 99
                m_pseudoAge = 99;
            }

            // m_Age stays 0 until setAge, so without an age the reference and target keep their
            // previous values, 0 after construction.
            if (m_Age > 0)
            {
                m_refValue = (int)CentralAudiometerTest.MyRound(m_Age * m_resultFunctionFactor + m_resultFunctionOffset);
                m_targetValue = (int)CentralAudiometerTest.MyRound(m_refValue * 0.5);
            }
            Auxiliary.logprintLine(Auxiliary.LogEntryType.TestHeader1, "Test::calcResult() END\n");
        }
    }
}
