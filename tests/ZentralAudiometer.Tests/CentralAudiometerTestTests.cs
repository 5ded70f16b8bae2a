/*
 * Covers start, analysis and praise for three test kinds: OderAuditiv, Pitch and Sequence. Each
 * kind has its own start value, sound files, reference function, texts and praise thresholds.
 * createFakeTest supplies a best value, and setAge then drives the analysis. The reference value,
 * target value and AnalysisTextList are read after that.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZentralAudiometer.Core;
using ZentralAudiometer.Properties;

namespace ZentralAudiometer.Tests
{
    public class CentralAudiometerTestTests
    {
        /// <summary>
        /// Each row gives a test, its start value, and the side letters its files offer at that
        /// value, sorted.
        /// </summary>
        public static IEnumerable<object[]> StartedTests()
        {
            // the test, its start value, the sides its sound files offer at that value
            yield return new object[] { new CentralAudiometerTestOderAuditiv(), 400, "LR" };
            yield return new object[] { new CentralAudiometerTestPitch(), 40, "LR" };
            yield return new object[] { new CentralAudiometerTestSequence(), 400, "LM" };
        }

        [Theory]
        [MemberData(nameof(StartedTests))]
        public void Start_PlaysOwnSoundFileAtStartValue_AndExpectsItsSide(CentralAudiometerTest test, int startValue, string sides)
        {
            var expected = new Dictionary<char, CentralAudiometerTest.UserInputType>
            {
                { 'L', CentralAudiometerTest.UserInputType.Left },
                { 'M', CentralAudiometerTest.UserInputType.Middle },
                { 'R', CentralAudiometerTest.UserInputType.Right },
            };
            var sidesMet = new HashSet<char>();
            for (int i = 0; i < 60; i++)
            {
                test.start();

                string fileName = test.getCurrentAudioFileName();
                // Each file name is two leading characters, the value, one side letter and four
                // trailing characters. For a 10-character name at value 400, "400" fills positions
                // 2 to 4 and the side letter sits at position 5.
                char side = fileName[fileName.Length - 5];
                Assert.True(test.isRunning());
                Assert.Equal(startValue, test.ActualIsiValue);
                Assert.Contains(fileName, test.getPossibleFileNames());
                Assert.Equal(startValue.ToString(), fileName.Substring(2, fileName.Length - 7));
                Assert.Equal(expected[side], test.CorrectAnswer);
                // Right after start the item counter is 1, not 0.
                Assert.Equal(1, test.ActualItemIndex);
                sidesMet.Add(side);
            }
            // The letters met are sorted into a string, so {R, L} compares as "LR".
            Assert.Equal(sides, new string(sidesMet.OrderBy(c => c).ToArray()));
        }

        /// <summary>
        /// Each row gives the best value, the pseudo-age expected at age 40, and a recommendation
        /// key. The rows for 30 and 23 both expect a pseudo-age of 20, and 200 is held to 99.
        /// </summary>
        [Theory]
        [InlineData(100, 62, "VeryBad")]  // above the age's reference value 72
        [InlineData(50, 23, "Bad")]       // above the target value 36
        [InlineData(30, 20, "Good")]      // at most the target, above the ideal value 23
        [InlineData(23, 20, "VeryGood")]  // at or below the ideal value
        [InlineData(200, 99, "VeryBad")]  // pseudo-age bounded to 99
        public void Analysis_OfFinishedOrderTest_GivesPseudoAgeTargetAndRecommendation(int bestIsi, int pseudoAge, string recommendation)
        {
            var test = new CentralAudiometerTestOderAuditiv();
            test.createFakeTest(bestIsi);
            test.setAge(40);

            // At age 40 the reference is 72 and the target is 36, half of it. All four
            // recommendation texts are formatted with 36 and "ms".
            Assert.Equal(72, test.getRefValue());
            Assert.Equal(36, test.getTargetValue());
            var expectedRecommendation = new Dictionary<string, string>
            {
                { "VeryBad", string.Format(Resources.S00099, 36, "ms") },
                { "Bad", string.Format(Resources.S00100, 36, "ms") },
                { "Good", Resources.S00069 },
                { "VeryGood", Resources.S00070 },
            };
            // The analysis is four lines in this order: the test's heading, the best value with
            // its unit, the pseudo-age, and the recommendation.
            Assert.Equal(new List<string>
            {
                Resources.S00098,
                string.Format(Resources.S00073, bestIsi, "ms"),
                string.Format(Resources.S00075, pseudoAge),
                expectedRecommendation[recommendation],
            }, test.AnalysisTextList);
        }

        [Fact]
        public void Analysis_OfPitchAndSequenceTests_UsesTheirOwnFunctionAndTexts()
        {
            var pitch = new CentralAudiometerTestPitch();
            pitch.createFakeTest(20);
            pitch.setAge(50);
            // reference 50 * 0.28 + 1.4 = 15.4 -> 15, target 8, pseudo-age (20 - 1.4) / 0.28 = 66.4 -> 66
            Assert.Equal(15, pitch.getRefValue());
            Assert.Equal(8, pitch.getTargetValue());
            Assert.Equal(string.Format(Resources.S00075, 66), pitch.AnalysisTextList[2]);
            // Pitch formats its recommendation with "%", while the other two tests use "ms".
            Assert.Equal(string.Format(Resources.S00103, 8, "%"), pitch.AnalysisTextList[3]);

            var sequence = new CentralAudiometerTestSequence();
            sequence.createFakeTest(100);
            sequence.setAge(30);
            // reference 30 * 3.8 - 56 = 58, target 29, pseudo-age (100 + 56) / 3.8 = 41.05 -> 41
            Assert.Equal(58, sequence.getRefValue());
            Assert.Equal(29, sequence.getTargetValue());
            // Sequence uses its own heading text instead of the OderAuditiv one.
            Assert.Equal(Resources.S00142, sequence.AnalysisTextList[0]);
            Assert.Equal(string.Format(Resources.S00075, 41), sequence.AnalysisTextList[2]);
            Assert.Equal(string.Format(Resources.S00143, 29, "ms"), sequence.AnalysisTextList[3]);
        }

        [Fact]
        public void Analysis_OfEmptyTest_SaysItIsEmpty()
        {
            // createFakeTest is never called, so the test has no results and the analysis is just
            // two texts.
            var test = new CentralAudiometerTestPitch();
            test.setAge(40);

            Assert.True(test.IsEmpty);
            Assert.Equal(new List<string> { Resources.S00102, Resources.S00072 }, test.AnalysisTextList);
        }

        [Fact]
        public void Analysis_WithoutBestValue_GivesPseudoAge99()
        {
            var test = new CentralAudiometerTestOderAuditiv();
            // A best value of -1 means none was reached. The value line becomes S00074, the
            // pseudo-age is 99, and the worst recommendation follows.
            test.createFakeTest(-1);
            test.setAge(40);

            Assert.Equal(new List<string>
            {
                Resources.S00098,
                Resources.S00074,
                string.Format(Resources.S00075, 99),
                string.Format(Resources.S00099, 36, "ms"),
            }, test.AnalysisTextList);
        }

        /// <summary>
        /// Starts the test, then steps ActualIsiIndex up from 0 until the current value equals
        /// isiValue. isiValue must be one of the test's steps, otherwise the loop does not end.
        /// showPraise switches praise on or off before usePraise reads the level.
        /// </summary>
        private static int PraiseAt(CentralAudiometerTest test, int isiValue, bool showPraise = true)
        {
            test.start();
            test.ActualIsiIndex = 0;
            while (test.ActualIsiValue != isiValue)
            {
                test.ActualIsiIndex++;
            }
            test.showPraise(showPraise);
            return test.usePraise();
        }

        [Fact]
        public void Praise_OfBaseTest_GrowsAsTheValueFalls()
        {
            var test = new CentralAudiometerTestOderAuditiv();

            // With praise off the level is 0 even at 200. Levels then rise from 1 to 4 as the
            // value falls from 180 to 34.
            Assert.Equal(0, PraiseAt(test, 200, showPraise: false));
            Assert.Equal(1, PraiseAt(test, 180));
            Assert.Equal(2, PraiseAt(test, 70));
            Assert.Equal(3, PraiseAt(test, 38));
            Assert.Equal(4, PraiseAt(test, 34));
        }

        [Fact]
        public void Praise_OfPitchTest_UsesItsOwnThresholds()
        {
            var test = new CentralAudiometerTestPitch();

            // At value 3 the level is 0 with praise off but 5 with it on, so the switch overrides
            // the value. Pitch has five levels, while the base test stops at 4.
            Assert.Equal(0, PraiseAt(test, 3, showPraise: false));
            Assert.Equal(1, PraiseAt(test, 28));
            Assert.Equal(2, PraiseAt(test, 18));
            Assert.Equal(3, PraiseAt(test, 9));
            Assert.Equal(4, PraiseAt(test, 4));
            Assert.Equal(5, PraiseAt(test, 3));
        }
    }
}
