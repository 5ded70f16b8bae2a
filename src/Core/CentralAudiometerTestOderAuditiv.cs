/*
 * Sets up one kind of audiometer test in which two sounds are played with a gap between them, and
 * the expected answer is either Left or Right. The constructor passes two constants to the shared
 * CentralAudiometerTest base. It then calls fillInvariants once, which appends the unit label, the
 * two side letters, the scoring constants, the gap lengths in milliseconds and one sound file name
 * per gap and side to inherited fields. getResourceID turns a file name into a numeric resource ID
 * from its position in that file list, and setCorrectAnswer turns a side index into the expected
 * user input. The remaining properties return fixed resource strings for the header and the
 * written analysis.
 */
using System;
using System.Linq;

namespace ZentralAudiometer.Core
{
    /// <summary>
    /// Ordering test.
    /// Subject hears two sounds with a specified timespan in between.
    /// She has to decide which one comes first.
    /// </summary>
    class CentralAudiometerTestOderAuditiv : CentralAudiometerTest
    {
        /// <summary>
        /// Base of the resource ID numbering; getResourceID adds one plus the list index to it, so
        /// the first file name gets ID 2.
        /// </summary>
        const int IDW_BB_000 = 1;

        /// <summary>
        /// fillInvariants appends to inherited lists rather than replacing them, so it must run
        /// exactly once per instance; a second call would add every gap and file name again.
        /// </summary>
        public CentralAudiometerTestOderAuditiv() : base(400, 5)
        {
            fillInvariants();
        }

        /// <summary>
        /// Index 0 expects Left and 1 expects Right, the same order in which "L" and "R" are added
        /// to m_sideName; any other index, including a negative one, sets Unknown.
        /// </summary>
        public override void setCorrectAnswer(int ixName)
        {
            switch (ixName)
            {
                case 0:
                    CorrectAnswer = UserInputType.Left;
                    break;
                case 1:
                    CorrectAnswer = UserInputType.Right;
                    break;
                default:
                    CorrectAnswer = UserInputType.Unknown;
                    break;
            }
        }

        /// <summary>
        /// Returns the stored field as it is; nothing here derives it from m_currentFileName, so it
        /// keeps whatever value was last assigned.
        /// </summary>
        public override int getCurrentAudioResourceID()
        {
            return m_currentId;
        }

        /// <summary>
        /// Linear search with exact, case-sensitive string comparison. An empty fName falls back to
        /// m_currentFileName, and fName must not be null because its Length is read first. The
        /// result is IDW_BB_000 + 1 + index, so "BB5L.wav" at index 0 gives 2 and "BB6R.wav" at
        /// index 3 gives 5. A name not in the list returns -1. Because the list order fixes the
        /// IDs, inserting or reordering file names shifts every later ID.
        /// </summary>
        public override int getResourceID(string fName)
        {
            var fn = (fName.Length == 0) ? m_currentFileName : fName;

            for (var i = 0; i < m_possibleFileNames.Count(); i++)
            {
                if (m_possibleFileNames[i] == fn)
                {
                    return IDW_BB_000 + 1 + i;
                }
            }

            return -1;
        }

        public override void fillInvariants()
        {
            // Unit label for the gap values; the numbers in m_isiList are read as milliseconds.
            Measurement = "ms";
            // Side letters in index order, so 0 is "L" and 1 is "R", matching the cases in
            // setCorrectAnswer.
            m_sideName.Add("L");
            m_sideName.Add("R");
            // Every file name below starts with this prefix, followed by the gap, the side letter
            // and ".wav".
            m_prefix = "BB";
            // Scoring constants stored for the base class; how offset, factor and ideal value are
            // combined is decided there, not here.
            m_resultFunctionOffset = 20;
            m_resultFunctionFactor = 1.3;
            m_idealValue = 23;
            m_testType = TestType.OrderAuditiv;

            // 47 gaps in ascending order from 5 to 800. The step widens as the gap grows: 1 up to
            // 10, then 2 up to 30, 4 up to 50, 5 up to 80, 10 up to 100, 20 up to 200, 40 up to
            // 400 and 50 up to 800. Each value has a left and a right file name below.
            m_isiList.Add(5);
            m_isiList.Add(6);
            m_isiList.Add(7);
            m_isiList.Add(8);
            m_isiList.Add(9);
            m_isiList.Add(10);
            m_isiList.Add(12);
            m_isiList.Add(14);
            m_isiList.Add(16);
            m_isiList.Add(18);
            m_isiList.Add(20);
            m_isiList.Add(22);
            m_isiList.Add(24);
            m_isiList.Add(26);
            m_isiList.Add(28);
            m_isiList.Add(30);
            m_isiList.Add(34);
            m_isiList.Add(38);
            m_isiList.Add(42);
            m_isiList.Add(46);
            m_isiList.Add(50);
            m_isiList.Add(55);
            m_isiList.Add(60);
            m_isiList.Add(65);
            m_isiList.Add(70);
            m_isiList.Add(75);
            m_isiList.Add(80);
            m_isiList.Add(90);
            m_isiList.Add(100);
            m_isiList.Add(120);
            m_isiList.Add(140);
            m_isiList.Add(160);
            m_isiList.Add(180);
            m_isiList.Add(200);
            m_isiList.Add(240);
            m_isiList.Add(280);
            m_isiList.Add(320);
            m_isiList.Add(360);
            m_isiList.Add(400);
            m_isiList.Add(450);
            m_isiList.Add(500);
            m_isiList.Add(550);
            m_isiList.Add(600);
            m_isiList.Add(650);
            m_isiList.Add(700);
            m_isiList.Add(750);
            m_isiList.Add(800);

            // Two entries per gap, left before right, in the same ascending order as m_isiList.
            // The entry for gap index g and side s therefore sits at index 2*g + s and gets
            // resource ID 2*g + s + 2. For example, the 8 ms right file has gap index 3, so it
            // sits at index 7 and gets ID 9.
            m_possibleFileNames.Add("BB5L.wav");
            m_possibleFileNames.Add("BB5R.wav");
            m_possibleFileNames.Add("BB6L.wav");
            m_possibleFileNames.Add("BB6R.wav");
            m_possibleFileNames.Add("BB7L.wav");
            m_possibleFileNames.Add("BB7R.wav");
            m_possibleFileNames.Add("BB8L.wav");
            m_possibleFileNames.Add("BB8R.wav");
            m_possibleFileNames.Add("BB9L.wav");
            m_possibleFileNames.Add("BB9R.wav");
            m_possibleFileNames.Add("BB10L.wav");
            m_possibleFileNames.Add("BB10R.wav");
            m_possibleFileNames.Add("BB12L.wav");
            m_possibleFileNames.Add("BB12R.wav");
            m_possibleFileNames.Add("BB14L.wav");
            m_possibleFileNames.Add("BB14R.wav");
            m_possibleFileNames.Add("BB16L.wav");
            m_possibleFileNames.Add("BB16R.wav");
            m_possibleFileNames.Add("BB18L.wav");
            m_possibleFileNames.Add("BB18R.wav");
            m_possibleFileNames.Add("BB20L.wav");
            m_possibleFileNames.Add("BB20R.wav");
            m_possibleFileNames.Add("BB22L.wav");
            m_possibleFileNames.Add("BB22R.wav");
            m_possibleFileNames.Add("BB24L.wav");
            m_possibleFileNames.Add("BB24R.wav");
            m_possibleFileNames.Add("BB26L.wav");
            m_possibleFileNames.Add("BB26R.wav");
            m_possibleFileNames.Add("BB28L.wav");
            m_possibleFileNames.Add("BB28R.wav");
            m_possibleFileNames.Add("BB30L.wav");
            m_possibleFileNames.Add("BB30R.wav");
            m_possibleFileNames.Add("BB34L.wav");
            m_possibleFileNames.Add("BB34R.wav");
            m_possibleFileNames.Add("BB38L.wav");
            m_possibleFileNames.Add("BB38R.wav");
            m_possibleFileNames.Add("BB42L.wav");
            m_possibleFileNames.Add("BB42R.wav");
            m_possibleFileNames.Add("BB46L.wav");
            m_possibleFileNames.Add("BB46R.wav");
            m_possibleFileNames.Add("BB50L.wav");
            m_possibleFileNames.Add("BB50R.wav");
            m_possibleFileNames.Add("BB55L.wav");
            m_possibleFileNames.Add("BB55R.wav");
            m_possibleFileNames.Add("BB60L.wav");
            m_possibleFileNames.Add("BB60R.wav");
            m_possibleFileNames.Add("BB65L.wav");
            m_possibleFileNames.Add("BB65R.wav");
            m_possibleFileNames.Add("BB70L.wav");
            m_possibleFileNames.Add("BB70R.wav");
            m_possibleFileNames.Add("BB75L.wav");
            m_possibleFileNames.Add("BB75R.wav");
            m_possibleFileNames.Add("BB80L.wav");
            m_possibleFileNames.Add("BB80R.wav");
            m_possibleFileNames.Add("BB90L.wav");
            m_possibleFileNames.Add("BB90R.wav");
            m_possibleFileNames.Add("BB100L.wav");
            m_possibleFileNames.Add("BB100R.wav");
            m_possibleFileNames.Add("BB120L.wav");
            m_possibleFileNames.Add("BB120R.wav");
            m_possibleFileNames.Add("BB140L.wav");
            m_possibleFileNames.Add("BB140R.wav");
            m_possibleFileNames.Add("BB160L.wav");
            m_possibleFileNames.Add("BB160R.wav");
            m_possibleFileNames.Add("BB180L.wav");
            m_possibleFileNames.Add("BB180R.wav");
            m_possibleFileNames.Add("BB200L.wav");
            m_possibleFileNames.Add("BB200R.wav");
            m_possibleFileNames.Add("BB240L.wav");
            m_possibleFileNames.Add("BB240R.wav");
            m_possibleFileNames.Add("BB280L.wav");
            m_possibleFileNames.Add("BB280R.wav");
            m_possibleFileNames.Add("BB320L.wav");
            m_possibleFileNames.Add("BB320R.wav");
            m_possibleFileNames.Add("BB360L.wav");
            m_possibleFileNames.Add("BB360R.wav");
            m_possibleFileNames.Add("BB400L.wav");
            m_possibleFileNames.Add("BB400R.wav");
            m_possibleFileNames.Add("BB450L.wav");
            m_possibleFileNames.Add("BB450R.wav");
            m_possibleFileNames.Add("BB500L.wav");
            m_possibleFileNames.Add("BB500R.wav");
            m_possibleFileNames.Add("BB550L.wav");
            m_possibleFileNames.Add("BB550R.wav");
            m_possibleFileNames.Add("BB600L.wav");
            m_possibleFileNames.Add("BB600R.wav");
            m_possibleFileNames.Add("BB650L.wav");
            m_possibleFileNames.Add("BB650R.wav");
            m_possibleFileNames.Add("BB700L.wav");
            m_possibleFileNames.Add("BB700R.wav");
            m_possibleFileNames.Add("BB750L.wav");
            m_possibleFileNames.Add("BB750R.wav");
            m_possibleFileNames.Add("BB800L.wav");
            m_possibleFileNames.Add("BB800R.wav");

        }

        /// <summary>
        /// The text comes from the application's resource table rather than being fixed in code, so
        /// it follows the resource lookup culture.
        /// </summary>
        public override String Header {
            get { return Properties.Resources.S00155; }
        }


        /// <summary>
        /// These three protected overrides are read by the base class's analysis; each returns a
        /// fixed resource string belonging to this test.
        /// </summary>
        protected override String AnalysisPreamble {
            get { return Properties.Resources.S00098; }
        }

        protected override String AnalysisRecommandationVeryBad {
            get { return Properties.Resources.S00099; }
        }

        protected override String AnalysisRecommandationBad {
            get { return Properties.Resources.S00100; }
        }


    }
}
