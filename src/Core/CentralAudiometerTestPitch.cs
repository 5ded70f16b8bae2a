/*
 * Sets up a two-choice audiometer test whose stimulus steps are labelled in percent, and whose
 * expected answer is Left or Right. The constructor passes two constants to the
 * CentralAudiometerTest base and then calls fillInvariants once, which appends the unit, the side
 * letters, the scoring constants, 35 step values and a left and right file name for each step.
 * getResourceID resolves a file name to a numeric ID from its list position, and setCorrectAnswer
 * maps a side index to the expected input. usePraise grades the current step value into a praise
 * level, and the string properties return fixed resource texts for the header and analysis.
 */
using System;
using System.Linq;

namespace ZentralAudiometer.Core
{
    class CentralAudiometerTestPitch : CentralAudiometerTest
    {
        /// <summary>
        /// Base of the ID numbering; getResourceID adds one plus the list index, so the first file
        /// name maps to 2.
        /// </summary>
        const int IDW_SB_000 = 1;

        /// <summary>
        /// fillInvariants appends to inherited lists, so it must run only once per instance;
        /// calling it again would duplicate every step and file name.
        /// </summary>
        public CentralAudiometerTestPitch() : base(40, 1)
        {
            fillInvariants();
        }

        /// <summary>
        /// Index 0 expects Left and 1 expects Right, in the same order as "L" and "R" in
        /// m_sideName; every other index yields Unknown.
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
        /// Returns the stored field unchanged; it is not derived from m_currentFileName here.
        /// </summary>
        public override int getCurrentAudioResourceID()
        {
            return m_currentId;
        }

        /// <summary>
        /// Exact, case-sensitive linear search. An empty fName means "use m_currentFileName", and
        /// fName must be non-null because its Length is read. The ID is IDW_SB_000 + 1 + index:
        /// "SB2L.wav" at index 2 gives 4, and "SB40R.wav" at index 49 gives 51. An unknown name
        /// returns -1. Reordering the list changes the IDs.
        /// </summary>
        public override int getResourceID(string fName)
        {
            var fn = (fName.Length == 0) ? m_currentFileName : fName;

            for (var i = 0; i < m_possibleFileNames.Count(); i++)
            {
                if (m_possibleFileNames[i] == fn)
                {
                    return IDW_SB_000 + 1 + i;
                }
            }

            return -1;
        }

        public override void fillInvariants()
        {
            // The step values in m_isiList are labelled as percentages rather than milliseconds.
            Measurement = "%";
            m_sideName.Add("L");
            m_sideName.Add("R");
            // Each file name below is this prefix, the step value, the side letter and ".wav".
            m_prefix = "SB";
            // Scoring constants for the base class, which defines how they are combined.
            m_resultFunctionOffset = 1.4;
            m_resultFunctionFactor = 0.28;
            m_idealValue = 4;
            m_testType = TestType.Pitch;

            // 35 ascending values from 1 to 80: the step is 1 up to 10, then 2 up to 40, then 4 up
            // to 80.
            m_isiList.Add(1);
            m_isiList.Add(2);
            m_isiList.Add(3);
            m_isiList.Add(4);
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
            m_isiList.Add(32);
            m_isiList.Add(34);
            m_isiList.Add(36);
            m_isiList.Add(38);
            m_isiList.Add(40);
            m_isiList.Add(44);
            m_isiList.Add(48);
            m_isiList.Add(52);
            m_isiList.Add(56);
            m_isiList.Add(60);
            m_isiList.Add(64);
            m_isiList.Add(68);
            m_isiList.Add(72);
            m_isiList.Add(76);
            m_isiList.Add(80);

            // A left and a right entry per step, in the same order as m_isiList, so step index g
            // and side s sit at index 2*g + s. For example, step 40 is step index 24, so its right
            // file sits at index 49.
            m_possibleFileNames.Add("SB1L.wav");
            m_possibleFileNames.Add("SB1R.wav");
            m_possibleFileNames.Add("SB2L.wav");
            m_possibleFileNames.Add("SB2R.wav");
            m_possibleFileNames.Add("SB3L.wav");
            m_possibleFileNames.Add("SB3R.wav");
            m_possibleFileNames.Add("SB4L.wav");
            m_possibleFileNames.Add("SB4R.wav");
            m_possibleFileNames.Add("SB5L.wav");
            m_possibleFileNames.Add("SB5R.wav");
            m_possibleFileNames.Add("SB6L.wav");
            m_possibleFileNames.Add("SB6R.wav");
            m_possibleFileNames.Add("SB7L.wav");
            m_possibleFileNames.Add("SB7R.wav");
            m_possibleFileNames.Add("SB8L.wav");
            m_possibleFileNames.Add("SB8R.wav");
            m_possibleFileNames.Add("SB9L.wav");
            m_possibleFileNames.Add("SB9R.wav");
            m_possibleFileNames.Add("SB10L.wav");
            m_possibleFileNames.Add("SB10R.wav");
            m_possibleFileNames.Add("SB12L.wav");
            m_possibleFileNames.Add("SB12R.wav");
            m_possibleFileNames.Add("SB14L.wav");
            m_possibleFileNames.Add("SB14R.wav");
            m_possibleFileNames.Add("SB16L.wav");
            m_possibleFileNames.Add("SB16R.wav");
            m_possibleFileNames.Add("SB18L.wav");
            m_possibleFileNames.Add("SB18R.wav");
            m_possibleFileNames.Add("SB20L.wav");
            m_possibleFileNames.Add("SB20R.wav");
            m_possibleFileNames.Add("SB22L.wav");
            m_possibleFileNames.Add("SB22R.wav");
            m_possibleFileNames.Add("SB24L.wav");
            m_possibleFileNames.Add("SB24R.wav");
            m_possibleFileNames.Add("SB26L.wav");
            m_possibleFileNames.Add("SB26R.wav");
            m_possibleFileNames.Add("SB28L.wav");
            m_possibleFileNames.Add("SB28R.wav");
            m_possibleFileNames.Add("SB30L.wav");
            m_possibleFileNames.Add("SB30R.wav");
            m_possibleFileNames.Add("SB32L.wav");
            m_possibleFileNames.Add("SB32R.wav");
            m_possibleFileNames.Add("SB34L.wav");
            m_possibleFileNames.Add("SB34R.wav");
            m_possibleFileNames.Add("SB36L.wav");
            m_possibleFileNames.Add("SB36R.wav");
            m_possibleFileNames.Add("SB38L.wav");
            m_possibleFileNames.Add("SB38R.wav");
            m_possibleFileNames.Add("SB40L.wav");
            m_possibleFileNames.Add("SB40R.wav");
            m_possibleFileNames.Add("SB44L.wav");
            m_possibleFileNames.Add("SB44R.wav");
            m_possibleFileNames.Add("SB48L.wav");
            m_possibleFileNames.Add("SB48R.wav");
            m_possibleFileNames.Add("SB52L.wav");
            m_possibleFileNames.Add("SB52R.wav");
            m_possibleFileNames.Add("SB56L.wav");
            m_possibleFileNames.Add("SB56R.wav");
            m_possibleFileNames.Add("SB60L.wav");
            m_possibleFileNames.Add("SB60R.wav");
            m_possibleFileNames.Add("SB64L.wav");
            m_possibleFileNames.Add("SB64R.wav");
            m_possibleFileNames.Add("SB68L.wav");
            m_possibleFileNames.Add("SB68R.wav");
            m_possibleFileNames.Add("SB72L.wav");
            m_possibleFileNames.Add("SB72R.wav");
            m_possibleFileNames.Add("SB76L.wav");
            m_possibleFileNames.Add("SB76R.wav");
            m_possibleFileNames.Add("SB80L.wav");
            m_possibleFileNames.Add("SB80R.wav");

        }

        /// <summary>
        /// Determine which praise to use.
        /// </summary>
        /// <returns>the ID of the praise resource to use. Return 0 if no praise is to be given</returns>
        public override int usePraise()
        {
            // With praise switched off, the result is 0 whatever the current value is.
            if (!m_doShowPraise) return 0;

            // Bounds are tested from the smallest upward, so a lower current value yields a higher
            // number. Below 4 gives 5, from 4 up to but not including 9 gives 4, below 18 gives 3,
            // below 28 gives 2, and anything else gives 1. For example, a value of 6 returns 4 and
            // a value of 30 returns 1. The first bound equals m_idealValue.
            if (ActualIsiValue < 4)
            {
                return 5;
            }
            else if (ActualIsiValue < 9)
            {
                return 4;
            }
            else if (ActualIsiValue < 18)
            {
                return 3;
            }
            else if (ActualIsiValue < 28)
            {
                return 2;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Fixed resource text that overrides the base header.
        /// </summary>
        public override String Header
        {
            get { return Properties.Resources.S00101; }
        }

        /// <summary>
        /// These three protected overrides feed the base class's analysis with resource texts
        /// specific to this test.
        /// </summary>
        protected override String AnalysisPreamble {
            get { return Properties.Resources.S00102; }
        }

        protected override String AnalysisRecommandationVeryBad { 
            get { return Properties.Resources.S00103; }
        }

        protected override String AnalysisRecommandationBad { 
            get { return Properties.Resources.S00104; }
        }
    }
}
