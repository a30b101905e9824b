/*
 * Exercises ScoringLibrary at two levels. ScoringManagerWrapper takes a whole session and its
 * score getters read back the state it leaves. Below it, Module1's calls work on raw structs whose
 * fields are reached by byte offsets, with native allocations freed by hand through
 * Module1.delete. Session fixes the mode and limits once, and Scored then feeds the parts in a
 * fixed order. Pointers into a wrapper's manager are used only while the wrapper stays reachable,
 * which is why the GC.KeepAlive calls close such tests.
 */
using ScoringLibrary;
using Xunit;

namespace Tests.ScoringLibrary
{
    public class ScoringTests
    {
        // Adult guideline limits as Analyse passes them: depth 50-60 mm, 100-120 per minute,
        // leaning 5 mm, 500-600 ml, 8-10 breaths per minute.
        private static ScoringManagerWrapper Session(int cprMode, bool competition)
        {
            // After the mode come a flag, the competition flag, and then the limits listed above,
            // in that order.
            ScoringManagerWrapper session = new ScoringManagerWrapper();
            session.Setup(cprMode, false, competition, 50, 60, 100, 120, 5, 500, 600, 8, 10);
            return session;
        }

        // The order AddCPRQualityToScoring feeds a session in.
        private static ScoringManagerWrapper Scored(int cprMode, bool competition, float flowFraction, short depth,
            int compressions, int ventilations, short volume)
        {
            ScoringManagerWrapper session = Session(cprMode, competition);
            session.updateScoringWithFlowFraction(flowFraction);
            // Every compression gets the same depth and a rate of 110, inside 100–120.
            for (int i = 0; i < compressions; i++) session.addCompression(depth, 110, false, 0);
            // 30 per set, or 0 when there were no compressions.
            session.updateScoringWithCompressionsPerSet(compressions > 0 ? 30 : 0);
            // The first two ventilations pass -1 as their rate; later ones pass 9, inside 8–10.
            for (int i = 0; i < ventilations; i++) session.updateScoringWithVentilation(volume, i > 1 ? 9 : -1);
            session.updateScoringWithVentilationsPerSet(ventilations > 0 ? 2 : 0);
            session.updateScoringWithTransitionFraction(5);
            return session;
        }

        [Fact]
        public void SessionWithinTheLimitsScoresNear100AndShallowCompressionsNameTheDepth()
        {
            // 60 compressions at 55 mm, four ventilations of 550 ml and an 80 % flow fraction,
            // each part inside its limits.
            ScoringManagerWrapper good = Scored(0, true, 80, 55, 60, 4, 550);
            Assert.InRange(good.getCompressionScore(), 99f, 100f);
            Assert.InRange(good.getCPRScore(), 99f, 100f);
            Assert.InRange(good.getDepthScore(), 99f, 100f);
            Assert.Equal((int)ErrorTypeEnum.NoError, good.getWorstErrorEnum());

            // Only the depth changes, to 38 mm, 12 below the lower limit.
            ScoringManagerWrapper shallow = Scored(0, true, 80, 38, 60, 4, 550);
            Assert.True(shallow.getCompressionScore() < 80f);
            // The compression loss carries into the total, costing more than 15 points.
            Assert.True(shallow.getCPRScore() < good.getCPRScore() - 15f);
            Assert.True(shallow.getDepthScore() < 80f);
            Assert.Equal((int)ErrorTypeEnum.CompressionTooShallow, shallow.getWorstErrorEnum());
        }

        [Fact]
        public unsafe void EvaluateSettingClampsAtTheLimitsAndCurvesBetween()
        {
            ScoringSettingLower_t block;
            // One block with limits 40 and 50 and weight 1 serves the lower setting and, through a
            // cast, the upper one.
            Module1.FillSettingBlock(&block, 40, 50, 1f);
            ScoringSetting* lower = (ScoringSetting*)Module1.ConstructLowerSetting(null, 0, &block);
            ScoringSetting* upper = (ScoringSetting*)Module1.ConstructUpperSetting(null, 0, (ScoringSettingUpper_t*)&block);

            // The lower setting gives 0 at or below 40 and 1 at or above 50.
            Assert.Equal(0f, Module1.EvaluateSetting(lower, 30f));
            Assert.Equal(0f, Module1.EvaluateSetting(lower, 40f));
            Assert.Equal(1f, Module1.EvaluateSetting(lower, 50f));
            Assert.Equal(1f, Module1.EvaluateSetting(lower, 70f));
            // 0.5 at the midpoint 45; the two InRange checks show the value rising between the
            // limits without touching 0 or 1.
            Assert.Equal(0.5f, Module1.EvaluateSetting(lower, 45f), 3);
            Assert.InRange(Module1.EvaluateSetting(lower, 41f), 0.001f, Module1.EvaluateSetting(lower, 44f));
            Assert.InRange(Module1.EvaluateSetting(lower, 49f), Module1.EvaluateSetting(lower, 46f), 0.999f);

            // The upper setting mirrors it: 1 at 40, 0 at 50 and 0.5 at 45.
            Assert.Equal(1f, Module1.EvaluateSetting(upper, 40f));
            Assert.Equal(0f, Module1.EvaluateSetting(upper, 50f));
            Assert.Equal(0.5f, Module1.EvaluateSetting(upper, 45f), 3);

            // Both settings came from the construct calls and are freed here.
            Module1.delete(lower);
            Module1.delete(upper);
        }

        [Fact]
        public unsafe void UpdateReductionKeepsARunningMeanAndA50ItemWindow()
        {
            // Depth 0 costs the whole weight of 1, depth 60 nothing.
            ScoringSettingLower_t block;
            Module1.FillSettingBlock(&block, 40, 50, 1f);
            foreach (bool window in new[] { false, true })
            {
                // A fresh zeroed ScoreBase on the stack for each pass, once with the plain mean
                // and once with the moving window.
                ScoreBase scores = default(ScoreBase);
                ScoreBase* s = &scores;
                *(int*)((byte*)s + 852) = Module1.ConstructLowerSetting(s, 0, &block);
                Module1.SetMovingAverage(s, window);
                // With no setting, or with a count of 0, UpdateReduction hands back the reduction
                // it was given, 0.25.
                Assert.Equal(0.25f, Module1.UpdateReduction(s, null, 0.25f, 3, 0f));
                Assert.Equal(0.25f, Module1.UpdateReduction(s, (ScoringSetting*)*(int*)((byte*)s + 852), 0.25f, 0, 0f));

                for (int item = 1; item <= 51; item++)
                {
                    Module1.IncrementDepthCount(s);
                    // Items 1 and 3 have depth 0 and all others 60. After item 3 the mean is 2/3,
                    // and after item 50 it is 2/50 = 0.04. At item 51 the window holds items 2–51
                    // with one costly item, giving 1/50 = 0.02, while the plain mean is 2/51.
                    Module1.AddLevel(s, item == 1 || item == 3 ? 0f : 60f);
                    if (item == 3) Assert.Equal(2f / 3f, *(float*)((byte*)s + 824), 5);
                    if (item == 50) Assert.Equal(0.04f, *(float*)((byte*)s + 824), 5);
                }

                // Item 51 pushes item 1 out of the window; the plain mean still holds it.
                Assert.Equal(window ? 0.02f : 0.04f * 50f / 51f, *(float*)((byte*)s + 824), 5);
                // Frees the setting that was stored into the struct above.
                Module1.delete((void*)*(int*)((byte*)s + 852));
            }
        }

        [Fact]
        public unsafe void ReleasedVentilationsCountTheirVolumeOnceAndAResetClearsTheInflationCount()
        {
            // Releases with the manager's volume flag weigh their volume as plain ventilations do;
            // without the flag they add no volume.
            ScoringManagerWrapper released = Session(2, true), plain = Session(2, true), noVolume = Session(2, true);
            *((byte*)released.manager + 8) = 1;
            for (int i = 0; i < 4; i++)
            {
                VentilationEvent_t ve;
                // Reset before use; only the two fields written below are set by hand.
                Module1.ResetVentilationEvent(&ve);
                *(short*)((byte*)&ve + 4) = 300;
                *((byte*)&ve + 8) = 1;
                Module1.AddVentilationEvent(released.manager, &ve);
                Module1.AddVentilationEvent(noVolume.manager, &ve);
                // plain gets the same four volumes of 300 the usual way, with no rate.
                plain.updateScoringWithVentilation(300, -1);
            }
            Assert.Equal(*(float*)((byte*)plain.manager + 1232 + 824), *(float*)((byte*)released.manager + 1232 + 824));
            Assert.Equal(0, *(ushort*)((byte*)noVolume.manager + 1232 + 4));

            // Inflation time 0 under limits 40-50 costs the whole weight: after a reset the first
            // one counts alone.
            VentilationScore* v = (VentilationScore*)((byte*)plain.manager + 1232);
            ScoringSettingLower_t block;
            Module1.FillSettingBlock(&block, 40, 50, 1f);
            *(int*)((byte*)v + 892) = Module1.ConstructLowerSetting((ScoreBase*)v, *(int*)((byte*)v + 892), &block);
            for (int i = 0; i < 3; i++)
            {
                Module1.IncrementInflationCount(v);
                // Three inflations of 60, above the upper limit of 50, each cost nothing.
                Module1.AddInflationTime(v, 60);
            }
            // The reset clears the inflation count, so the next inflation counts as the first
            // again.
            Module1.ResetVentilationScore(v);
            Module1.IncrementInflationCount(v);
            Module1.AddInflationTime(v, 0);
            // One inflation of 0 at full cost gives exactly 1, untouched by the three before the
            // reset.
            Assert.Equal(1f, *(float*)((byte*)v + 888));
            // The managers were last touched through raw pointers, so each wrapper is kept
            // reachable until the checks are done.
            System.GC.KeepAlive(released);
            System.GC.KeepAlive(plain);
            System.GC.KeepAlive(noVolume);
        }

        [Fact]
        public unsafe void DisplayRoundingCapsAt99RoundsHalfDownAndKeepsMinusOneOnlyWithByte4()
        {
            foreach (bool competition in new[] { false, true })
            {
                // Mode 0, once for classroom (false) and once for competition.
                ScoringManagerWrapper session = Session(0, competition);
                ScoringManager* s = session.manager;
                // One compression and a depth reduction of 0.02 make the unrounded total 98.
                *(short*)((byte*)s + 96) = 1;
                *(float*)((byte*)s + 92 + 824) = 0.02f;
                // Classroom caps the score at 99 and rounds to whole numbers with .5 going down,
                // so 72.5 gives 72 and 72.6 gives 73. Competition returns each value unchanged,
                // and -1 stays -1 in both.
                Assert.Equal(competition ? 99.6f : 99f, Module1.RoundCompressionScore(s, 99.6f));
                Assert.Equal(competition ? 72.5f : 72f, Module1.RoundCompressionScore(s, 72.5f));
                Assert.Equal(competition ? 72.6f : 73f, Module1.RoundCompressionScore(s, 72.6f));
                Assert.Equal(-1f, Module1.RoundCompressionScore(s, -1f));
                // In classroom mode a reduction of 0.4 comes back as 1.
                Assert.Equal(competition ? 0.4f : 1f, Module1.RoundCompressionReduction(s, 0.4f));
                System.GC.KeepAlive(session);
            }
        }

        [Fact]
        public void CompressionOnlyAndVentilationOnlySessionsScoreTheirOwnPart()
        {
            // Compression mode: scored under compression-only flow fraction limits (60-80 %),
            // where CPR takes 40-60 %; the separate compression and ventilation scores are -1.
            ScoringManagerWrapper compressionOnly = Scored(1, true, 70, 55, 60, 0, 0);
            // A flow fraction of 70 % scores 95, and the CPR score equals it.
            Assert.Equal(95f, compressionOnly.getFlowFractionScore(), 1);
            Assert.Equal(95f, compressionOnly.getCPRScore(), 1);
            Assert.Equal(-1f, compressionOnly.getCompressionScore());
            Assert.Equal(-1f, compressionOnly.getVentilationScore());
            Assert.Equal((int)ErrorTypeEnum.FlowFractionTooLow, compressionOnly.getWorstErrorEnum());
            // The same 70 % in mode 0 scores the full 100.
            Assert.Equal(100f, Scored(0, true, 70, 55, 60, 4, 550).getFlowFractionScore());

            // Ventilations alone: the CPR score is the ventilation score, too little volume the error.
            ScoringManagerWrapper ventilationOnly = Scored(2, true, 0, 0, 0, 4, 300);
            // Four ventilations of 300 ml, 200 below the lower limit of 500, with no compressions
            // and a flow fraction of 0.
            float ventilationScore = ventilationOnly.getCPRScore();
            Assert.InRange(ventilationScore, 35f, 45f);
            Assert.Equal(-1f, ventilationOnly.getCompressionScore());
            Assert.Equal(-1f, ventilationOnly.getFlowFractionScore());
            Assert.Equal((int)ErrorTypeEnum.VentilationVolumeTooLow, ventilationOnly.getWorstErrorEnum());
        }

        [Fact]
        public void FlowFractionResultFollowsItsLimitsAndRoundsInClassroom()
        {
            // With no compressions there is no flow fraction score.
            Assert.Equal(-1f, Session(0, true).getFlowFractionScore()); // no compressions
            // In mode 0 the score is 90 at 40 %, 95 at 50 % and 100 at 60 %. 45 % gives about 91,
            // below the 92.5 a straight line would give, and classroom mode rounds it to 91.
            Assert.Equal(95f, Scored(0, true, 50, 55, 30, 4, 550).getFlowFractionScore(), 1);
            Assert.Equal(90f, Scored(0, true, 40, 55, 30, 4, 550).getFlowFractionScore(), 4);
            Assert.Equal(100f, Scored(0, true, 60, 55, 30, 4, 550).getFlowFractionScore());
            float competition = Scored(0, true, 45, 55, 30, 4, 550).getFlowFractionScore();
            Assert.InRange(competition, 90.6f, 91.4f);
            Assert.Equal(91f, Scored(0, false, 45, 55, 30, 4, 550).getFlowFractionScore());
        }
    }
}
