/*
 * Sets up a three-choice audiometer test in which the expected answer is Left, Middle or Right and
 * the stimulus values are gaps in milliseconds. The constructor passes two constants to the
 * CentralAudiometerTest base and then calls fillInvariants once, which appends the unit, three
 * side letters, scoring constants, 42 gap values and 87 file names to inherited fields.
 * setCorrectAnswer maps indices 0 to 2 onto the three inputs, and getResourceID finds a file
 * name's position in the list and turns it into a numeric ID. The string properties return fixed
 * resource texts used for the header and analysis.
 */
using System;
using System.Linq;

namespace ZentralAudiometer.Core
{
    class CentralAudiometerTestSequence : CentralAudiometerTest
    {
        /// <summary>
        /// Base of the ID numbering; getResourceID adds one plus the list index, so the first file
        /// name maps to 2.
        /// </summary>
        const int IDW_TB_000 = 1;

        /// <summary>
        /// fillInvariants appends rather than replaces, so running it a second time would duplicate
        /// every gap and file entry.
        /// </summary>
        public CentralAudiometerTestSequence() : base(400, 5)
        {
            fillInvariants();
        }

        /// <summary>
        /// Three indices in the order "L", "M", "R" are added to m_sideName: 0 Left, 1 Middle, 2
        /// Right. Every other index gives Unknown.
        /// </summary>
        public override void setCorrectAnswer(int ixName)
        {
            switch (ixName)
            {
                case 0:
                    CorrectAnswer = UserInputType.Left;
                    break;
                case 1:
                    CorrectAnswer = UserInputType.Middle;
                    break;
                case 2:
                    CorrectAnswer = UserInputType.Right;
                    break;
                default:
                    CorrectAnswer = UserInputType.Unknown;
                    break;
            }
        }

        /// <summary>
        /// Returns the stored field unchanged; it is not recomputed from the current file name.
        /// </summary>
        public override int getCurrentAudioResourceID()
        {
            return m_currentId;
        }

        /// <summary>
        /// Exact, case-sensitive linear search. An empty fName falls back to m_currentFileName, and
        /// fName must be non-null since its Length is read. The ID is IDW_TB_000 + 1 + index:
        /// "TB12M.wav" at index 2 gives 4, and "TB38R.wav" at index 26 gives 28. A gap and side
        /// pair with no entry, such as "TB10M.wav", returns -1.
        /// </summary>
        public override int getResourceID(string fName)
        {
            var fn = (fName.Length == 0) ? m_currentFileName : fName;

            for (var i = 0; i < m_possibleFileNames.Count(); i++)
            {
                if (m_possibleFileNames[i] == fn)
                {
                    return IDW_TB_000 + 1 + i;
                }
            }

            return -1;
        }

        public override void fillInvariants()
        {
            // Gap values in m_isiList are labelled as milliseconds.
            Measurement = "ms";
            // Three side letters, so index 1 now means Middle and Right moves to index 2.
            m_sideName.Add("L");
            m_sideName.Add("M");
            m_sideName.Add("R");
            // Each file name below is this prefix, the gap, one side letter and ".wav".
            m_prefix = "TB";
            // Scoring constants for the base class, which decides how offset, factor and ideal
            // value combine.
            m_resultFunctionOffset = -56;
            m_resultFunctionFactor = 3.8;
            m_idealValue = 10;
            m_testType = TestType.Sequence;

            // 42 ascending gaps from 10 to 800. The step is 2 up to 30, then 4 up to 50, 5 up to
            // 80, 10 up to 100, 20 up to 200, 40 up to 400 and 50 up to 800.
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

            // These entries are not laid out in fixed pairs: most gaps list two of the three
            // sides, and the 38, 46 and 50 ms gaps list all three. Because of this, a file's index
            // cannot be computed from its gap and side, and its ID is only found by the search in
            // getResourceID. Entries still follow the ascending order of m_isiList, so inserting
            // one shifts the IDs of all later names.
            m_possibleFileNames.Add("TB10L.wav");
            m_possibleFileNames.Add("TB10R.wav");
            m_possibleFileNames.Add("TB12M.wav");
            m_possibleFileNames.Add("TB12R.wav");
            m_possibleFileNames.Add("TB14L.wav");
            m_possibleFileNames.Add("TB14R.wav");
            m_possibleFileNames.Add("TB16L.wav");
            m_possibleFileNames.Add("TB16M.wav");
            m_possibleFileNames.Add("TB18M.wav");
            m_possibleFileNames.Add("TB18R.wav");
            m_possibleFileNames.Add("TB20M.wav");
            m_possibleFileNames.Add("TB20R.wav");
            m_possibleFileNames.Add("TB22L.wav");
            m_possibleFileNames.Add("TB22R.wav");
            m_possibleFileNames.Add("TB24L.wav");
            m_possibleFileNames.Add("TB24M.wav");
            m_possibleFileNames.Add("TB26L.wav");
            m_possibleFileNames.Add("TB26R.wav");
            m_possibleFileNames.Add("TB28L.wav");
            m_possibleFileNames.Add("TB28M.wav");
            m_possibleFileNames.Add("TB30M.wav");
            m_possibleFileNames.Add("TB30R.wav");
            m_possibleFileNames.Add("TB34L.wav");
            m_possibleFileNames.Add("TB34R.wav");
            m_possibleFileNames.Add("TB38L.wav");
            m_possibleFileNames.Add("TB38M.wav");
            m_possibleFileNames.Add("TB38R.wav");
            m_possibleFileNames.Add("TB42L.wav");
            m_possibleFileNames.Add("TB42R.wav");
            m_possibleFileNames.Add("TB46L.wav");
            m_possibleFileNames.Add("TB46M.wav");
            m_possibleFileNames.Add("TB46R.wav");
            m_possibleFileNames.Add("TB50L.wav");
            m_possibleFileNames.Add("TB50M.wav");
            m_possibleFileNames.Add("TB50R.wav");
            m_possibleFileNames.Add("TB55M.wav");
            m_possibleFileNames.Add("TB55R.wav");
            m_possibleFileNames.Add("TB60M.wav");
            m_possibleFileNames.Add("TB60R.wav");
            m_possibleFileNames.Add("TB65M.wav");
            m_possibleFileNames.Add("TB65R.wav");
            m_possibleFileNames.Add("TB70L.wav");
            m_possibleFileNames.Add("TB70M.wav");
            m_possibleFileNames.Add("TB75M.wav");
            m_possibleFileNames.Add("TB75R.wav");
            m_possibleFileNames.Add("TB80L.wav");
            m_possibleFileNames.Add("TB80R.wav");
            m_possibleFileNames.Add("TB90L.wav");
            m_possibleFileNames.Add("TB90M.wav");
            m_possibleFileNames.Add("TB100M.wav");
            m_possibleFileNames.Add("TB100R.wav");
            m_possibleFileNames.Add("TB120M.wav");
            m_possibleFileNames.Add("TB120R.wav");
            m_possibleFileNames.Add("TB140L.wav");
            m_possibleFileNames.Add("TB140R.wav");
            m_possibleFileNames.Add("TB160L.wav");
            m_possibleFileNames.Add("TB160M.wav");
            m_possibleFileNames.Add("TB180M.wav");
            m_possibleFileNames.Add("TB180R.wav");
            m_possibleFileNames.Add("TB200M.wav");
            m_possibleFileNames.Add("TB200R.wav");
            m_possibleFileNames.Add("TB240L.wav");
            m_possibleFileNames.Add("TB240R.wav");
            m_possibleFileNames.Add("TB280L.wav");
            m_possibleFileNames.Add("TB280M.wav");
            m_possibleFileNames.Add("TB320L.wav");
            m_possibleFileNames.Add("TB320R.wav");
            m_possibleFileNames.Add("TB360L.wav");
            m_possibleFileNames.Add("TB360M.wav");
            m_possibleFileNames.Add("TB400L.wav");
            m_possibleFileNames.Add("TB400M.wav");
            m_possibleFileNames.Add("TB450M.wav");
            m_possibleFileNames.Add("TB450R.wav");
            m_possibleFileNames.Add("TB500L.wav");
            m_possibleFileNames.Add("TB500R.wav");
            m_possibleFileNames.Add("TB550L.wav");
            m_possibleFileNames.Add("TB550R.wav");
            m_possibleFileNames.Add("TB600M.wav");
            m_possibleFileNames.Add("TB600R.wav");
            m_possibleFileNames.Add("TB650L.wav");
            m_possibleFileNames.Add("TB650M.wav");
            m_possibleFileNames.Add("TB700L.wav");
            m_possibleFileNames.Add("TB700M.wav");
            m_possibleFileNames.Add("TB750L.wav");
            m_possibleFileNames.Add("TB750R.wav");
            m_possibleFileNames.Add("TB800L.wav");
            m_possibleFileNames.Add("TB800M.wav");
        }

        /// <summary>
        /// Fixed resource text that overrides the base header.
        /// </summary>
        public override String Header {
            get {
                return Properties.Resources.S00141;
            }
        }

        /// <summary>
        /// These three protected overrides give the base class's analysis the resource texts for
        /// this test.
        /// </summary>
        protected override String AnalysisPreamble {
            get { return Properties.Resources.S00142; }
        }

        protected override String AnalysisRecommandationVeryBad {
            get { return Properties.Resources.S00143; }
        }

        protected override String AnalysisRecommandationBad {
            get { return Properties.Resources.S00144; }
        }

    }
}
