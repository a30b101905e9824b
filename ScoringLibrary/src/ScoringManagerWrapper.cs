/*
 * Wraps the scoring engine in Module1 around one unmanaged ScoringManager block. The constructor
 * allocates and zeroes the block. Setup writes the guideline limits into it. The add and update
 * methods feed it compression and ventilation events and per-set figures, and the get methods read
 * scores back. All state lives in that block and is reached through fixed byte offsets. This
 * includes the compression and ventilation score blocks that the Compression and Ventilation
 * properties point at. The block is released only when the finalizer runs.
 */
using System;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]

namespace ScoringLibrary
{
    /// <summary>
    /// Scores one CPR session with the scoring engine in Module1. Setup runs first; then events
    /// are added and results read. Results are percentages, -1 where a part is not scored.
    /// </summary>
    public unsafe class ScoringManagerWrapper
    {
        // CprMethodMode values.
        private const int CompressionMode = 1;
        private const int VentilationMode = 2;
        private const int TwoRescuerMode = 3;

        /// <summary>
        /// Every call in the class goes through this one pointer; being readonly, it is set once in
        /// the constructor and never reassigned.
        /// </summary>
        internal readonly ScoringManager* manager;

        public ScoringManagerWrapper()
        {
            // The engine keeps pointers in 32-bit ints, so the manager comes from @new as well.
            manager = (ScoringManager*)Module1.@new((uint)sizeof(ScoringManager));
            *manager = default(ScoringManager);
            // Each score block is reset before its algorithm is set, the compression block first;
            // the same local is passed by address to both SetAlgorithm calls.
            AlgorithmEnum algorithm = AlgorithmEnum.SessionBased;
            Module1.ResetCompressionScore(Compression);
            Module1.SetAlgorithm((ScoreBase*)Compression, &algorithm);
            Module1.ResetVentilationScore(Ventilation);
            Module1.SetAlgorithm((ScoreBase*)Ventilation, &algorithm);
        }

        /// <summary>
        /// The manager is released here only, when the garbage collector finalizes the wrapper.
        /// </summary>
        ~ScoringManagerWrapper()
        {
            // If the constructor threw before the field was assigned, the finalizer still runs on
            // the half-built object, and this check skips deleting a null manager.
            if (manager != null)
            {
                Module1.DeleteScoringManager(manager, 1U);
            }
        }

        /// <summary>
        /// Recomputed from manager on every access; the compression score sits inside the manager
        /// block, so it shares that block's lifetime and is never freed on its own.
        /// </summary>
        private CompressionScore* Compression
        {
            get { return (CompressionScore*)((byte*)manager + 92); }
        }

        /// <summary>
        /// Like Compression, an address inside the manager block rather than a separate allocation.
        /// </summary>
        private VentilationScore* Ventilation
        {
            get { return (VentilationScore*)((byte*)manager + 1232); }
        }

        /// <summary>
        /// Applies the guideline limits. Competition keeps decimals, other modes round for
        /// display; compression-only mode scores compressions alone.
        /// </summary>
        public void Setup(int cprMode, bool infant, bool competition, short compressionLevelLow, short compressionLevelHigh,
            short compressionRateMin, short compressionRateMax, short compressionLeaning, short inflationLevelLow,
            short inflationLevelHigh, short inflationRateMin, short inflationRateMax)
        {
            ScoringManager* s = manager;
            // Any cprMode other than 1 and 2 takes the combined path, with both compressions and
            // ventilations scored. That includes TwoRescuerMode and values outside the three
            // constants.
            bool compressionOnly = cprMode == CompressionMode;
            bool ventilationOnly = cprMode == VentilationMode;
            *(byte*)((byte*)s + 4) = (byte)(competition ? 0 : 1);
            *(byte*)((byte*)s + 7) = (byte)(compressionOnly ? 1 : 0);

            // Manager blocks: flow fraction at 12, compressions per set at 28, ventilations per
            // set at 60. RestoreGuidelines applies them with the weighting.
            Module1.ResetLowerSetting((ScoringSettingLower_t*)((byte*)s + 12));
            // All three blocks are reset before any is filled. A ventilation-only session fills
            // none of them, so they stay in their reset state.
            Module1.ResetFullSetting((ScoringSettingFull_t*)((byte*)s + 28));
            Module1.ResetFullSetting((ScoringSettingFull_t*)((byte*)s + 60));
            if (compressionOnly)
            {
                // Compression-only fills only the flow fraction, with its own band; the two
                // per-set blocks stay as reset.
                Module1.FillSettingBlock((byte*)s + 12, ScoringConstants.FlowFractionCompressionOnlyLow,
                    ScoringConstants.FlowFractionCompressionOnlyHigh, ScoringConstants.FlowFractionWeight);
            }
            else if (!ventilationOnly)
            {
                Module1.FillSettingBlock((byte*)s + 12, ScoringConstants.FlowFractionLow, ScoringConstants.FlowFractionHigh,
                    ScoringConstants.FlowFractionWeight);
                // Only an infant in two-rescuer mode gets the infant count; an infant in any other
                // mode uses CompressionsPerSet like an adult.
                int perSet = infant && cprMode == TwoRescuerMode
                    ? ScoringConstants.InfantTwoRescuerCompressionsPerSet
                    : ScoringConstants.CompressionsPerSet;
                // The accepted band runs from perSet minus the tolerance to perSet plus it, and
                // FillFull adds the margin outside each end.
                FillFull((byte*)s + 28, perSet - ScoringConstants.CompressionsPerSetTolerance,
                    perSet + ScoringConstants.CompressionsPerSetTolerance, ScoringConstants.CompressionsPerSetMargin,
                    ScoringConstants.CompressionsPerSetWeight);
                // Low and high are both VentilationsPerSet, so the band between the two blocks is
                // that single count.
                FillFull((byte*)s + 60, ScoringConstants.VentilationsPerSet, ScoringConstants.VentilationsPerSet,
                    ScoringConstants.VentilationsPerSetMargin, ScoringConstants.VentilationsPerSetWeight);
            }

            // The cases give 1 for compression-only, 0 for ventilation-only and
            // CompressionWeighting for any other mode. The value reaches the engine only through
            // the RestoreGuidelines call at the end.
            float weighting = compressionOnly ? 1f : ventilationOnly ? 0f : ScoringConstants.CompressionWeighting;

            ScoringCompressionGuideline_t compression;
            Module1.ResetCompressionGuideline(&compression);
            // The guideline is filled at these offsets: depth at 0 and 16, leaning at 32, rate at
            // 64 and 80, and hand position at 192. Other bytes keep what ResetCompressionGuideline
            // set.
            FillFull(&compression, compressionLevelLow, compressionLevelHigh, ScoringConstants.DepthMargin,
                ScoringConstants.DepthWeight);
            // Leaning gets a single block, from the given leaning depth up to LeaningMargin above
            // it. Depth and rate get a block on each side.
            Module1.FillSettingBlock((byte*)&compression + 32, compressionLeaning,
                compressionLeaning + ScoringConstants.LeaningMargin, ScoringConstants.LeaningWeight);
            FillFull((byte*)&compression + 64, compressionRateMin, compressionRateMax, ScoringConstants.CompressionRateMargin,
                ScoringConstants.CompressionRateWeight);
            Module1.FillSettingBlock((byte*)&compression + 192, ScoringConstants.HandPositionLow,
                ScoringConstants.HandPositionHigh, ScoringConstants.HandPositionWeight);
            // The five Apply calls take their parts from the same local guideline. Leaning goes in
            // through ApplyQualityGuideline, which matches getWorstErrorEnum reporting
            // GetQualityScore as CompressionLeaning.
            Module1.ApplyDepthGuideline(Compression, &compression);
            Module1.ApplyQualityGuideline(Compression, &compression);
            Module1.ApplyRateGuideline(Compression, &compression);
            Module1.ApplyReleaseGuideline(Compression, &compression);
            Module1.ApplyHandPositionGuideline(Compression, &compression);
            // Destroyed only after all five Apply calls have read it, since it is a stack local
            // passed by address.
            Module1.DestroyCompressionGuideline(&compression);

            // No guideline block carries the transition setting; it goes in its slot at 928.
            ScoringSettingUpper_t transition;
            // The slot's current value is handed to ConstructUpperSetting and then overwritten
            // with the value it returns.
            Module1.FillSettingBlock(&transition, ScoringConstants.TransitionLow, ScoringConstants.TransitionHigh,
                ScoringConstants.TransitionWeight);
            *(int*)((byte*)Compression + 928) = Module1.ConstructUpperSetting((ScoreBase*)Compression, *(int*)((byte*)Compression + 928),
                &transition);

            ScoringVentilationGuideline_t ventilation;
            Module1.ResetVentilationGuideline(&ventilation);
            // Volume fills offsets 0 and 16 and ventilation rate fills 32 and 48, each with a
            // lower and an upper block.
            FillFull(&ventilation, inflationLevelLow, inflationLevelHigh, ScoringConstants.VolumeMargin,
                ScoringConstants.VolumeWeight);
            FillFull((byte*)&ventilation + 32, inflationRateMin, inflationRateMax, ScoringConstants.VentilationRateMargin,
                ScoringConstants.VentilationRateWeight);
            Module1.ApplyVolumeGuideline(Ventilation, &ventilation);
            Module1.ApplyVentilationRateGuideline(Ventilation, &ventilation);
            Module1.ApplyVentilationReleaseGuideline(Ventilation, &ventilation);
            Module1.ApplyInflationGuideline(Ventilation, &ventilation);

            // Runs last, after both score blocks have their guidelines, and passes the weighting
            // chosen above.
            Module1.RestoreGuidelines(s, weighting);
        }

        /// <summary>
        /// A lower block from low - margin to low and an upper block from high to high + margin.
        /// </summary>
        private static void FillFull(void* full, int low, int high, int margin, float weight)
        {
            // For low 30, high 32 and margin 5, the lower block runs 25 to 30 and the upper block
            // 32 to 37, both with the same weight. Each block takes 16 bytes, so full must hold at
            // least 32.
            Module1.FillSettingBlock(full, low - margin, low, weight);
            Module1.FillSettingBlock((byte*)full + 16, high, high + margin, weight);
        }

        public void addCompression(short depth, int rate, bool handPositionError, short leaningDepth)
        {
            CompressionEvent_t ce;
            // The event is reset first so fields not written here keep their reset values. Depth
            // and rate are stored as floats at 0 and 8, leaning as a short at 12, and the
            // hand-position error as a 0 or 1 byte at 15.
            Module1.ResetCompressionEvent(&ce);
            *(float*)&ce = depth;
            *(float*)((byte*)&ce + 8) = rate;
            *(short*)((byte*)&ce + 12) = leaningDepth;
            *(byte*)((byte*)&ce + 15) = (byte)(handPositionError ? 1 : 0);
            Module1.AddCompressionEvent(manager, &ce);
        }

        public void updateScoringWithFlowFraction(float flowFractionPercentage)
        {
            Module1.SetFlowFraction(manager, flowFractionPercentage);
        }

        public void updateScoringWithCompressionsPerSet(float compressionsPerSet)
        {
            Module1.AddCompressionSet(manager, compressionsPerSet);
        }

        /// <summary>
        /// A rate of -1 means none.
        /// </summary>
        public void updateScoringWithVentilation(int volume, int rate)
        {
            // Rate goes in as a float at 0, so -1 arrives as -1f. The int volume is cast to short
            // at 4; in the default unchecked context a volume above 32767 keeps only its low 16
            // bits.
            VentilationEvent_t ve;
            Module1.ResetVentilationEvent(&ve);
            *(float*)&ve = rate;
            *(short*)((byte*)&ve + 4) = (short)volume;
            Module1.AddVentilationEvent(manager, &ve);
        }

        public void updateScoringWithVentilationsPerSet(float ventilationsPerSet)
        {
            Module1.AddVentilationSet(manager, ventilationsPerSet);
        }

        public void updateScoringWithTransitionFraction(float transitionFraction)
        {
            Module1.SetTransitionFraction(manager, transitionFraction);
        }

        /// <summary>
        /// A ventilation-only session scores ventilations alone; a compression-only one is scored
        /// under ApplyCompressionOnlyGuidelines, which puts all weight on compressions; otherwise the
        /// weighting at 0 shares it.
        /// </summary>
        public float getCPRScore()
        {
            ScoringManager* s = manager;
            // A nonzero result means true. A ventilation-only session skips the weighting entirely
            // and returns the rounded ventilation score.
            if (Module1.IsVentilationOnlySession(s) != 0f)
            {
                return Module1.RoundVentilationScore(s, Module1.GetVentilationOverallScore(Ventilation, true));
            }

            // Saved before ApplyCompressionOnlyGuidelines can change the weighting at offset 0, so
            // the session's own guidelines are restored with it afterwards.
            float oldWeighting = *(float*)s;
            bool compressionOnly = Module1.IsCompressionOnlySession(s) != 0f;
            if (compressionOnly) Module1.ApplyCompressionOnlyGuidelines(s);
            Module1.RecalculateFlowFraction(Compression);
            // Read after the compression-only guidelines are applied, so a compression-only
            // session is weighted by those.
            float weighting = *(float*)s;
            float compression = Module1.GetCompressionOverallScore(Compression, true);
            float ventilation = Module1.GetVentilationOverallScore(Ventilation, true);
            // Restored after both overall scores are read, so later calls see the session's own
            // guidelines again.
            if (compressionOnly) Module1.RestoreGuidelines(s, oldWeighting);
            // Returns -1 only when neither part is scored; a single unscored part counts as 0
            // below.
            if (compression < 0f && ventilation < 0f) return -1f;
            // For example, with weighting 0.7, compression 80 and ventilation -1, the score is 0.7
            // * 80 + 0.3 * 0 = 56 before rounding.
            float score = weighting * Math.Max(compression, 0f) + (1f - weighting) * Math.Max(ventilation, 0f);
            return Module1.RoundCompressionScore(s, score);
        }

        /// <summary>
        /// This and the next three getters pass the manager-level results through unchanged, with
        /// no weighting or combining here.
        /// </summary>
        public float getCompressionScore()
        {
            return Module1.GetCompressionOverallResult(manager);
        }

        public float getVentilationScore()
        {
            return Module1.GetVentilationOverallResult(manager);
        }

        public float getFlowFractionScore()
        {
            return Module1.GetFlowFractionResult(manager);
        }

        public float getTransitionScore()
        {
            return Module1.GetTransitionResult(manager);
        }

        public float getCompressionsPerSetScore()
        {
            // Combines the lower and upper set-count scores the same way getDepthScore does, then
            // applies the compression rounding.
            return Module1.RoundCompressionScore(manager, CombineLimits(Module1.GetCompressionSetLowerScore(Compression, true),
                Module1.GetCompressionSetUpperScore(Compression, true)));
        }

        public float getDepthScore()
        {
            return Module1.RoundCompressionScore(manager, CombineLimits(
                Module1.GetCompressionDepthLowerScore(Compression, true), Module1.GetCompressionDepthUpperScore(Compression, true)));
        }

        /// <summary>
        /// Lower and upper scores are each (1 - reduction) * 100; together (1 - both) * 100.
        /// </summary>
        private static float CombineLimits(float lower, float upper)
        {
            // Lower 90 and upper 95 lose 10 and 5 points, so the result is 90 + 95 - 100 = 85.
            // With lower at -1, upper is returned as it is, and when both are -1 the result is -1.
            if (lower < 0f) return upper;
            if (upper < 0f) return lower;
            return lower + upper - 100f;
        }

        /// <summary>
        /// The part that lost the most points, as an ErrorTypeEnum; 0 when none lost any.
        /// </summary>
        public int getWorstErrorEnum()
        {
            ScoringManager* s = manager;
            CompressionScore* c = Compression;
            VentilationScore* v = Ventilation;
            // Refreshed first so that GetFlowFractionScore below reads a current value.
            Module1.RefreshFlowFraction(s);
            // Allocated with @new like the manager; the finally block frees it on every path out,
            // the return included.
            std.ErrorPairVector* errors = (std.ErrorPairVector*)Module1.@new((uint)sizeof(std.ErrorPairVector));
            Module1.ConstructProxy((std.ErrorPairVectorBase*)errors, (std.ErrorPairAllocator*)((byte*)errors + 8));
            try
            {
                // Fifteen covers the most pairs possible, nine for compressions and six for
                // ventilations. AddError writes at the end pointer without growing the vector, so
                // this count must rise with any new part.
                Module1.ReserveErrorPairs(errors, 15U);
                // Compression parts are skipped in a ventilation-only session and ventilation
                // parts in a compression-only one, so a part the mode does not score cannot be
                // reported.
                if (Module1.IsVentilationOnlySession(s) == 0f)
                {
                    AddError(errors, ErrorTypeEnum.CompressionTooShallow, Module1.GetCompressionDepthLowerScore(c, true));
                    AddError(errors, ErrorTypeEnum.CompressionTooDeep, Module1.GetCompressionDepthUpperScore(c, true));
                    AddError(errors, ErrorTypeEnum.CompressionRateTooSlow, Module1.GetCompressionRateLowerScore(c, true));
                    AddError(errors, ErrorTypeEnum.CompressionRateTooFast, Module1.GetCompressionRateUpperScore(c, true));
                    AddError(errors, ErrorTypeEnum.CompressionLeaning, Module1.GetQualityScore(c, true));
                    AddError(errors, ErrorTypeEnum.CompressionHandPosition, Module1.GetHandPositionScore(c, true));
                    AddError(errors, ErrorTypeEnum.FlowFractionTooLow, Module1.GetFlowFractionScore(c, true));
                    AddError(errors, ErrorTypeEnum.TooFewCompressionsPerSet, Module1.GetCompressionSetLowerScore(c, true));
                    AddError(errors, ErrorTypeEnum.TooManyCompressionsPerSet, Module1.GetCompressionSetUpperScore(c, true));
                }

                if (Module1.IsCompressionOnlySession(s) == 0f)
                {
                    AddError(errors, ErrorTypeEnum.VentilationVolumeTooLow, Module1.GetVolumeLowerScore(v, true));
                    AddError(errors, ErrorTypeEnum.VentilationVolumeTooHigh, Module1.GetVolumeUpperScore(v, true));
                    AddError(errors, ErrorTypeEnum.VentilationRateTooSlow, Module1.GetVentilationRateLowerScore(v, true));
                    AddError(errors, ErrorTypeEnum.VentilationRateTooFast, Module1.GetVentilationRateUpperScore(v, true));
                    AddError(errors, ErrorTypeEnum.TooFewVentilationsPerSet, Module1.GetVentilationSetLowerScore(v, true));
                    AddError(errors, ErrorTypeEnum.TooManyVentilationsPerSet, Module1.GetVentilationSetUpperScore(v, true));
                }

                ErrorTypeEnum worst = ErrorTypeEnum.NoError;
                // Starts at 100, so the first pair always wins, because AddError keeps only scores
                // below 100. The strict < lets a tie keep the earlier pair, so compression errors
                // win ties over ventilation ones. An empty vector returns NoError.
                float worstScore = 100f;
                for (uint index = 0; index < Module1.ErrorPairCount(errors); index++)
                {
                    ErrorValuePair_t* pair = Module1.ErrorPairAt(errors, index);
                    // Each pair holds the error type as an int at 0 and its score as a float at 4.
                    if (*(float*)((byte*)pair + 4) < worstScore)
                    {
                        worst = (ErrorTypeEnum)(*(int*)pair);
                        worstScore = *(float*)((byte*)pair + 4);
                    }
                }

                return (int)worst;
            }
            finally
            {
                // The elements are cleared first, then the proxy is destroyed, and last the memory
                // is freed with delete.
                Module1.ClearVector(errors);
                Module1.DestroyProxy((std.ErrorPairVectorBase*)errors);
                Module1.delete(errors);
            }
        }

        /// <summary>
        /// Appends a pair within the reserved capacity when the part is scored and lost points.
        /// </summary>
        private static void AddError(std.ErrorPairVector* errors, ErrorTypeEnum error, float score)
        {
            // Skips unscored parts (below 0) and perfect ones (100 or more); a score of 100 adds
            // nothing, while 99.5 adds a pair.
            if (score < 0f || score >= 100f) return;
            // The vector's end pointer is kept as a 32-bit int at offset 16. The pair is built
            // there, and the pointer then moves on by one pair.
            Module1.ConstructErrorValuePair((ErrorValuePair_t*)*(int*)((byte*)errors + 16), error, score);
            *(int*)((byte*)errors + 16) += sizeof(ErrorValuePair_t);
        }
    }
}
