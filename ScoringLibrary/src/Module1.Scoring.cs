using System;
using System.Runtime.InteropServices;
using ScoringLibrary;

/// <summary>
/// The scoring functions the rest of Module1 calls, in the same layouts.
/// </summary>
internal partial class Module1
{
    /// <summary>
    /// Fills a 16-byte lower or upper block: limits, weight, a width from the span, enabled.
    /// </summary>
    internal unsafe static void FillSettingBlock(void* block, int lowLimit, int highLimit, float weight)
    {
        ResetLowerSetting((ScoringSettingLower_t*)block);
        *(short*)block = (short)lowLimit;
        *(short*)((byte*)block + 2) = (short)highLimit;
        *(float*)((byte*)block + 4) = weight;
        *(float*)((byte*)block + 8) = ScoringConstants.SigmoidSteepness / (highLimit - lowLimit);
        *(sbyte*)((byte*)block + 12) = 1;
    }

    /// <summary>
    /// Builds, or rebuilds in place, the setting of a lower block: 0 at or below the low limit,
    /// 1 at or above the high one. A disabled block frees the old setting and gives 0.
    /// </summary>
    internal unsafe static int ConstructLowerSetting(ScoreBase* s, int setting, ScoringSettingLower_t* block)
    {
        return ConstructSetting(setting, (byte*)block, true);
    }

    /// <summary>
    /// The same for an upper block: 1 at or below the low limit, 0 at or above the high one.
    /// </summary>
    internal unsafe static int ConstructUpperSetting(ScoreBase* s, int setting, ScoringSettingUpper_t* block)
    {
        return ConstructSetting(setting, (byte*)block, false);
    }

    internal unsafe static int ConstructSetting(int setting, byte* block, bool increasing)
    {
        if (*(block + 12) == 0)
        {
            delete((void*)setting);
            return 0;
        }

        ScoringSetting* result = setting != 0 ? (ScoringSetting*)setting : (ScoringSetting*)@new(40U);
        *(int*)result = 0;
        *(float*)((byte*)result + 4) = *(float*)(block + 4);
        ConstructSigmoid((Sigmoid_S_Shape*)((byte*)result + 8), *(short*)block, *(short*)(block + 2),
            *(float*)(block + 8), increasing);
        return (int)result;
    }

    /// <summary>
    /// Copy-assigns a setting into a 4-byte slot, allocating the slot's setting when it has none.
    /// </summary>
    internal unsafe static void AssignSetting(uint source, ScoringSetting** slot)
    {
        int* target = (int*)slot;
        if (*target == 0) *target = (int)@new(40U);
        *(ScoringSetting*)*target = *(ScoringSetting*)source;
    }

    internal unsafe static void ApplyFlowFractionSetting(CompressionScore* s, ScoringSettingLower_t flowFraction)
    {
        *(int*)((byte*)s + 924) = ConstructLowerSetting((ScoreBase*)s, *(int*)((byte*)s + 924), &flowFraction);
    }

    internal unsafe static void ApplyCompressionSetSettings(CompressionScore* s, ScoringSettingFull_t compressionsPerSet)
    {
        ApplySetSettings((ScoreBase*)s, &compressionsPerSet);
    }

    internal unsafe static void ApplyVentilationSetSettings(VentilationScore* s, ScoringSettingFull_t ventilationsPerSet)
    {
        ApplySetSettings((ScoreBase*)s, &ventilationsPerSet);
    }

    /// <summary>
    /// Compression-only evaluation: all weight on compressions, the compression-only flow fraction
    /// limits, and no per-set settings. RestoreGuidelines undoes it.
    /// </summary>
    internal unsafe static void ApplyCompressionOnlyGuidelines(ScoringManager* s)
    {
        *(float*)s = 1f;
        ScoringSettingLower_t flowFraction;
        FillSettingBlock(&flowFraction, ScoringConstants.FlowFractionCompressionOnlyLow,
            ScoringConstants.FlowFractionCompressionOnlyHigh, ScoringConstants.FlowFractionWeight);
        ApplyFlowFractionSetting((CompressionScore*)((byte*)s + 92), flowFraction);
        ScoringSettingFull_t none;
        ResetFullSetting(&none);
        ApplyCompressionSetSettings((CompressionScore*)((byte*)s + 92), none);
        ApplyVentilationSetSettings((VentilationScore*)((byte*)s + 1232), none);
    }

    /// <summary>
    /// Per-event quality: the leaning depth at 12 of the event (-1 when none) against quality
    /// setting A, or B when A is not set, as a running mean over the depth count.
    /// </summary>
    internal unsafe static void AddCompressionQuality(CompressionScore* s, CompressionEvent_t ce)
    {
        int setting = *(int*)((byte*)s + 916);
        if (setting == 0) setting = *(int*)((byte*)s + 920);
        *(float*)((byte*)s + 892) = UpdateReduction((ScoreBase*)s, (ScoringSetting*)setting, *(float*)((byte*)s + 892),
            *(ushort*)((byte*)s + 4), *(short*)((byte*)&ce + 12));
    }

    internal unsafe static void AddDepthSummary(CompressionScore* s, std.ByteVector* bins, float mean, float stdDev)
    {
        ushort count = *(ushort*)((byte*)s + 4);
        *(float*)((byte*)s + 824) = BinnedReduction((ScoringSetting*)*(int*)((byte*)s + 852), *(float*)((byte*)s + 824),
            count, bins, mean, stdDev);
        *(float*)((byte*)s + 828) = BinnedReduction((ScoringSetting*)*(int*)((byte*)s + 856), *(float*)((byte*)s + 828),
            count, bins, mean, stdDev);
    }

    internal unsafe static void AddRateSummary(CompressionScore* s, std.ByteVector* bins, float mean, float stdDev)
    {
        ushort count = *(ushort*)((byte*)s + 6);
        *(float*)((byte*)s + 832) = BinnedReduction((ScoringSetting*)*(int*)((byte*)s + 860), *(float*)((byte*)s + 832),
            count, bins, mean, stdDev);
        *(float*)((byte*)s + 836) = BinnedReduction((ScoringSetting*)*(int*)((byte*)s + 864), *(float*)((byte*)s + 836),
            count, bins, mean, stdDev);
    }

    /// <summary>
    /// A summary enters the running mean as one item. Its reduction is the percentage-weighted
    /// mean over the bins, bin i of n standing for mean + std * (4 * (i + 0.5) / n - 2), so the
    /// bins span mean +- 2 std. With no percentages the mean alone is scored.
    /// </summary>
    internal unsafe static float BinnedReduction(ScoringSetting* setting, float oldReduction, ushort count,
        std.ByteVector* bins, float mean, float stdDev)
    {
        if (setting == null || count == 0) return oldReduction;
        float weight = *(float*)((byte*)setting + 4);
        std.ByteIterator first;
        std.ByteIterator last;
        int total = Accumulate(UncheckedBase(ByteVectorBegin(bins, &first)), UncheckedBase(ByteVectorEnd(bins, &last)), 0);
        uint binCount = ByteVectorSize(bins);
        double reduction;
        if (total == 0)
        {
            reduction = (1.0 - EvaluateSetting(setting, mean)) * weight;
        }
        else
        {
            reduction = 0.0;
            for (uint bin = 0; bin < binCount; bin++)
            {
                float value = (float)(mean + stdDev * (4.0 * (bin + 0.5) / binCount - 2.0));
                reduction += *ByteVectorAt(bins, bin) / (double)total * (1.0 - EvaluateSetting(setting, value)) * weight;
            }
        }

        return (float)(((count - 1) * (double)oldReduction + reduction) / count);
    }

    /// <summary>
    /// A rate score from the base's two rate reductions; -1 without a rate setting or rate.
    /// </summary>
    private unsafe static float RateScore(ScoreBase* s, bool asPercentage)
    {
        if (*(int*)((byte*)s + 860) == 0 && *(int*)((byte*)s + 864) == 0 || *(ushort*)((byte*)s + 6) == 0) return -1f;
        float factor = asPercentage ? 100f : 1f;
        return (float)((1.0 - *(float*)((byte*)s + 832) - *(float*)((byte*)s + 836)) * factor);
    }

    /// <summary>
    /// The compression rate score from both rate reductions; -1 without a rate setting or rate.
    /// </summary>
    internal unsafe static float GetCompressionRateScore(CompressionScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        return RateScore((ScoreBase*)s, asPercentage);
    }

    /// <summary>
    /// The compression total: 1 less every reduction. Each reduction is at most its weight and
    /// the weights add up to 1. The transition reduction at 900 is scored on its own.
    /// </summary>
    internal unsafe static float GetCompressionOverallScore(CompressionScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 4) == 0) return -1f;
        double reductions = 0.0;
        for (int offset = 816; offset <= 844; offset += 4)
        {
            reductions += *(float*)((byte*)s + offset);
        }

        reductions += *(float*)((byte*)s + 884) + *(float*)((byte*)s + 892) + *(float*)((byte*)s + 896);
        float factor = asPercentage ? 100f : 1f;
        return (float)((1.0 - reductions) * factor);
    }

    /// <summary>
    /// The ventilation rate score from both rate reductions; -1 without a rate setting or rate.
    /// </summary>
    internal unsafe static float GetVentilationRateScore(VentilationScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        return RateScore((ScoreBase*)s, asPercentage);
    }

    /// <summary>
    /// The volume score from both volume reductions, gated like GetVolumeLowerScore.
    /// </summary>
    internal unsafe static float GetVolumeScore(VentilationScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if ((int)AlgorithmEnum.SessionBased == *(int*)((byte*)s + 12) && *(ushort*)((byte*)s + 4) == 0) return -1f;
        if (*(int*)((byte*)s + 852) == 0 && *(int*)((byte*)s + 856) == 0) return -1f;
        if (*(ushort*)((byte*)s + 4) == 0) return 0f;
        float factor = asPercentage ? 100f : 1f;
        return (float)((1.0 - *(float*)((byte*)s + 824) - *(float*)((byte*)s + 828)) * factor);
    }

    /// <summary>
    /// The ventilation total: 1 less every reduction, the two inflation ones included.
    /// </summary>
    internal unsafe static float GetVentilationOverallScore(VentilationScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if ((int)AlgorithmEnum.SessionBased == *(int*)((byte*)s + 12) && *(ushort*)((byte*)s + 4) == 0) return -1f;
        double reductions = 0.0;
        for (int offset = 816; offset <= 844; offset += 4)
        {
            reductions += *(float*)((byte*)s + offset);
        }

        reductions += *(float*)((byte*)s + 884) + *(float*)((byte*)s + 888);
        float factor = asPercentage ? 100f : 1f;
        return (float)((1.0 - reductions) * factor);
    }

    internal unsafe static float GetCompressionOverallRaw(ScoringManager* s)
    {
        return GetCompressionOverallScore((CompressionScore*)((byte*)s + 92), true);
    }

    internal unsafe static float GetVentilationOverallRaw(ScoringManager* s)
    {
        return GetVentilationOverallScore((VentilationScore*)((byte*)s + 1232), true);
    }

    /// <summary>
    /// Frees every setting the two scores hold and clears their slots.
    /// </summary>
    internal unsafe static void DestroyScoringManager(ScoringManager* s)
    {
        int[] compressionSlots = { 852, 856, 860, 864, 868, 872, 876, 880, 916, 920, 924, 928, 932 };
        int[] ventilationSlots = { 852, 856, 860, 864, 868, 872, 876, 880, 892, 896 };
        foreach (int offset in compressionSlots)
        {
            delete((void*)*(int*)((byte*)s + 92 + offset));
            *(int*)((byte*)s + 92 + offset) = 0;
        }

        foreach (int offset in ventilationSlots)
        {
            delete((void*)*(int*)((byte*)s + 1232 + offset));
            *(int*)((byte*)s + 1232 + offset) = 0;
        }
    }

    internal static void ThrowVectorTooLong()
    {
        throw new InvalidOperationException("vector<T> too long");
    }

    internal unsafe static ErrorValuePair_t* Allocate(std.ErrorPairAllocator* s, uint count)
    {
        if (count > AllocatorMaxSize(s)) ThrowVectorTooLong();
        return (ErrorValuePair_t*)@new(count * 8U);
    }

    /// <summary>
    /// Moves an error-pair iterator by off pairs. Its proxy points back at the vector, and the
    /// result must stay from begin up to and including end.
    /// </summary>
    internal unsafe static std.ErrorPairConstIterator* AdvanceIterator(std.ErrorPairConstIterator* s, int off)
    {
        int proxy = *(int*)s;
        if (proxy == 0) _invalid_parameter_noinfo();
        byte* vector = (byte*)*(int*)proxy;
        int moved = *(int*)((byte*)s + 4) + off * 8;
        if ((uint)moved < (uint)*(int*)(vector + 12) || (uint)*(int*)(vector + 16) < (uint)moved) _invalid_parameter_noinfo();
        *(int*)((byte*)s + 4) = moved;
        return s;
    }

    /// <summary>
    /// Inserts the pairs first..last before where, growing the block by half when it is full.
    /// The range is copied aside first because it may lie in this vector.
    /// </summary>
    internal unsafe static void InsertErrorPairs(std.ErrorPairVector* s, std.ErrorPairConstIterator _Where,
        std.ErrorPairIterator _First, std.ErrorPairIterator _Last, std.forward_iterator_tag tag)
    {
        ErrorValuePair_t* first = IteratorPointer(&_First);
        uint count = (uint)(IteratorPointer(&_Last) - first);
        if (count == 0U) return;
        uint size = ErrorPairCount(s);
        if (ErrorPairMaxSize(s) - size < count) ThrowVectorTooLong();
        std.ErrorPairAllocator* allocator = (std.ErrorPairAllocator*)((byte*)s + 8);
        ErrorValuePair_t* begin = (ErrorValuePair_t*)*(int*)((byte*)s + 12);
        uint position = begin == null ? 0U : (uint)(IteratorPointer(&_Where) - begin);
        ErrorValuePair_t* inserted = Allocate(allocator, count);
        Buffer.MemoryCopy(first, inserted, count * 8L, count * 8L);
        uint capacity = ErrorPairCapacity(s);
        if (size + count > capacity)
        {
            capacity = Math.Max(size + count, capacity + capacity / 2);
            ErrorValuePair_t* pairs = Allocate(allocator, capacity);
            if (begin != null)
            {
                Buffer.MemoryCopy(begin, pairs, position * 8L, position * 8L);
                Buffer.MemoryCopy(begin + position, pairs + position + count, (size - position) * 8L, (size - position) * 8L);
                Deallocate(allocator, begin, size);
            }

            begin = pairs;
            *(int*)((byte*)s + 12) = (int)begin;
            *(int*)((byte*)s + 20) = (int)(begin + capacity);
        }
        else
        {
            Buffer.MemoryCopy(begin + position, begin + position + count, (size - position) * 8L, (size - position) * 8L);
        }

        Buffer.MemoryCopy(inserted, begin + position, count * 8L, count * 8L);
        *(int*)((byte*)s + 16) = (int)(begin + size + count);
        Deallocate(allocator, inserted, count);
    }
}
