/*
 * Scores compression and ventilation sessions by reading and writing raw structure memory at fixed
 * byte offsets. Each incoming event or set raises a count and folds a weighted penalty, called a
 * reduction, into a running mean or a 50-item moving mean. Getters turn a reduction r into a score
 * of 1 − r, optionally times 100. Penalties come from guideline settings whose calibrated sigmoid
 * maps a measured value onto 0..1. A manager holds the compression score at 92 and the ventilation
 * score at 1232 and applies display rounding; vector, facet-list, lock and module start-up and
 * shutdown helpers share the static state.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using ScoringLibrary;

internal partial class Module1
{
    /// <summary>
    /// FixedAddressValueType keeps each of these statics at one fixed address, so native code can
    /// hold a pointer to it. This one is swapped to 1 by the first DomainUnload, so the app exit
    /// callback runs at most once until ResetExitCallbackRun clears it.
    /// </summary>
    [FixedAddressValueType]
    internal static int exitCallbackRun;

    /// <summary>
    /// Set back to Uninitialized by ResetNativeInitState; the other Progress.State fields have
    /// their own Reset methods of the same form.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State nativeInitState;

    [FixedAddressValueType]
    internal static bool domainEntered;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State vtableInitState;

    /// <summary>
    /// DomainUnload does nothing while this is 0, so unload handling is skipped for a module that
    /// never finished initialising.
    /// </summary>
    [FixedAddressValueType]
    internal static int moduleInitialized;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State appDomainInitState;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State processInitState;

    /// <summary>
    /// Capacity of the app-domain exit list in entries; _initatexit_app_domain sets 32 to match the
    /// 128 bytes it allocates at 4 bytes per function pointer.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    /// <summary>
    /// Start of the app-domain exit list, stored as the value _encode_pointer returns rather than
    /// as a raw address.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// End of the used part of the list; it starts equal to the start, which means the list is
    /// empty.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// When not null, GetLockHandle turns this address back into a GCHandle; SetLockObject and
    /// AddLockReference set it to null before storing a lock object.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* lockHandle;

    /// <summary>
    /// Number of holders of the exit-list lock; ReleaseLock and ReleaseLockReference clear the lock
    /// when it reaches 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int lockRefCount;

    /// <summary>
    /// Implemented in native code; SuppressUnmanagedCodeSecurity skips the permission stack walk on
    /// each call.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern void* _getFiberPtrId();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void __security_init_cookie();

    /// <summary>
    /// Assignment leaves the left operand unchanged and returns it, because this container base
    /// carries no state to copy.
    /// </summary>
    [SpecialName]
    internal unsafe static std._Container_base_aux* AssignContainer(std._Container_base_aux* s, std._Container_base_aux* t)
    {
        return s;
    }

    /// <summary>
    /// Zeroes the first word, the container link, so HasContainer reports false until
    /// AdoptContainer or a constructor fills it.
    /// </summary>
    internal unsafe static std._Iterator_base_aux* InitIterator(std._Iterator_base_aux* s)
    {
        *(int*)s = 0;
        return s;
    }

    /// <summary>
    /// Copies the container's first word into the iterator, so IteratorsEqual treats iterators
    /// adopted from the same container as equal.
    /// </summary>
    internal unsafe static void AdoptContainer(std._Iterator_base_aux* s, std._Container_base_aux* _Pcont)
    {
        *(int*)s = *(int*)_Pcont;
    }

    /// <summary>
    /// Zeroes the eight reductions at 816..844 and the four counts at 4..10 (level, rate, release,
    /// set). Setting pointers at 852..880, the algorithm at 12, the moving-average flag at 848 and
    /// the ring buffers at 16..815 keep their values. The rings need no clearing: the windowed mean
    /// reads a slot only after more than 50 items, and by then items 1..50 have rewritten every
    /// slot.
    /// </summary>
    internal unsafe static void ResetScoreBase(ScoreBase* s)
    {
        *(float*)((byte*)s + 824) = 0.0f;
        *(float*)((byte*)s + 828) = 0.0f;
        *(float*)((byte*)s + 832) = 0.0f;
        *(float*)((byte*)s + 836) = 0.0f;
        *(float*)((byte*)s + 816) = 0.0f;
        *(float*)((byte*)s + 820) = 0.0f;
        *(float*)((byte*)s + 840) = 0.0f;
        *(float*)((byte*)s + 844) = 0.0f;
        *(short*)((byte*)s + 4) = 0;
        *(short*)((byte*)s + 6) = 0;
        *(short*)((byte*)s + 8) = 0;
        *(short*)((byte*)s + 10) = 0;
    }

    /// <summary>
    /// Overwrites the averaged reduction directly; the next AddLevel blends into it as though it
    /// were the mean of the earlier items.
    /// </summary>
    internal unsafe static void SetDepthLowerReduction(ScoreBase* s, float reductionFraction)
    {
        *(float*)((byte*)s + 824) = reductionFraction;
    }

    /// <summary>
    /// Same direct overwrite for the lower rate reduction, which the next AddRate averages into.
    /// </summary>
    internal unsafe static void SetRateLowerReduction(ScoreBase* s, float reductionFraction)
    {
        *(float*)((byte*)s + 832) = reductionFraction;
    }

    /// <summary>
    /// Same direct overwrite for the upper rate reduction at 836.
    /// </summary>
    internal unsafe static void SetRateUpperReduction(ScoreBase* s, float reductionFraction)
    {
        *(float*)((byte*)s + 836) = reductionFraction;
    }

    /// <summary>
    /// Resets the shared base and then the compression extras: flow reduction (884) and its stored
    /// percentage (888), quality (892), hand position (896), transition (900), the wrong-hand count
    /// (904) and the flags at 912 and 913. The explicit hand percentage at 908 becomes −1, which
    /// UpdateHandPosition treats as absent so it falls back to counting wrong-hand events.
    /// </summary>
    internal unsafe static void ResetCompressionScore(CompressionScore* s)
    {
        ResetScoreBase((ScoreBase*)s);
        *(float*)((byte*)s + 892) = 0.0f;
        *(float*)((byte*)s + 896) = 0.0f;
        *(float*)((byte*)s + 884) = 0.0f;
        *(float*)((byte*)s + 888) = 0.0f;
        *(short*)((byte*)s + 904) = 0;
        *(float*)((byte*)s + 908) = -1f;
        *(sbyte*)((byte*)s + 913) = 0;
        *(sbyte*)((byte*)s + 912) = 0;
        *(float*)((byte*)s + 900) = 0.0f;
    }

    /// <summary>
    /// Returns −1 when there is nothing to score: a session-based run with no depth items, or no
    /// quality setting at either 916 or 920. With a setting but no depth items it returns 0.
    /// Otherwise it gives 1 − reduction at 892: a reduction of 0.15 gives 0.85, or 85 as a
    /// percentage.
    /// </summary>
    internal unsafe static float GetQualityScore(CompressionScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 4) == 0) return -1f;
        if (*(int*)((byte*)s + 916) == 0 && *(int*)((byte*)s + 920) == 0) return -1f;
        if (*(ushort*)((byte*)s + 4) == 0) return 0f;
        float factor;
        // Every score getter scales the same way: 100 for a percentage, 1 for a fraction.
        if (asPercentage)
        {
            factor = 100f;
        }
        else
        {
            factor = 1f;
        }

        return (float)((1.0 - *(float*)((byte*)s + 892)) * factor);
    }

    /// <summary>
    /// −1 when no hand-position setting is at 932. It gives 0 only when there are no depth items
    /// and no explicit percentage at 908, because an explicit percentage can be scored before any
    /// compression arrives.
    /// </summary>
    internal unsafe static float GetHandPositionScore(CompressionScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 932) == 0) return -1f;
        if (*(ushort*)((byte*)s + 4) == 0 && !(*(float*)((byte*)s + 908) > -1f)) return 0f;
        float factor;
        if (asPercentage)
        {
            factor = 100f;
        }
        else
        {
            factor = 1f;
        }

        return (float)((1.0 - *(float*)((byte*)s + 896)) * factor);
    }

    /// <summary>
    /// The depth block sits at the start of the guideline: its lower half at 0 and upper half at 16
    /// feed the settings at 852 and 856.
    /// </summary>
    internal unsafe static void ApplyDepthGuideline(CompressionScore* s, ScoringCompressionGuideline_t* gl)
    {
        ApplyDepthSettings((ScoreBase*)s, (ScoringSettingFull_t*)gl);
    }

    /// <summary>
    /// At most one quality setting is built per call. If the byte at 12 of the block at 32
    /// (guideline byte 44) is set, the setting at 916 is built from that block and the block at 48
    /// is ignored; otherwise the block at 48 is used only when its own byte at 60 is set. Both go
    /// through ConstructUpperSetting.
    /// </summary>
    internal unsafe static void ApplyQualityGuideline(CompressionScore* s, ScoringCompressionGuideline_t* gl)
    {
        if (*(byte*)((byte*)gl + 44) != 0)
        {
            *(int*)((byte*)s + 916) = ConstructUpperSetting((ScoreBase*)s, *(int*)((byte*)s + 916),
                (ScoringSettingUpper_t*)((byte*)gl + 32));
            return;
        }

        if (*(byte*)((byte*)gl + 60) == 0) return;
        *(int*)((byte*)s + 920) = ConstructUpperSetting((ScoreBase*)s, *(int*)((byte*)s + 920),
            (ScoringSettingUpper_t*)((byte*)gl + 48));
    }

    /// <summary>
    /// The rate block starts at 64 of the compression guideline, lower half at 64 and upper half at
    /// 80.
    /// </summary>
    internal unsafe static void ApplyRateGuideline(CompressionScore* s, ScoringCompressionGuideline_t* gl)
    {
        ApplyRateSettings((ScoreBase*)s, (ScoringSettingFull_t*)((byte*)gl + 64));
    }

    /// <summary>
    /// The release block starts at 96, lower half at 96 and upper half at 112.
    /// </summary>
    internal unsafe static void ApplyReleaseGuideline(CompressionScore* s, ScoringCompressionGuideline_t* gl)
    {
        ApplyReleaseSettings((ScoreBase*)s, (ScoringSettingFull_t*)((byte*)gl + 96));
    }

    /// <summary>
    /// Hand position has only a lower setting, built from the block at 192 into slot 932.
    /// </summary>
    internal unsafe static void ApplyHandPositionGuideline(CompressionScore* s, ScoringCompressionGuideline_t* gl)
    {
        *(int*)((byte*)s + 932) = ConstructLowerSetting((ScoreBase*)s, *(int*)((byte*)s + 932),
            (ScoringSettingLower_t*)((byte*)gl + 192));
    }

    /// <summary>
    /// The flow fraction is scored with an item count of 1, so UpdateReduction's mean collapses to
    /// the new penalty, (r + 0 × old) / 1 = r, and each call replaces the previous value. The raw
    /// percentage at 888 and the flag at 913 are kept so RecalculateFlowFraction can rescore it
    /// under other settings. With no setting at 924 the old reduction stays, but the percentage is
    /// still recorded.
    /// </summary>
    internal unsafe static void AddFlowFraction(CompressionScore* s, float flowFractionPercentage)
    {
        *(float*)((byte*)s + 884) = UpdateReduction((ScoreBase*)s, (ScoringSetting*)*(int*)((byte*)s + 924),
            *(float*)((byte*)s + 884), 1, flowFractionPercentage);
        *(sbyte*)((byte*)s + 913) = 1;
        *(float*)((byte*)s + 888) = flowFractionPercentage;
    }

    /// <summary>
    /// Same count-of-1 rule as the flow fraction, so the latest value replaces the reduction;
    /// nothing is stored for a later rescore.
    /// </summary>
    internal unsafe static void AddTransitionFraction(CompressionScore* s, float transitionFractionPercentage)
    {
        *(float*)((byte*)s + 900) = UpdateReduction((ScoreBase*)s, (ScoringSetting*)*(int*)((byte*)s + 928),
            *(float*)((byte*)s + 900), 1, transitionFractionPercentage);
    }

    /// <summary>
    /// Rescoring the stored percentage lets RefreshFlowFraction apply a different flow setting
    /// without a new measurement; nothing happens when no flow fraction has been added since the
    /// last reset.
    /// </summary>
    internal unsafe static void RecalculateFlowFraction(CompressionScore* s)
    {
        if (*(byte*)((byte*)s + 913) != 0)
        {
            float flowFraction = *(float*)((byte*)s + 888);
            *(float*)((byte*)s + 884) = UpdateReduction((ScoreBase*)s, (ScoringSetting*)*(int*)((byte*)s + 924),
                *(float*)((byte*)s + 884), 1, flowFraction);
            *(sbyte*)((byte*)s + 913) = 1;
            *(float*)((byte*)s + 888) = flowFraction;
        }
    }

    /// <summary>
    /// The set count at 10 must already include this set, since AddPerSet divides by it;
    /// AddCompressionSet and AddCompressionSummary raise it first. The byte at 912 is what
    /// GetSetsRecorded reports.
    /// </summary>
    internal unsafe static void AddCompressionsPerSet(CompressionScore* s, float numPerSet)
    {
        AddPerSet((ScoreBase*)s, numPerSet);
        *(sbyte*)((byte*)s + 912) = 1;
    }

    /// <summary>
    /// An explicit percentage at 908 above −1 takes priority. Otherwise the correct-hand percentage
    /// comes from counts: 20 depth items with 5 wrong-hand events give (1 − 5/20) × 100 = 75. With
    /// no depth items or no wrong-hand events the reduction at 896 is left as it is. The reduction
    /// is computed with count 1 and old value 0, so it reflects only the current percentage, not an
    /// average.
    /// </summary>
    internal unsafe static void UpdateHandPosition(CompressionScore* s)
    {
        float percentage;
        if (*(float*)((byte*)s + 908) > -1f)
        {
            percentage = *(float*)((byte*)s + 908);
        }
        else
        {
            ushort depthCount = *(ushort*)((byte*)s + 4);
            if (depthCount == 0) return;
            ushort wrongHandCount = *(ushort*)((byte*)s + 904);
            if (wrongHandCount == 0) return;
            percentage = (float)((1.0 - wrongHandCount / (double)depthCount) * 100.0);
        }

        // A derived percentage reaches −1 or below only when wrong-hand events outnumber depth
        // items by at least 1%; the reduction is then left unchanged.
        if (percentage > -1f)
        {
            *(float*)((byte*)s + 896) = UpdateReduction((ScoreBase*)s, (ScoringSetting*)*(int*)((byte*)s + 932), 0f, 1,
                percentage);
        }
    }

    internal unsafe static void UpdateCompressionRelease(CompressionScore* s)
    {
        AddRelease((ScoreBase*)s);
    }

    /// <summary>
    /// The caller must raise the depth count first, because AddLevel uses it both as the divisor
    /// and to pick the ring slot.
    /// </summary>
    internal unsafe static void AddCompressionDepth(CompressionScore* s, float depth)
    {
        AddLevel((ScoreBase*)s, depth);
    }

    /// <summary>
    /// The caller must raise the rate count first, for the same divisor and slot reasons as for
    /// depth.
    /// </summary>
    internal unsafe static void AddCompressionRate(CompressionScore* s, float rate)
    {
        AddRate((ScoreBase*)s, rate);
    }

    /// <summary>
    /// Vector layout: container proxy at 0, first element at 12, end at 16. A first pointer beyond
    /// the end is passed to _invalid_parameter_noinfo; the iterator then takes the proxy word at 0
    /// and the element pointer at 4.
    /// </summary>
    internal unsafe static std.ByteIterator* ByteVectorBegin(std.ByteVector* s, std.ByteIterator* result)
    {
        byte* first = (byte*)*(int*)((byte*)s + 12);
        *(int*)result = 0;
        if (!((uint)first <= (uint)*(int*)((byte*)s + 16))) _invalid_parameter_noinfo();
        *(int*)result = *(int*)s;
        *(int*)((byte*)result + 4) = (int)first;
        return result;
    }

    /// <summary>
    /// Same as ByteVectorBegin but the iterator points at the end, after checking that first does
    /// not lie beyond it.
    /// </summary>
    internal unsafe static std.ByteIterator* ByteVectorEnd(std.ByteVector* s, std.ByteIterator* result)
    {
        byte* last = (byte*)*(int*)((byte*)s + 16);
        *(int*)result = 0;
        if (!((uint)*(int*)((byte*)s + 12) <= (uint)last)) _invalid_parameter_noinfo();
        *(int*)result = *(int*)s;
        *(int*)((byte*)result + 4) = (int)last;
        return result;
    }

    /// <summary>
    /// Size is end − first in bytes, which for a byte vector is also the element count.
    /// </summary>
    internal unsafe static uint ByteVectorSize(std.ByteVector* s)
    {
        return unchecked((uint)(*(int*)((byte*)s + 16) - *(int*)((byte*)s + 12)));
    }

    /// <summary>
    /// An index equal to or above the size goes to _invalid_parameter_noinfo; the element address
    /// is first + index.
    /// </summary>
    internal unsafe static byte* ByteVectorAt(std.ByteVector* s, uint _Pos)
    {
        if (_Pos >= unchecked((uint)(*(int*)((byte*)s + 16) - *(int*)((byte*)s + 12))))
        {
            _invalid_parameter_noinfo();
        }

        return (byte*)(*(int*)((byte*)s + 12) + (int)_Pos);
    }

    /// <summary>
    /// The pointer must lie within [first, end] of the vector, end included so an end iterator can
    /// be built; a null vector or a pointer outside that range goes to _invalid_parameter_noinfo.
    /// </summary>
    internal unsafe static std.ByteIterator* ConstructByteIterator(std.ByteIterator* s, byte* _Ptr,
        std._Container_base_aux* _Pvector)
    {
        *(int*)s = 0;
        if (_Pvector == null || (uint)*(int*)((byte*)_Pvector + 12) > (uint)_Ptr ||
            !((uint)_Ptr <= (uint)*(int*)((byte*)_Pvector + 16)))
        {
            _invalid_parameter_noinfo();
        }

        *(int*)s = *(int*)_Pvector;
        *(int*)((byte*)s + 4) = (int)_Ptr;
        return s;
    }

    internal unsafe static std.n* ResetProjection(std.n* s)
    {
        *(int*)s = 0;
        return s;
    }

    internal unsafe static std.o* ResetPredicate(std.o* s)
    {
        *(int*)s = 0;
        return s;
    }

    /// <summary>
    /// Returns the right pointer only when its value is strictly smaller, so ties give the left,
    /// and a NaN on either side also gives the left because the comparison is false.
    /// </summary>
    internal unsafe static float* MinFloat(float* _Left, float* _Right)
    {
        float* result;
        if (*_Right < *_Left)
        {
            result = _Right;
        }
        else
        {
            result = _Left;
        }

        return result;
    }

    /// <summary>
    /// Returns the right pointer only when the left is strictly smaller; ties and NaN comparisons
    /// give the left.
    /// </summary>
    internal unsafe static float* MaxFloat(float* _Left, float* _Right)
    {
        float* result;
        if (*_Left < *_Right)
        {
            result = _Right;
        }
        else
        {
            result = _Left;
        }

        return result;
    }

    /// <summary>
    /// Reads the element pointer at 4 directly, with no container check.
    /// </summary>
    internal unsafe static byte* UncheckedBase(std.ByteIterator* _It)
    {
        return (byte*)*(int*)((byte*)_It + 4);
    }

    /// <summary>
    /// Adds each byte in [first, last) to the start value as an int: bytes 10, 20 and 30 with a
    /// start of 0 give 60. An empty range returns the start value; last must be reachable from
    /// first by incrementing.
    /// </summary>
    internal unsafe static int Accumulate(byte* _First, byte* _Last, int _Val)
    {
        if (_First != _Last)
        {
            do
            {
                _Val += *_First;
                _First++;
            } while (_First != _Last);
        }

        return _Val;
    }

    internal unsafe static byte* UncheckedBase(std.ByteIterator* _It, std._Different_checked_iterator_base_type_tag tag)
    {
        return (byte*)*(int*)((byte*)_It + 4);
    }

    internal unsafe static byte* IteratorPointer(std.ByteIterator* s)
    {
        return (byte*)*(int*)((byte*)s + 4);
    }

    /// <summary>
    /// Base-level getter without the session check that the compression and ventilation versions
    /// add: −1 with no setting at 852, 0 with no level items, else 1 − reduction at 824, scaled.
    /// </summary>
    internal unsafe static float GetDepthLowerScore(ScoreBase* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 852) != 0)
        {
            if (*(ushort*)((byte*)s + 4) == 0) return 0f;
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 824)) * factor);
        }

        return -1f;
    }

    /// <summary>
    /// Same rule with the setting at 856 and the reduction at 828.
    /// </summary>
    internal unsafe static float GetDepthUpperScore(ScoreBase* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 856) != 0)
        {
            if (*(ushort*)((byte*)s + 4) == 0) return 0f;
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 828)) * factor);
        }

        return -1f;
    }

    /// <summary>
    /// Rate getters return −1, not 0, when no rate has been counted, since rates are optional:
    /// AddCompressionEvent counts one only when the event's rate is not negative.
    /// </summary>
    internal unsafe static float GetRateLowerScore(ScoreBase* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 860) != 0 && *(ushort*)((byte*)s + 6) != 0)
        {
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 832)) * factor);
        }

        return -1f;
    }

    /// <summary>
    /// Same rule with the setting at 864 and the reduction at 836.
    /// </summary>
    internal unsafe static float GetRateUpperScore(ScoreBase* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 864) != 0 && *(ushort*)((byte*)s + 6) != 0)
        {
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 836)) * factor);
        }

        return -1f;
    }

    /// <summary>
    /// Sets also give −1, not 0, when the set count at 10 is 0; the reduction is at 816.
    /// </summary>
    internal unsafe static float GetSetLowerScore(ScoreBase* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 876) != 0)
        {
            if (*(ushort*)((byte*)s + 10) == 0) return -1f;
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 816)) * factor);
        }

        return -1f;
    }

    /// <summary>
    /// Same rule with the setting at 880 and the reduction at 820.
    /// </summary>
    internal unsafe static float GetSetUpperScore(ScoreBase* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 880) != 0)
        {
            if (*(ushort*)((byte*)s + 10) == 0) return -1f;
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 820)) * factor);
        }

        return -1f;
    }

    /// <summary>
    /// Releases follow the depth rule: −1 with no setting, 0 when configured but no release
    /// counted, else 1 − reduction at 840.
    /// </summary>
    internal unsafe static float GetReleaseLowerScore(ScoreBase* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 868) != 0)
        {
            if (*(ushort*)((byte*)s + 8) == 0) return 0f;
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 840)) * factor);
        }

        return -1f;
    }

    /// <summary>
    /// Same rule with the setting at 872 and the reduction at 844.
    /// </summary>
    internal unsafe static float GetReleaseUpperScore(ScoreBase* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 872) != 0)
        {
            if (*(ushort*)((byte*)s + 8) == 0) return 0f;
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 844)) * factor);
        }

        return -1f;
    }

    /// <summary>
    /// The weight multiplies every penalty, so a weight of 0.5 limits the reduction from one item
    /// to 0.5.
    /// </summary>
    internal unsafe static float GetSettingWeight(ScoringSetting* s)
    {
        return *(float*)((byte*)s + 4);
    }

    /// <summary>
    /// Copies scalar state and, for each non-null setting pointer in rhs, passes it to AssignSetting
    /// with this object's slot. Where rhs has no setting, this object's pointer is left unchanged,
    /// not cleared. The ring buffers at 16..815 are not copied.
    /// </summary>
    internal unsafe static ScoreBase* AssignScoreBase(ScoreBase* s, ScoreBase* rhs)
    {
        if (s != rhs)
        {
            *(float*)((byte*)s + 816) = *(float*)((byte*)rhs + 816);
            *(float*)((byte*)s + 820) = *(float*)((byte*)rhs + 820);
            *(float*)((byte*)s + 824) = *(float*)((byte*)rhs + 824);
            *(float*)((byte*)s + 828) = *(float*)((byte*)rhs + 828);
            *(float*)((byte*)s + 832) = *(float*)((byte*)rhs + 832);
            *(float*)((byte*)s + 836) = *(float*)((byte*)rhs + 836);
            *(float*)((byte*)s + 840) = *(float*)((byte*)rhs + 840);
            *(float*)((byte*)s + 844) = *(float*)((byte*)rhs + 844);
            *(int*)((byte*)s + 12) = *(int*)((byte*)rhs + 12);
            *(ushort*)((byte*)s + 4) = *(ushort*)((byte*)rhs + 4);
            *(ushort*)((byte*)s + 6) = *(ushort*)((byte*)rhs + 6);
            *(ushort*)((byte*)s + 8) = *(ushort*)((byte*)rhs + 8);
            *(ushort*)((byte*)s + 10) = *(ushort*)((byte*)rhs + 10);
            *(byte*)((byte*)s + 848) = *(byte*)((byte*)rhs + 848);
            uint depthLower = (uint)*(int*)((byte*)rhs + 852);
            if (depthLower != 0U)
            {
                AssignSetting(depthLower, (ScoringSetting**)((byte*)s + 852));
            }

            uint depthUpper = (uint)*(int*)((byte*)rhs + 856);
            if (depthUpper != 0U)
            {
                AssignSetting(depthUpper, (ScoringSetting**)((byte*)s + 856));
            }

            uint rateLower = (uint)*(int*)((byte*)rhs + 860);
            if (rateLower != 0U)
            {
                AssignSetting(rateLower, (ScoringSetting**)((byte*)s + 860));
            }

            uint rateUpper = (uint)*(int*)((byte*)rhs + 864);
            if (rateUpper != 0U)
            {
                AssignSetting(rateUpper, (ScoringSetting**)((byte*)s + 864));
            }

            uint releaseLower = (uint)*(int*)((byte*)rhs + 868);
            if (releaseLower != 0U)
            {
                AssignSetting(releaseLower, (ScoringSetting**)((byte*)s + 868));
            }

            uint releaseUpper = (uint)*(int*)((byte*)rhs + 872);
            if (releaseUpper != 0U)
            {
                AssignSetting(releaseUpper, (ScoringSetting**)((byte*)s + 872));
            }

            uint setLower = (uint)*(int*)((byte*)rhs + 876);
            if (setLower != 0U)
            {
                AssignSetting(setLower, (ScoringSetting**)((byte*)s + 876));
            }

            uint setUpper = (uint)*(int*)((byte*)rhs + 880);
            if (setUpper != 0U)
            {
                AssignSetting(setUpper, (ScoringSetting**)((byte*)s + 880));
            }
        }

        return s;
    }

    /// <summary>
    /// A full block is two 16-byte halves, lower at 0 and upper at 16. ConstructLowerSetting and
    /// ConstructUpperSetting receive the current slot value, and what they return replaces it.
    /// </summary>
    internal unsafe static void ApplyDepthSettings(ScoreBase* s, ScoringSettingFull_t* block)
    {
        *(int*)((byte*)s + 852) = ConstructLowerSetting(s, *(int*)((byte*)s + 852), (ScoringSettingLower_t*)block);
        *(int*)((byte*)s + 856) = ConstructUpperSetting(s, *(int*)((byte*)s + 856), (ScoringSettingUpper_t*)((byte*)block + 16));
    }

    /// <summary>
    /// Same two-half pattern, filling the rate slots at 860 and 864.
    /// </summary>
    internal unsafe static void ApplyRateSettings(ScoreBase* s, ScoringSettingFull_t* block)
    {
        *(int*)((byte*)s + 860) = ConstructLowerSetting(s, *(int*)((byte*)s + 860), (ScoringSettingLower_t*)block);
        *(int*)((byte*)s + 864) = ConstructUpperSetting(s, *(int*)((byte*)s + 864), (ScoringSettingUpper_t*)((byte*)block + 16));
    }

    /// <summary>
    /// Same two-half pattern, filling the release slots at 868 and 872.
    /// </summary>
    internal unsafe static void ApplyReleaseSettings(ScoreBase* s, ScoringSettingFull_t* block)
    {
        *(int*)((byte*)s + 868) = ConstructLowerSetting(s, *(int*)((byte*)s + 868), (ScoringSettingLower_t*)block);
        *(int*)((byte*)s + 872) = ConstructUpperSetting(s, *(int*)((byte*)s + 872), (ScoringSettingUpper_t*)((byte*)block + 16));
    }

    /// <summary>
    /// Same two-half pattern, filling the set slots at 876 and 880.
    /// </summary>
    internal unsafe static void ApplySetSettings(ScoreBase* s, ScoringSettingFull_t* block)
    {
        *(int*)((byte*)s + 876) = ConstructLowerSetting(s, *(int*)((byte*)s + 876), (ScoringSettingLower_t*)block);
        *(int*)((byte*)s + 880) = ConstructUpperSetting(s, *(int*)((byte*)s + 880), (ScoringSettingUpper_t*)((byte*)block + 16));
    }

    /// <summary>
    /// Folds numPerSet into both set reductions (816 and 820) as a running mean over the set count
    /// at 10; each side is skipped when its setting is null or the count is 0. There is no ring
    /// here, so the moving-average flag does not apply.
    /// </summary>
    internal unsafe static void AddPerSet(ScoreBase* s, float numPerSet)
    {
        *(float*)((byte*)s + 816) = UpdateReduction(s, (ScoringSetting*)*(int*)((byte*)s + 876), *(float*)((byte*)s + 816),
            *(ushort*)((byte*)s + 10), numPerSet);
        *(float*)((byte*)s + 820) = UpdateReduction(s, (ScoringSetting*)*(int*)((byte*)s + 880), *(float*)((byte*)s + 820),
            *(ushort*)((byte*)s + 10), numPerSet);
    }

    /// <summary>
    /// Each side is scored from the release count at 8 rather than from a measured value, so the
    /// penalty depends on how many releases have been counted; a null setting keeps the stored
    /// reduction.
    /// </summary>
    internal unsafe static void AddRelease(ScoreBase* s)
    {
        ScoringSetting* lowerSetting = (ScoringSetting*)*(int*)((byte*)s + 868);
        float oldLower = *(float*)((byte*)s + 840);
        float lowerCount = *(ushort*)((byte*)s + 8);
        float lowerReduction;
        if (lowerSetting != null)
        {
            float weight = *(float*)((byte*)lowerSetting + 4);
            lowerReduction = (float)((float)((1.0 - EvaluateSetting(lowerSetting, lowerCount)) * weight) + oldLower * 0.0);
        }
        else
        {
            lowerReduction = oldLower;
        }

        *(float*)((byte*)s + 840) = lowerReduction;

        ScoringSetting* upperSetting = (ScoringSetting*)*(int*)((byte*)s + 872);
        float oldUpper = *(float*)((byte*)s + 844);
        float upperCount = *(ushort*)((byte*)s + 8);
        float upperReduction;
        if (upperSetting != null)
        {
            float weight = *(float*)((byte*)upperSetting + 4);
            upperReduction = (float)((float)((1.0 - EvaluateSetting(upperSetting, upperCount)) * weight) + oldUpper * 0.0);
        }
        else
        {
            upperReduction = oldUpper;
        }

        *(float*)((byte*)s + 844) = upperReduction;
    }

    /// <summary>
    /// The ring slot is (count % 50) − 1, wrapped from −1 to 49. The count already includes this
    /// item, so item 1 uses slot 0, item 50 slot 49 and item 51 slot 0 again, where item 1's
    /// penalty, the oldest of the last 50, is stored. Lower uses the ring at 16, upper the ring at
    /// 216, 50 floats each.
    /// </summary>
    internal unsafe static void AddLevel(ScoreBase* s, float level)
    {
        ushort count = *(ushort*)((byte*)s + 4);
        int slot = count % 50 - 1;
        // Happens when the count is a multiple of 50, including 0; with a count of 0
        // UpdateReduction returns before touching the slot.
        if (slot == -1)
        {
            slot = 49;
        }

        *(float*)((byte*)s + 824) = UpdateReduction(s, (ScoringSetting*)*(int*)((byte*)s + 852), *(float*)((byte*)s + 824),
            count, level, (float*)((byte*)s + 16 + slot * 4));
        *(float*)((byte*)s + 828) = UpdateReduction(s, (ScoringSetting*)*(int*)((byte*)s + 856), *(float*)((byte*)s + 828),
            *(ushort*)((byte*)s + 4), level, (float*)((byte*)s + 216 + slot * 4));
    }

    /// <summary>
    /// Same slot rule over the rate count at 6, with rings at 416 for the lower setting and 616 for
    /// the upper.
    /// </summary>
    internal unsafe static void AddRate(ScoreBase* s, float rate)
    {
        ushort count = *(ushort*)((byte*)s + 6);
        int slot = count % 50 - 1;
        if (slot == -1)
        {
            slot = 49;
        }

        *(float*)((byte*)s + 832) = UpdateReduction(s, (ScoringSetting*)*(int*)((byte*)s + 860), *(float*)((byte*)s + 832),
            count, rate, (float*)((byte*)s + 416 + slot * 4));
        *(float*)((byte*)s + 836) = UpdateReduction(s, (ScoringSetting*)*(int*)((byte*)s + 864), *(float*)((byte*)s + 836),
            *(ushort*)((byte*)s + 6), rate, (float*)((byte*)s + 616 + slot * 4));
    }

    /// <summary>
    /// Running mean of penalties: penalty = (1 − EvaluateSetting(value)) × weight and result =
    /// (penalty + (n − 1) × old) / n. With n = 3, old 0.2 and penalty 0.5: (0.5 + 0.4) / 3 = 0.3.
    /// Callers raise n to include the new item first; n = 1 makes the result equal to the penalty.
    /// A null setting or n of 0 returns old unchanged.
    /// </summary>
    internal unsafe static float UpdateReduction(ScoreBase* s, ScoringSetting* pScorer, float oldReduction, ushort itemcount,
        float value)
    {
        if (pScorer == null) return oldReduction;
        if (itemcount == 0) return oldReduction;
        float weight = *(float*)((byte*)pScorer + 4);
        return (float)(((float)((1.0 - EvaluateSetting(pScorer, value)) * weight) +
                        (double)(float)(itemcount - 1) * (double)oldReduction) / (uint)itemcount);
    }

    /// <summary>
    /// Windowed form used by AddLevel and AddRate; oldReductionToReplace is the ring slot for this
    /// item.
    /// </summary>
    internal unsafe static float UpdateReduction(ScoreBase* s, ScoringSetting* pScorer, float oldReduction, ushort itemcount,
        float value, float* oldReductionToReplace)
    {
        if (pScorer == null) return oldReduction;
        if (itemcount == 0) return oldReduction;
        float weight = *(float*)((byte*)pScorer + 4);
        // This penalty is written into the ring slot after averaging, in either branch, so the
        // slot holds it when the item leaves the window 50 items later.
        float reduction = (float)((1.0 - EvaluateSetting(pScorer, value)) * weight);
        float result;
        // With the flag at 848 set and more than 50 items, the mean slides over the last 50 by
        // swapping the leaving penalty for the new one: old 0.2, leaving 0.1, new 0.4 gives (10 −
        // 0.1 + 0.4) / 50 = 0.206. Up to item 50, or without the flag, it is the plain running
        // mean.
        if (*(byte*)((byte*)s + 848) != 0 && itemcount > 50U)
        {
            result = (float)((oldReduction * 50.0 - *oldReductionToReplace + reduction) / 50.0);
        }
        else
        {
            result = (float)(((double)(float)(itemcount - 1) * (double)oldReduction + reduction) / (uint)itemcount);
        }

        *oldReductionToReplace = reduction;
        return result;
    }

    /// <summary>
    /// The getters compare this value at 12 with SessionBased and then report −1 or 0 for a score
    /// with no depth or volume items.
    /// </summary>
    internal unsafe static void SetAlgorithm(ScoreBase* s, AlgorithmEnum* alg)
    {
        *(int*)((byte*)s + 12) = *(int*)alg;
    }

    /// <summary>
    /// Enables the 50-item window in AddLevel and AddRate once more than 50 items exist; set,
    /// release, inflation and the compression extras are unaffected.
    /// </summary>
    internal unsafe static void SetMovingAverage(ScoreBase* s,
        [MarshalAs(UnmanagedType.U1)] bool movingAverageOf50)
    {
        *(bool*)((byte*)s + 848) = movingAverageOf50;
    }

    /// <summary>
    /// Ties return the left pointer.
    /// </summary>
    internal unsafe static int* MaxInt(int* _Left, int* _Right)
    {
        int* result;
        if (*_Left < *_Right)
        {
            result = _Right;
        }
        else
        {
            result = _Left;
        }

        return result;
    }

    /// <summary>
    /// Returns the right pointer only when its value is strictly smaller; ties return the left.
    /// </summary>
    internal unsafe static int* MinInt(int* _Left, int* _Right)
    {
        int* result;
        if (*_Right < *_Left)
        {
            result = _Right;
        }
        else
        {
            result = _Left;
        }

        return result;
    }

    /// <summary>
    /// Error code at 0, score at 4; the pair is 8 bytes, matching the shift by 3 the error-pair
    /// vector uses.
    /// </summary>
    internal unsafe static ErrorValuePair_t* ConstructErrorValuePair(ErrorValuePair_t* s, ErrorTypeEnum error, float score)
    {
        *(int*)s = (int)error;
        *(float*)((byte*)s + 4) = score;
        return s;
    }

    /// <summary>
    /// Default pair: error code 0 and score 0.
    /// </summary>
    internal unsafe static ErrorValuePair_t* ConstructErrorValuePair(ErrorValuePair_t* s)
    {
        *(int*)s = 0;
        *(float*)((byte*)s + 4) = 0.0f;
        return s;
    }

    /// <summary>
    /// The auxiliary container holds only the address of its owner container.
    /// </summary>
    internal unsafe static std._Aux_cont* ConstructAuxContainer(std._Aux_cont* s, std._Container_base_aux* _Pcont)
    {
        *(int*)s = (int)_Pcont;
        return s;
    }

    internal unsafe static std._Container_base_aux* GetAuxContainer(std._Aux_cont* s)
    {
        return (std._Container_base_aux*)*(int*)s;
    }

    /// <summary>
    /// Construction and destruction of this container base have no state to touch.
    /// </summary>
    internal unsafe static std._Container_base_aux* ConstructContainer(std._Container_base_aux* s)
    {
        return s;
    }

    internal unsafe static void DestroyContainer(std._Container_base_aux* s)
    {
    }

    /// <summary>
    /// Compares only the first word of each iterator, the container link, not the element position.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IteratorsEqual(std._Iterator_base_aux* s, std._Iterator_base_aux* _Other)
    {
        return *(int*)s == *(int*)_Other;
    }

    /// <summary>
    /// False for an iterator cleared by InitIterator, true once it is linked to a container.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool HasContainer(std._Iterator_base_aux* s)
    {
        int hasContainer;
        if (*(int*)s == 0)
        {
            hasContainer = 0;
        }
        else
        {
            hasContainer = 1;
        }

        return hasContainer != 0;
    }

    /// <summary>
    /// Placement form: allocates nothing and returns the given address, so the caller supplies the
    /// storage; the size is ignored.
    /// </summary>
    internal unsafe static void* @new(uint size, void* _Where)
    {
        return _Where;
    }

    internal unsafe static void delete(void* s, void* t)
    {
    }

    /// <summary>
    /// The message string sits at 12 of the exception object, and its characters are returned in
    /// place.
    /// </summary>
    internal unsafe static sbyte* LogicErrorWhat(std.logic_error* s)
    {
        return GetStringChars((std.basic_string*)((byte*)s + 12));
    }

    /// <summary>
    /// A 16-byte setting block: shorts at 0 and 2, floats at 4 and 8, and a byte at 12, the one
    /// ApplyQualityGuideline tests before using a block.
    /// </summary>
    internal unsafe static ScoringSettingLower_t* ResetLowerSetting(ScoringSettingLower_t* s)
    {
        *(short*)s = 0;
        *(short*)((byte*)s + 2) = 0;
        *(float*)((byte*)s + 4) = 0.0f;
        *(float*)((byte*)s + 8) = 0.0f;
        *(sbyte*)((byte*)s + 12) = 0;
        return s;
    }

    /// <summary>
    /// Same 16-byte layout as the lower block.
    /// </summary>
    internal unsafe static ScoringSettingUpper_t* ResetUpperSetting(ScoringSettingUpper_t* s)
    {
        *(short*)s = 0;
        *(short*)((byte*)s + 2) = 0;
        *(float*)((byte*)s + 4) = 0.0f;
        *(float*)((byte*)s + 8) = 0.0f;
        *(sbyte*)((byte*)s + 12) = 0;
        return s;
    }

    /// <summary>
    /// Zeroes 32 floats at 0..124 and the byte at 128.
    /// </summary>
    internal unsafe static ScoringSettingBins_t* ResetSettingBins(ScoringSettingBins_t* s)
    {
        *(float*)s = 0.0f;
        *(float*)((byte*)s + 4) = 0.0f;
        *(float*)((byte*)s + 8) = 0.0f;
        *(float*)((byte*)s + 12) = 0.0f;
        *(float*)((byte*)s + 16) = 0.0f;
        *(float*)((byte*)s + 20) = 0.0f;
        *(float*)((byte*)s + 24) = 0.0f;
        *(float*)((byte*)s + 28) = 0.0f;
        *(float*)((byte*)s + 32) = 0.0f;
        *(float*)((byte*)s + 36) = 0.0f;
        *(float*)((byte*)s + 40) = 0.0f;
        *(float*)((byte*)s + 44) = 0.0f;
        *(float*)((byte*)s + 48) = 0.0f;
        *(float*)((byte*)s + 52) = 0.0f;
        *(float*)((byte*)s + 56) = 0.0f;
        *(float*)((byte*)s + 60) = 0.0f;
        *(float*)((byte*)s + 64) = 0.0f;
        *(float*)((byte*)s + 68) = 0.0f;
        *(float*)((byte*)s + 72) = 0.0f;
        *(float*)((byte*)s + 76) = 0.0f;
        *(float*)((byte*)s + 80) = 0.0f;
        *(float*)((byte*)s + 84) = 0.0f;
        *(float*)((byte*)s + 88) = 0.0f;
        *(float*)((byte*)s + 92) = 0.0f;
        *(float*)((byte*)s + 96) = 0.0f;
        *(float*)((byte*)s + 100) = 0.0f;
        *(float*)((byte*)s + 104) = 0.0f;
        *(float*)((byte*)s + 108) = 0.0f;
        *(float*)((byte*)s + 112) = 0.0f;
        *(float*)((byte*)s + 116) = 0.0f;
        *(float*)((byte*)s + 120) = 0.0f;
        *(float*)((byte*)s + 124) = 0.0f;
        *(sbyte*)((byte*)s + 128) = 0;
        return s;
    }

    /// <summary>
    /// Clears the thirteen 16-byte blocks from 0 to 192 and the buffer address at 208. The blocks
    /// read here are depth at 0 and 16, quality at 32 and 48, rate at 64 and 80, release at 96 and
    /// 112, and hand position at 192.
    /// </summary>
    internal unsafe static ScoringCompressionGuideline_t* ResetCompressionGuideline(ScoringCompressionGuideline_t* s)
    {
        *(short*)s = 0;
        *(short*)((byte*)s + 2) = 0;
        *(float*)((byte*)s + 4) = 0.0f;
        *(float*)((byte*)s + 8) = 0.0f;
        *(sbyte*)((byte*)s + 12) = 0;
        *(short*)((byte*)s + 16) = 0;
        *(short*)((byte*)s + 16 + 2) = 0;
        *(float*)((byte*)s + 16 + 4) = 0.0f;
        *(float*)((byte*)s + 16 + 8) = 0.0f;
        *(sbyte*)((byte*)s + 16 + 12) = 0;
        *(short*)((byte*)s + 32) = 0;
        *(short*)((byte*)s + 32 + 2) = 0;
        *(float*)((byte*)s + 32 + 4) = 0.0f;
        *(float*)((byte*)s + 32 + 8) = 0.0f;
        *(sbyte*)((byte*)s + 32 + 12) = 0;
        *(short*)((byte*)s + 48) = 0;
        *(short*)((byte*)s + 48 + 2) = 0;
        *(float*)((byte*)s + 48 + 4) = 0.0f;
        *(float*)((byte*)s + 48 + 8) = 0.0f;
        *(sbyte*)((byte*)s + 48 + 12) = 0;
        *(short*)((byte*)s + 64) = 0;
        *(short*)((byte*)s + 64 + 2) = 0;
        *(float*)((byte*)s + 64 + 4) = 0.0f;
        *(float*)((byte*)s + 64 + 8) = 0.0f;
        *(sbyte*)((byte*)s + 64 + 12) = 0;
        *(short*)((byte*)s + 64 + 16) = 0;
        *(short*)((byte*)s + 64 + 16 + 2) = 0;
        *(float*)((byte*)s + 64 + 16 + 4) = 0.0f;
        *(float*)((byte*)s + 64 + 16 + 8) = 0.0f;
        *(sbyte*)((byte*)s + 64 + 16 + 12) = 0;
        *(short*)((byte*)s + 96) = 0;
        *(short*)((byte*)s + 96 + 2) = 0;
        *(float*)((byte*)s + 96 + 4) = 0.0f;
        *(float*)((byte*)s + 96 + 8) = 0.0f;
        *(sbyte*)((byte*)s + 96 + 12) = 0;
        *(short*)((byte*)s + 96 + 16) = 0;
        *(short*)((byte*)s + 96 + 16 + 2) = 0;
        *(float*)((byte*)s + 96 + 16 + 4) = 0.0f;
        *(float*)((byte*)s + 96 + 16 + 8) = 0.0f;
        *(sbyte*)((byte*)s + 96 + 16 + 12) = 0;
        *(short*)((byte*)s + 128) = 0;
        *(short*)((byte*)s + 128 + 2) = 0;
        *(float*)((byte*)s + 128 + 4) = 0.0f;
        *(float*)((byte*)s + 128 + 8) = 0.0f;
        *(sbyte*)((byte*)s + 128 + 12) = 0;
        *(short*)((byte*)s + 144) = 0;
        *(short*)((byte*)s + 144 + 2) = 0;
        *(float*)((byte*)s + 144 + 4) = 0.0f;
        *(float*)((byte*)s + 144 + 8) = 0.0f;
        *(sbyte*)((byte*)s + 144 + 12) = 0;
        *(short*)((byte*)s + 160) = 0;
        *(short*)((byte*)s + 160 + 2) = 0;
        *(float*)((byte*)s + 160 + 4) = 0.0f;
        *(float*)((byte*)s + 160 + 8) = 0.0f;
        *(sbyte*)((byte*)s + 160 + 12) = 0;
        *(short*)((byte*)s + 160 + 16) = 0;
        *(short*)((byte*)s + 160 + 16 + 2) = 0;
        *(float*)((byte*)s + 160 + 16 + 4) = 0.0f;
        *(float*)((byte*)s + 160 + 16 + 8) = 0.0f;
        *(sbyte*)((byte*)s + 160 + 16 + 12) = 0;
        *(short*)((byte*)s + 192) = 0;
        *(short*)((byte*)s + 192 + 2) = 0;
        *(float*)((byte*)s + 192 + 4) = 0.0f;
        *(float*)((byte*)s + 192 + 8) = 0.0f;
        *(sbyte*)((byte*)s + 192 + 12) = 0;
        *(int*)((byte*)s + 208) = 0;
        return s;
    }

    /// <summary>
    /// Frees the buffer whose address is stored at 208, the word ResetCompressionGuideline sets to
    /// 0.
    /// </summary>
    internal unsafe static void DestroyCompressionGuideline(ScoringCompressionGuideline_t* s)
    {
        delete((void*)*(int*)((byte*)s + 208));
    }

    /// <summary>
    /// Lower half at 0 and upper half at 16, the layout ApplyDepthSettings and the other
    /// Apply*Settings methods expect.
    /// </summary>
    internal unsafe static ScoringSettingFull_t* ResetFullSetting(ScoringSettingFull_t* s)
    {
        *(short*)s = 0;
        *(short*)((byte*)s + 2) = 0;
        *(float*)((byte*)s + 4) = 0.0f;
        *(float*)((byte*)s + 8) = 0.0f;
        *(sbyte*)((byte*)s + 12) = 0;
        *(short*)((byte*)s + 16) = 0;
        *(short*)((byte*)s + 16 + 2) = 0;
        *(float*)((byte*)s + 16 + 4) = 0.0f;
        *(float*)((byte*)s + 16 + 8) = 0.0f;
        *(sbyte*)((byte*)s + 16 + 12) = 0;
        return s;
    }

    /// <summary>
    /// Ten blocks: volume at 0 and 16, rate at 32 and 48, a pair at 64 and 80, release at 96 and
    /// 112, and inflation at 128 and 144.
    /// </summary>
    internal unsafe static ScoringVentilationGuideline_t* ResetVentilationGuideline(ScoringVentilationGuideline_t* s)
    {
        *(short*)s = 0;
        *(short*)((byte*)s + 2) = 0;
        *(float*)((byte*)s + 4) = 0.0f;
        *(float*)((byte*)s + 8) = 0.0f;
        *(sbyte*)((byte*)s + 12) = 0;
        *(short*)((byte*)s + 16) = 0;
        *(short*)((byte*)s + 16 + 2) = 0;
        *(float*)((byte*)s + 16 + 4) = 0.0f;
        *(float*)((byte*)s + 16 + 8) = 0.0f;
        *(sbyte*)((byte*)s + 16 + 12) = 0;
        *(short*)((byte*)s + 32) = 0;
        *(short*)((byte*)s + 32 + 2) = 0;
        *(float*)((byte*)s + 32 + 4) = 0.0f;
        *(float*)((byte*)s + 32 + 8) = 0.0f;
        *(sbyte*)((byte*)s + 32 + 12) = 0;
        *(short*)((byte*)s + 32 + 16) = 0;
        *(short*)((byte*)s + 32 + 16 + 2) = 0;
        *(float*)((byte*)s + 32 + 16 + 4) = 0.0f;
        *(float*)((byte*)s + 32 + 16 + 8) = 0.0f;
        *(sbyte*)((byte*)s + 32 + 16 + 12) = 0;
        *(short*)((byte*)s + 64) = 0;
        *(short*)((byte*)s + 64 + 2) = 0;
        *(float*)((byte*)s + 64 + 4) = 0.0f;
        *(float*)((byte*)s + 64 + 8) = 0.0f;
        *(sbyte*)((byte*)s + 64 + 12) = 0;
        *(short*)((byte*)s + 64 + 16) = 0;
        *(short*)((byte*)s + 64 + 16 + 2) = 0;
        *(float*)((byte*)s + 64 + 16 + 4) = 0.0f;
        *(float*)((byte*)s + 64 + 16 + 8) = 0.0f;
        *(sbyte*)((byte*)s + 64 + 16 + 12) = 0;
        *(short*)((byte*)s + 96) = 0;
        *(short*)((byte*)s + 96 + 2) = 0;
        *(float*)((byte*)s + 96 + 4) = 0.0f;
        *(float*)((byte*)s + 96 + 8) = 0.0f;
        *(sbyte*)((byte*)s + 96 + 12) = 0;
        *(short*)((byte*)s + 96 + 16) = 0;
        *(short*)((byte*)s + 96 + 16 + 2) = 0;
        *(float*)((byte*)s + 96 + 16 + 4) = 0.0f;
        *(float*)((byte*)s + 96 + 16 + 8) = 0.0f;
        *(sbyte*)((byte*)s + 96 + 16 + 12) = 0;
        *(short*)((byte*)s + 128) = 0;
        *(short*)((byte*)s + 128 + 2) = 0;
        *(float*)((byte*)s + 128 + 4) = 0.0f;
        *(float*)((byte*)s + 128 + 8) = 0.0f;
        *(sbyte*)((byte*)s + 128 + 12) = 0;
        *(short*)((byte*)s + 128 + 16) = 0;
        *(short*)((byte*)s + 128 + 16 + 2) = 0;
        *(float*)((byte*)s + 128 + 16 + 4) = 0.0f;
        *(float*)((byte*)s + 128 + 16 + 8) = 0.0f;
        *(sbyte*)((byte*)s + 128 + 16 + 12) = 0;
        return s;
    }

    /// <summary>
    /// Base reduction percentages are the stored average times 100 with no session check: 0.125
    /// reads 12.5.
    /// </summary>
    internal unsafe static float GetDepthLowerReductionPercent(ScoreBase* s)
    {
        return (float)(*(float*)((byte*)s + 824) * 100.0);
    }

    internal unsafe static float GetDepthUpperReductionPercent(ScoreBase* s)
    {
        return (float)(*(float*)((byte*)s + 828) * 100.0);
    }

    internal unsafe static float GetRateLowerReductionPercent(ScoreBase* s)
    {
        return (float)(*(float*)((byte*)s + 832) * 100.0);
    }

    internal unsafe static float GetRateUpperReductionPercent(ScoreBase* s)
    {
        return (float)(*(float*)((byte*)s + 836) * 100.0);
    }

    internal unsafe static float GetSetLowerReductionPercent(ScoreBase* s)
    {
        return (float)(*(float*)((byte*)s + 816) * 100.0);
    }

    internal unsafe static float GetSetUpperReductionPercent(ScoreBase* s)
    {
        return (float)(*(float*)((byte*)s + 820) * 100.0);
    }

    /// <summary>
    /// The count is an unsigned 16-bit value; adding 1 to 65535 stores 0 through the short cast,
    /// which getters then treat as no items.
    /// </summary>
    internal unsafe static void IncrementDepthCount(ScoreBase* s)
    {
        *(short*)((byte*)s + 4) = (short)(*(ushort*)((byte*)s + 4) + 1);
    }

    internal unsafe static void IncrementRateCount(ScoreBase* s)
    {
        *(short*)((byte*)s + 6) = (short)(*(ushort*)((byte*)s + 6) + 1);
    }

    /// <summary>
    /// Widened from unsigned 16 bits, so the result is never negative.
    /// </summary>
    internal unsafe static int GetDepthCount(ScoreBase* s)
    {
        return *(ushort*)((byte*)s + 4);
    }

    internal unsafe static void IncrementReleaseCount(ScoreBase* s)
    {
        *(short*)((byte*)s + 8) = (short)(*(ushort*)((byte*)s + 8) + 1);
    }

    internal unsafe static void IncrementSetCount(ScoreBase* s)
    {
        *(short*)((byte*)s + 10) = (short)(*(ushort*)((byte*)s + 10) + 1);
    }

    /// <summary>
    /// Returns the address, so a caller can read or change the algorithm in place.
    /// </summary>
    internal unsafe static AlgorithmEnum* GetAlgorithm(ScoreBase* s)
    {
        return (AlgorithmEnum*)((byte*)s + 12);
    }

    /// <summary>
    /// Adds a session check to the base getter: a session-based run with no depth items gives −1
    /// rather than 0, reporting the metric as absent.
    /// </summary>
    internal unsafe static float GetCompressionDepthLowerScore(CompressionScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 4) == 0) return -1f;
        if (*(int*)((byte*)s + 852) != 0)
        {
            if (*(ushort*)((byte*)s + 4) == 0) return 0f;
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 824)) * factor);
        }

        return -1f;
    }

    /// <summary>
    /// Same session check, then the upper depth rule with the setting at 856 and the reduction at
    /// 828.
    /// </summary>
    internal unsafe static float GetCompressionDepthUpperScore(CompressionScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 4) == 0) return -1f;
        if (*(int*)((byte*)s + 856) != 0)
        {
            if (*(ushort*)((byte*)s + 4) == 0) return 0f;
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 828)) * factor);
        }

        return -1f;
    }

    /// <summary>
    /// No session check; the rate getters rely on the rate count at 6 instead.
    /// </summary>
    internal unsafe static float GetCompressionRateLowerScore(CompressionScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 860) != 0 && *(ushort*)((byte*)s + 6) != 0)
        {
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 832)) * factor);
        }

        return -1f;
    }

    internal unsafe static float GetCompressionRateUpperScore(CompressionScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 864) != 0 && *(ushort*)((byte*)s + 6) != 0)
        {
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 836)) * factor);
        }

        return -1f;
    }

    /// <summary>
    /// After the session check, the flow fraction uses the flag at 913 instead of a count: 0 when a
    /// setting exists but no fraction was added.
    /// </summary>
    internal unsafe static float GetFlowFractionScore(CompressionScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 4) == 0) return -1f;
        if (*(int*)((byte*)s + 924) != 0)
        {
            if (*(byte*)((byte*)s + 913) == 0) return 0f;
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 884)) * factor);
        }

        return -1f;
    }

    /// <summary>
    /// Only the setting at 928 decides; with a setting and nothing added the reduction is 0, so the
    /// score is full.
    /// </summary>
    internal unsafe static float GetTransitionScore(CompressionScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 928) != 0)
        {
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 900)) * factor);
        }

        return -1f;
    }

    /// <summary>
    /// As GetSetLowerScore, with the session check first.
    /// </summary>
    internal unsafe static float GetCompressionSetLowerScore(CompressionScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 4) == 0) return -1f;
        if (*(int*)((byte*)s + 876) != 0)
        {
            if (*(ushort*)((byte*)s + 10) == 0) return -1f;
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 816)) * factor);
        }

        return -1f;
    }

    internal unsafe static float GetCompressionSetUpperScore(CompressionScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 4) == 0) return -1f;
        if (*(int*)((byte*)s + 880) != 0)
        {
            if (*(ushort*)((byte*)s + 10) == 0) return -1f;
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 820)) * factor);
        }

        return -1f;
    }

    /// <summary>
    /// No session check; −1 with no setting, 0 with no releases, else 1 − reduction at 840.
    /// </summary>
    internal unsafe static float GetCompressionReleaseLowerScore(CompressionScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 868) != 0)
        {
            if (*(ushort*)((byte*)s + 8) == 0) return 0f;
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 840)) * factor);
        }

        return -1f;
    }

    internal unsafe static float GetCompressionReleaseUpperScore(CompressionScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 872) != 0)
        {
            if (*(ushort*)((byte*)s + 8) == 0) return 0f;
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 844)) * factor);
        }

        return -1f;
    }

    /// <summary>
    /// Reduction percentages give 0, not −1, for a session-based run with no depth items; the set
    /// versions further on have no such check.
    /// </summary>
    internal unsafe static float GetQualityReductionPercent(CompressionScore* s)
    {
        if (*(int*)((byte*)s + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 4) == 0) return 0f;
        return (float)(*(float*)((byte*)s + 892) * 100.0);
    }

    internal unsafe static float GetCompressionDepthLowerReductionPercent(CompressionScore* s)
    {
        if (*(int*)((byte*)s + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 4) == 0) return 0f;
        return (float)(*(float*)((byte*)s + 824) * 100.0);
    }

    internal unsafe static float GetCompressionDepthUpperReductionPercent(CompressionScore* s)
    {
        if (*(int*)((byte*)s + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 4) == 0) return 0f;
        return (float)(*(float*)((byte*)s + 828) * 100.0);
    }

    internal unsafe static float GetCompressionRateLowerReductionPercent(CompressionScore* s)
    {
        if (*(int*)((byte*)s + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 4) == 0) return 0f;
        return (float)(*(float*)((byte*)s + 832) * 100.0);
    }

    internal unsafe static float GetCompressionRateUpperReductionPercent(CompressionScore* s)
    {
        if (*(int*)((byte*)s + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 4) == 0) return 0f;
        return (float)(*(float*)((byte*)s + 836) * 100.0);
    }

    internal unsafe static float GetHandPositionReductionPercent(CompressionScore* s)
    {
        if (*(int*)((byte*)s + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 4) == 0) return 0f;
        return (float)(*(float*)((byte*)s + 896) * 100.0);
    }

    internal unsafe static float GetFlowFractionReductionPercent(CompressionScore* s)
    {
        if (*(int*)((byte*)s + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 4) == 0) return 0f;
        return (float)(*(float*)((byte*)s + 884) * 100.0);
    }

    /// <summary>
    /// No session check here, unlike the other compression reduction percentages.
    /// </summary>
    internal unsafe static float GetCompressionSetLowerReductionPercent(CompressionScore* s)
    {
        return (float)(*(float*)((byte*)s + 816) * 100.0);
    }

    internal unsafe static float GetCompressionSetUpperReductionPercent(CompressionScore* s)
    {
        return (float)(*(float*)((byte*)s + 820) * 100.0);
    }

    /// <summary>
    /// The byte at 912 holds 0 or 1, so this tells whether any set was recorded, not how many.
    /// </summary>
    internal unsafe static float GetSetsRecorded(CompressionScore* s)
    {
        return *(byte*)((byte*)s + 912);
    }

    internal unsafe static void IncrementCompressionDepthCount(CompressionScore* s)
    {
        *(short*)((byte*)s + 4) = (short)(*(ushort*)((byte*)s + 4) + 1);
    }

    internal unsafe static void IncrementCompressionRateCount(CompressionScore* s)
    {
        *(short*)((byte*)s + 6) = (short)(*(ushort*)((byte*)s + 6) + 1);
    }

    /// <summary>
    /// Feeds the count-based percentage in UpdateHandPosition.
    /// </summary>
    internal unsafe static void IncrementWrongHandCount(CompressionScore* s)
    {
        *(short*)((byte*)s + 904) = (short)(*(ushort*)((byte*)s + 904) + 1);
    }

    /// <summary>
    /// A value above −1 replaces the count-based percentage in UpdateHandPosition, which then
    /// scores it as given.
    /// </summary>
    internal unsafe static void SetWrongHandPercentage(CompressionScore* s, float wrongHandPositionPercentage)
    {
        *(float*)((byte*)s + 908) = wrongHandPositionPercentage;
    }

    internal unsafe static void IncrementCompressionReleaseCount(CompressionScore* s)
    {
        *(short*)((byte*)s + 8) = (short)(*(ushort*)((byte*)s + 8) + 1);
    }

    internal unsafe static void IncrementCompressionSetCount(CompressionScore* s)
    {
        *(short*)((byte*)s + 10) = (short)(*(ushort*)((byte*)s + 10) + 1);
    }

    /// <summary>
    /// Ventilation uses the base level slots for volume: count at 4, setting at 852, reduction at
    /// 824, with the same session check as compression depth.
    /// </summary>
    internal unsafe static float GetVolumeLowerScore(VentilationScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if ((int)AlgorithmEnum.SessionBased == *(int*)((byte*)s + 12) && *(ushort*)((byte*)s + 4) == 0) return -1f;
        if (*(int*)((byte*)s + 852) != 0)
        {
            if (*(ushort*)((byte*)s + 4) == 0) return 0f;
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 824)) * factor);
        }

        return -1f;
    }

    internal unsafe static float GetVolumeUpperScore(VentilationScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if ((int)AlgorithmEnum.SessionBased == *(int*)((byte*)s + 12) && *(ushort*)((byte*)s + 4) == 0) return -1f;
        if (*(int*)((byte*)s + 856) != 0)
        {
            if (*(ushort*)((byte*)s + 4) == 0) return 0f;
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 828)) * factor);
        }

        return -1f;
    }

    /// <summary>
    /// Same rate rule as the base: −1 unless a setting exists and at least one rate was counted.
    /// </summary>
    internal unsafe static float GetVentilationRateLowerScore(VentilationScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 860) != 0 && *(ushort*)((byte*)s + 6) != 0)
        {
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 832)) * factor);
        }

        return -1f;
    }

    internal unsafe static float GetVentilationRateUpperScore(VentilationScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 864) != 0 && *(ushort*)((byte*)s + 6) != 0)
        {
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 836)) * factor);
        }

        return -1f;
    }

    /// <summary>
    /// −1 with no setting at 876 or with no sets counted; no session check.
    /// </summary>
    internal unsafe static float GetVentilationSetLowerScore(VentilationScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 876) != 0)
        {
            if (*(ushort*)((byte*)s + 10) == 0) return -1f;
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 816)) * factor);
        }

        return -1f;
    }

    internal unsafe static float GetVentilationSetUpperScore(VentilationScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 880) != 0)
        {
            if (*(ushort*)((byte*)s + 10) == 0) return -1f;
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 820)) * factor);
        }

        return -1f;
    }

    /// <summary>
    /// −1 for a session-based run with no volume items or when no setting is at 896; 0 when the
    /// inflation count at 900 is 0; otherwise 1 − reduction at 888.
    /// </summary>
    internal unsafe static float GetInflationLowerScore(VentilationScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if ((int)AlgorithmEnum.SessionBased == *(int*)((byte*)s + 12) && *(ushort*)((byte*)s + 4) == 0 ||
            *(int*)((byte*)s + 896) == 0) return -1f;
        if (*(ushort*)((byte*)s + 900) == 0) return 0f;
        float factor;
        if (asPercentage)
        {
            factor = 100f;
        }
        else
        {
            factor = 1f;
        }

        return (float)((1.0 - *(float*)((byte*)s + 888)) * factor);
    }

    /// <summary>
    /// Same checks, scored from the reduction at 884.
    /// </summary>
    internal unsafe static float GetInflationUpperScore(VentilationScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if ((int)AlgorithmEnum.SessionBased == *(int*)((byte*)s + 12) && *(ushort*)((byte*)s + 4) == 0 ||
            *(int*)((byte*)s + 896) == 0) return -1f;
        if (*(ushort*)((byte*)s + 900) == 0) return 0f;
        float factor;
        if (asPercentage)
        {
            factor = 100f;
        }
        else
        {
            factor = 1f;
        }

        return (float)((1.0 - *(float*)((byte*)s + 884)) * factor);
    }

    /// <summary>
    /// −1 with no setting, 0 with no releases, else 1 − reduction at 840; no session check.
    /// </summary>
    internal unsafe static float GetVentilationReleaseLowerScore(VentilationScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 868) != 0)
        {
            if (*(ushort*)((byte*)s + 8) == 0) return 0f;
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 840)) * factor);
        }

        return -1f;
    }

    internal unsafe static float GetVentilationReleaseUpperScore(VentilationScore* s,
        [MarshalAs(UnmanagedType.U1)] bool asPercentage)
    {
        if (*(int*)((byte*)s + 872) != 0)
        {
            if (*(ushort*)((byte*)s + 8) == 0) return 0f;
            float factor;
            if (asPercentage)
            {
                factor = 100f;
            }
            else
            {
                factor = 1f;
            }

            return (float)((1.0 - *(float*)((byte*)s + 844)) * factor);
        }

        return -1f;
    }

    /// <summary>
    /// Ventilation reduction percentages are the stored value times 100, with no session check.
    /// </summary>
    internal unsafe static float GetVolumeLowerReductionPercent(VentilationScore* s)
    {
        return (float)(*(float*)((byte*)s + 824) * 100.0);
    }

    internal unsafe static float GetVolumeUpperReductionPercent(VentilationScore* s)
    {
        return (float)(*(float*)((byte*)s + 828) * 100.0);
    }

    internal unsafe static float GetVentilationRateLowerReductionPercent(VentilationScore* s)
    {
        return (float)(*(float*)((byte*)s + 832) * 100.0);
    }

    internal unsafe static float GetVentilationRateUpperReductionPercent(VentilationScore* s)
    {
        return (float)(*(float*)((byte*)s + 836) * 100.0);
    }

    internal unsafe static float GetVentilationSetLowerReductionPercent(VentilationScore* s)
    {
        return (float)(*(float*)((byte*)s + 816) * 100.0);
    }

    internal unsafe static float GetVentilationSetUpperReductionPercent(VentilationScore* s)
    {
        return (float)(*(float*)((byte*)s + 820) * 100.0);
    }

    internal unsafe static float GetInflationLowerReductionPercent(VentilationScore* s)
    {
        return (float)(*(float*)((byte*)s + 888) * 100.0);
    }

    internal unsafe static float GetInflationUpperReductionPercent(VentilationScore* s)
    {
        return (float)(*(float*)((byte*)s + 884) * 100.0);
    }

    /// <summary>
    /// Same 16-bit wrap to 0 as the compression counts.
    /// </summary>
    internal unsafe static void IncrementVolumeCount(VentilationScore* s)
    {
        *(short*)((byte*)s + 4) = (short)(*(ushort*)((byte*)s + 4) + 1);
    }

    internal unsafe static void IncrementVentilationRateCount(VentilationScore* s)
    {
        *(short*)((byte*)s + 6) = (short)(*(ushort*)((byte*)s + 6) + 1);
    }

    internal unsafe static void IncrementVentilationReleaseCount(VentilationScore* s)
    {
        *(short*)((byte*)s + 8) = (short)(*(ushort*)((byte*)s + 8) + 1);
    }

    internal unsafe static void IncrementVentilationSetCount(VentilationScore* s)
    {
        *(short*)((byte*)s + 10) = (short)(*(ushort*)((byte*)s + 10) + 1);
    }

    /// <summary>
    /// This count is the divisor AddInflationTime uses for both inflation reductions.
    /// </summary>
    internal unsafe static void IncrementInflationCount(VentilationScore* s)
    {
        *(short*)((byte*)s + 900) = (short)(*(ushort*)((byte*)s + 900) + 1);
    }

    /// <summary>
    /// Returns 1 or 0 as a float. The session counts as compression-only when the compression
    /// score's algorithm at 104 is session-based, there are no volume items (1236), at least one
    /// depth item (96), and either the manager byte at 7 is set or no compression set was recorded
    /// (1004).
    /// </summary>
    internal unsafe static float IsCompressionOnlySession(ScoringManager* s)
    {
        if (*(int*)((byte*)s + 104) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 1236) == 0 &&
            *(ushort*)((byte*)s + 96) > 0U)
        {
            if (*(byte*)((byte*)s + 7) != 0 || *(byte*)((byte*)s + 1004) == 0)
            {
                return 1f;
            }
        }

        return 0f;
    }

    /// <summary>
    /// 1 when session-based with no depth items and at least one volume item, else 0.
    /// </summary>
    internal unsafe static float IsVentilationOnlySession(ScoringManager* s)
    {
        int ventilationOnly;
        if (*(int*)((byte*)s + 104) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 96) == 0 &&
            *(ushort*)((byte*)s + 1236) > 0U)
        {
            ventilationOnly = 1;
        }
        else
        {
            ventilationOnly = 0;
        }

        return ventilationOnly;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsSupported()
    {
        return true;
    }

    /// <summary>
    /// Frees the buffer at 208, as DestroyCompressionGuideline does.
    /// </summary>
    internal unsafe static void DestroyGuideline(ScoringGuideline_t* s)
    {
        delete((void*)*(int*)((byte*)s + 208));
    }

    /// <summary>
    /// Event layout: depth at 0, rate at 8, release byte at 14, wrong-hand byte at 15. Each count
    /// is raised before its scorer runs because the scorers use it as the divisor and ring
    /// position. A negative rate, −1 after ResetCompressionEvent, means none was measured and
    /// leaves the rate count unchanged.
    /// </summary>
    internal unsafe static void AddCompressionEvent(ScoringManager* s, CompressionEvent_t* ce)
    {
        CompressionScore* compression = (CompressionScore*)((byte*)s + 92);
        *(short*)((byte*)compression + 4) = (short)(*(ushort*)((byte*)compression + 4) + 1);
        AddCompressionDepth(compression, *(float*)ce);
        // The whole event is passed by value to the quality scorer.
        AddCompressionQuality(compression, *ce);
        if (*(float*)((byte*)ce + 8) >= 0f)
        {
            *(short*)((byte*)compression + 6) = (short)(*(ushort*)((byte*)compression + 6) + 1);
            AddCompressionRate(compression, *(float*)((byte*)ce + 8));
        }

        if (*(byte*)((byte*)ce + 15) != 0)
        {
            *(short*)((byte*)compression + 904) = (short)(*(ushort*)((byte*)compression + 904) + 1);
        }

        // Runs for every event, after the wrong-hand count, so the derived percentage reflects
        // both the new depth count and this event's flag.
        UpdateHandPosition(compression);
        // Without the release byte the release count and its scores stay as they are.
        if (*(byte*)((byte*)ce + 14) == 0) return;
        *(short*)((byte*)compression + 8) = (short)(*(ushort*)((byte*)compression + 8) + 1);
        UpdateCompressionRelease(compression);
    }

    /// <summary>
    /// The set count rises first so the running mean divides by the new total.
    /// </summary>
    internal unsafe static void AddCompressionSet(ScoringManager* s, float numPerSet)
    {
        CompressionScore* compression = (CompressionScore*)((byte*)s + 92);
        *(short*)((byte*)compression + 10) = (short)(*(ushort*)((byte*)compression + 10) + 1);
        AddCompressionsPerSet(compression, numPerSet);
    }

    internal unsafe static void SetFlowFraction(ScoringManager* s, float flowFractionPercentage)
    {
        AddFlowFraction((CompressionScore*)((byte*)s + 92), flowFractionPercentage);
    }

    internal unsafe static void SetTransitionFraction(ScoringManager* s, float transitionFraction)
    {
        AddTransitionFraction((CompressionScore*)((byte*)s + 92), transitionFraction);
    }

    /// <summary>
    /// Offset 1000 is the compression score's explicit percentage (92 + 908). It receives the
    /// correct-hand share, so 10% wrong stores 90, which UpdateHandPosition scores straight away.
    /// </summary>
    internal unsafe static void SetWrongHandPosition(ScoringManager* s, float wrongHandPositionPercentage)
    {
        *(float*)((byte*)s + 1000) = (float)(100.0 - wrongHandPositionPercentage);
        UpdateHandPosition((CompressionScore*)((byte*)s + 92));
    }

    /// <summary>
    /// The ventilation score lives at 1232. The byte at 8 of the event chooses between the two
    /// branches. In the first, the release count rises and a release is scored. Inflation time is
    /// scored only when the manager byte at 6 is set, and the volume, with its count, only when
    /// the byte at 8 is set.
    /// </summary>
    internal unsafe static void AddVentilationEvent(ScoringManager* s, VentilationEvent_t* ve)
    {
        VentilationScore* ventilation = (VentilationScore*)((byte*)s + 1232);
        if (*(byte*)((byte*)ve + 8) != 0)
        {
            *(short*)((byte*)ventilation + 8) = (short)(*(ushort*)((byte*)ventilation + 8) + 1);
            AddVentilationRelease(ventilation);
            if (*(byte*)((byte*)s + 6) != 0)
            {
                *(short*)((byte*)ventilation + 900) = (short)(*(ushort*)((byte*)ventilation + 900) + 1);
                // Inflation time is the short at 6 of the event; the count at 900 is raised first
                // because AddInflationTime divides by it.
                AddInflationTime(ventilation, *(short*)((byte*)ve + 6));
            }

            if (*(byte*)((byte*)s + 8) != 0)
            {
                *(short*)((byte*)ventilation + 4) = (short)(*(ushort*)((byte*)ventilation + 4) + 1);
                AddVolume(ventilation, (short)*(ushort*)((byte*)ve + 4));
            }
        }
        else
        {
            *(short*)((byte*)ventilation + 4) = (short)(*(ushort*)((byte*)ventilation + 4) + 1);
            AddVolume(ventilation, (short)*(ushort*)((byte*)ve + 4));
            // In this branch a negative rate at 0 means none was measured; ResetVentilationEvent
            // sets it to −1.
            if (*(float*)ve >= 0f)
            {
                *(short*)((byte*)ventilation + 6) = (short)(*(ushort*)((byte*)ventilation + 6) + 1);
                AddVentilationRate(ventilation, *(float*)ve);
            }

            if (*(byte*)((byte*)s + 5) == 0) return;
            *(short*)((byte*)ventilation + 900) = (short)(*(ushort*)((byte*)ventilation + 900) + 1);
            AddInflationTime(ventilation, *(short*)((byte*)ve + 6));
        }
    }

    /// <summary>
    /// Set count first, then the running mean, as for compressions.
    /// </summary>
    internal unsafe static void AddVentilationSet(ScoringManager* s, float numPerSet)
    {
        VentilationScore* ventilation = (VentilationScore*)((byte*)s + 1232);
        *(short*)((byte*)ventilation + 10) = (short)(*(ushort*)((byte*)ventilation + 10) + 1);
        AddVentilationsPerSet(ventilation, numPerSet);
    }

    /// <summary>
    /// In a compression-only session the flow fraction is rescored under the guidelines
    /// ApplyCompressionOnlyGuidelines installs, and the regular ones are put back afterwards; in
    /// any other session it is rescored under the current setting at 924.
    /// </summary>
    internal unsafe static void RefreshFlowFraction(ScoringManager* s)
    {
        if (*(int*)((byte*)s + 104) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 1236) == 0 &&
            *(ushort*)((byte*)s + 96) > 0U)
        {
            if (*(byte*)((byte*)s + 7) != 0 || *(byte*)((byte*)s + 1004) == 0)
            {
                // The weighting at 0 is read before ApplyCompressionOnlyGuidelines runs because
                // RestoreGuidelines writes it back afterward. The flow fraction is re-scored between
                // the two, while the compression-only guidelines are in effect.
                float oldWeighting = *(float*)s;
                ApplyCompressionOnlyGuidelines(s);
                RecalculateFlowFraction((CompressionScore*)((byte*)s + 92));
                RestoreGuidelines(s, oldWeighting);
                return;
            }
        }

        RecalculateFlowFraction((CompressionScore*)((byte*)s + 92));
    }

    /// <summary>
    /// Re-applies the guideline blocks held at 12 and 28 to the compression score and the block at
    /// 60 to the ventilation score, and puts back the weighting. It must run after any
    /// recalculation that relies on the state ApplyCompressionOnlyGuidelines leaves.
    /// </summary>
    internal unsafe static void RestoreGuidelines(ScoringManager* s, float old_weighting)
    {
        CompressionScore* compression = (CompressionScore*)((byte*)s + 92);
        // The block at 12 is passed by value as the flow-fraction setting and the full block at 28
        // covers both compression set settings.
        ApplyFlowFractionSetting(compression, *(ScoringSettingLower_t*)((byte*)s + 12));
        ApplyCompressionSetSettings(compression, *(ScoringSettingFull_t*)((byte*)s + 28));
        *(float*)s = old_weighting;
        ApplyVentilationSetSettings((VentilationScore*)((byte*)s + 1232), *(ScoringSettingFull_t*)((byte*)s + 60));
    }

    /// <summary>
    /// −1 in a ventilation-only session without touching any score. Otherwise the flow fraction is
    /// rescored first, so the value follows the guidelines for this kind of session; it is −1 for a
    /// session-based run with no depth items or with no flow setting, and 0 when no fraction was
    /// added.
    /// </summary>
    internal unsafe static float GetFlowFractionResult(ScoringManager* s)
    {
        float result;
        int ventilationOnly;
        if (*(int*)((byte*)s + 104) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 96) == 0 &&
            *(ushort*)((byte*)s + 1236) > 0U)
        {
            ventilationOnly = 1;
        }
        else
        {
            ventilationOnly = 0;
        }

        if (ventilationOnly != 0)
        {
            result = -1f;
        }
        else
        {
            RefreshFlowFraction(s);
            if (*(int*)((byte*)s + 92 + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 92 + 4) == 0)
            {
                result = -1f;
            }
            else if (*(int*)((byte*)s + 92 + 924) != 0)
            {
                if (*(byte*)((byte*)s + 92 + 913) != 0)
                {
                    result = (float)((1.0 - *(float*)((byte*)s + 92 + 884)) * 100.0);
                }
                else
                {
                    result = 0f;
                }
            }
            else
            {
                result = -1f;
            }
        }

        // Without the rounding byte at 4 the value is returned unrounded.
        if (*(byte*)((byte*)s + 4) == 0) return result;
        // Under the rounding flag, a result just under 100 shows as 99 whatever the value
        // GetCompressionOverallRaw returns.
        if (result > 99f && result < 100.0) return 99f;
        // Half away from zero: 42.5 gives 43, and −1 stays −1 because ceil(−1.5) is −1, so the
        // absent marker survives rounding.
        float rounded;
        if (result < 0f)
        {
            rounded = (float)ceil(result - 0.5);
        }
        else
        {
            rounded = (float)Math.Floor(result + 0.5);
        }

        return rounded;
    }

    /// <summary>
    /// −1 without a transition setting. With rounding on it uses the same 99 cap and
    /// half-away-from-zero rounding as GetFlowFractionResult, with no adjustment for exact halves.
    /// </summary>
    internal unsafe static float GetTransitionResult(ScoringManager* s)
    {
        float result;
        if (*(int*)((byte*)s + 92 + 928) != 0)
        {
            result = (float)((1.0 - *(float*)((byte*)s + 92 + 900)) * 100.0);
        }
        else
        {
            result = -1f;
        }

        if (*(byte*)((byte*)s + 4) == 0) return result;
        if (result > 99f && result < 100.0) return 99f;
        float rounded;
        if (result < 0f)
        {
            rounded = (float)ceil(result - 0.5);
        }
        else
        {
            rounded = (float)Math.Floor(result + 0.5);
        }

        return rounded;
    }

    /// <summary>
    /// With rounding on, a flow reduction between 0 and 1 percent reads 1 whatever the overall
    /// total, unlike RoundCompressionReduction, and other values round half away from zero. A
    /// session-based run with no depth items gives 0 in both modes.
    /// </summary>
    internal unsafe static float GetFlowFractionPercent(ScoringManager* s)
    {
        if (*(byte*)((byte*)s + 4) != 0)
        {
            float value;
            if (*(int*)((byte*)s + 92 + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 92 + 4) == 0)
            {
                value = 0f;
            }
            else
            {
                value = (float)(*(float*)((byte*)s + 92 + 884) * 100.0);
                if (value > 0f && value < 1f) return 1f;
                if (value < 0f) return (float)ceil(value - 0.5);
            }

            return (float)Math.Floor(value + 0.5);
        }

        if (*(int*)((byte*)s + 92 + 12) == (int)AlgorithmEnum.SessionBased &&
            *(ushort*)((byte*)s + 92 + 4) == 0) return 0f;
        return (float)(*(float*)((byte*)s + 92 + 884) * 100.0);
    }

    /// <summary>
    /// Manager reduction percentages give 0 for a session-based run with no depth items, then pass
    /// through RoundCompressionReduction.
    /// </summary>
    internal unsafe static float GetDepthLowerPercent(ScoringManager* s)
    {
        float value;
        if (*(int*)((byte*)s + 92 + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 92 + 4) == 0)
        {
            value = 0f;
        }
        else
        {
            value = (float)(*(float*)((byte*)s + 92 + 824) * 100.0);
        }

        return RoundCompressionReduction(s, value);
    }

    internal unsafe static float GetDepthUpperPercent(ScoringManager* s)
    {
        float value;
        if (*(int*)((byte*)s + 92 + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 92 + 4) == 0)
        {
            value = 0f;
        }
        else
        {
            value = (float)(*(float*)((byte*)s + 92 + 828) * 100.0);
        }

        return RoundCompressionReduction(s, value);
    }

    internal unsafe static float GetRateLowerPercent(ScoringManager* s)
    {
        float value;
        if (*(int*)((byte*)s + 92 + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 92 + 4) == 0)
        {
            value = 0f;
        }
        else
        {
            value = (float)(*(float*)((byte*)s + 92 + 832) * 100.0);
        }

        return RoundCompressionReduction(s, value);
    }

    internal unsafe static float GetRateUpperPercent(ScoringManager* s)
    {
        float value;
        if (*(int*)((byte*)s + 92 + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 92 + 4) == 0)
        {
            value = 0f;
        }
        else
        {
            value = (float)(*(float*)((byte*)s + 92 + 836) * 100.0);
        }

        return RoundCompressionReduction(s, value);
    }

    internal unsafe static float GetHandPositionPercent(ScoringManager* s)
    {
        float value;
        if (*(int*)((byte*)s + 92 + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 92 + 4) == 0)
        {
            value = 0f;
        }
        else
        {
            value = (float)(*(float*)((byte*)s + 92 + 896) * 100.0);
        }

        return RoundCompressionReduction(s, value);
    }

    /// <summary>
    /// Offset 2064 is 1232 + 832, the ventilation rate lower reduction, read with no session check
    /// and rounded by the ventilation rule.
    /// </summary>
    internal unsafe static float GetVentilationRateLowerPercent(ScoringManager* s)
    {
        float value = (float)(*(float*)((byte*)s + 2064) * 100.0);
        return RoundVentilationReduction(s, value);
    }

    internal unsafe static float GetVentilationRateUpperPercent(ScoringManager* s)
    {
        float value = (float)(*(float*)((byte*)s + 2068) * 100.0);
        return RoundVentilationReduction(s, value);
    }

    /// <summary>
    /// Offset 2056 is 1232 + 824, the volume lower reduction.
    /// </summary>
    internal unsafe static float GetVolumeLowerPercent(ScoringManager* s)
    {
        float value = (float)(*(float*)((byte*)s + 2056) * 100.0);
        return RoundVentilationReduction(s, value);
    }

    internal unsafe static float GetVolumeUpperPercent(ScoringManager* s)
    {
        float value = (float)(*(float*)((byte*)s + 2060) * 100.0);
        return RoundVentilationReduction(s, value);
    }

    /// <summary>
    /// 0 in a compression-only session; otherwise the reduction at 908, which is 92 + 816, the
    /// compression set lower reduction.
    /// </summary>
    internal unsafe static float GetCompressionSetLowerPercent(ScoringManager* s)
    {
        if (*(int*)((byte*)s + 104) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 1236) == 0 &&
            *(ushort*)((byte*)s + 96) > 0U)
        {
            if (*(byte*)((byte*)s + 7) != 0 || *(byte*)((byte*)s + 1004) == 0) return 0f;
        }

        float value = (float)(*(float*)((byte*)s + 908) * 100.0);
        return RoundCompressionReduction(s, value);
    }

    /// <summary>
    /// Upper side at 912, which is 92 + 820.
    /// </summary>
    internal unsafe static float GetCompressionSetUpperPercent(ScoringManager* s)
    {
        if (*(int*)((byte*)s + 104) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 1236) == 0 &&
            *(ushort*)((byte*)s + 96) > 0U)
        {
            if (*(byte*)((byte*)s + 7) != 0 || *(byte*)((byte*)s + 1004) == 0) return 0f;
        }

        float value = (float)(*(float*)((byte*)s + 912) * 100.0);
        return RoundCompressionReduction(s, value);
    }

    internal unsafe static float GetQualityPercent(ScoringManager* s)
    {
        float value;
        if (*(int*)((byte*)s + 92 + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 92 + 4) == 0)
        {
            value = 0f;
        }
        else
        {
            value = (float)(*(float*)((byte*)s + 92 + 892) * 100.0);
        }

        return RoundCompressionReduction(s, value);
    }

    /// <summary>
    /// Rounds the combined rate score GetCompressionRateScore returns as a percentage.
    /// </summary>
    internal unsafe static float GetRateResult(ScoringManager* s)
    {
        return RoundCompressionScore(s, GetCompressionRateScore((CompressionScore*)((byte*)s + 92), true));
    }

    /// <summary>
    /// Inlines GetCompressionDepthLowerScore at the 100 scale and applies RoundCompressionScore; −1
    /// and 0 pass through that rounding unchanged.
    /// </summary>
    internal unsafe static float GetDepthLowerResult(ScoringManager* s)
    {
        float value;
        if (*(int*)((byte*)s + 92 + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 92 + 4) == 0)
        {
            value = -1f;
        }
        else if (*(int*)((byte*)s + 92 + 852) != 0)
        {
            if (*(ushort*)((byte*)s + 92 + 4) != 0)
            {
                value = (float)((1.0 - *(float*)((byte*)s + 92 + 824)) * 100.0);
            }
            else
            {
                value = 0f;
            }
        }
        else
        {
            value = -1f;
        }

        return RoundCompressionScore(s, value);
    }

    internal unsafe static float GetDepthUpperResult(ScoringManager* s)
    {
        float value;
        if (*(int*)((byte*)s + 92 + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 92 + 4) == 0)
        {
            value = -1f;
        }
        else if (*(int*)((byte*)s + 92 + 856) != 0)
        {
            if (*(ushort*)((byte*)s + 92 + 4) != 0)
            {
                value = (float)((1.0 - *(float*)((byte*)s + 92 + 828)) * 100.0);
            }
            else
            {
                value = 0f;
            }
        }
        else
        {
            value = -1f;
        }

        return RoundCompressionScore(s, value);
    }

    /// <summary>
    /// −1 unless a rate setting exists and at least one rate was counted.
    /// </summary>
    internal unsafe static float GetRateLowerResult(ScoringManager* s)
    {
        float value;
        if (*(int*)((byte*)s + 92 + 860) != 0 && *(ushort*)((byte*)s + 92 + 6) != 0)
        {
            value = (float)((1.0 - *(float*)((byte*)s + 92 + 832)) * 100.0);
        }
        else
        {
            value = -1f;
        }

        return RoundCompressionScore(s, value);
    }

    internal unsafe static float GetRateUpperResult(ScoringManager* s)
    {
        float value;
        if (*(int*)((byte*)s + 92 + 864) != 0 && *(ushort*)((byte*)s + 92 + 6) != 0)
        {
            value = (float)((1.0 - *(float*)((byte*)s + 92 + 836)) * 100.0);
        }
        else
        {
            value = -1f;
        }

        return RoundCompressionScore(s, value);
    }

    /// <summary>
    /// Same rules as GetHandPositionScore at the 100 scale, then rounded.
    /// </summary>
    internal unsafe static float GetHandPositionResult(ScoringManager* s)
    {
        float value;
        if (*(int*)((byte*)s + 92 + 932) != 0)
        {
            if (*(ushort*)((byte*)s + 92 + 4) == 0 && !(*(float*)((byte*)s + 92 + 908) > -1f))
            {
                value = 0f;
            }
            else
            {
                value = (float)((1.0 - *(float*)((byte*)s + 92 + 896)) * 100.0);
            }
        }
        else
        {
            value = -1f;
        }

        return RoundCompressionScore(s, value);
    }

    /// <summary>
    /// −1 with no release setting, 0 with no releases, else 1 − reduction at 840, then rounded.
    /// </summary>
    internal unsafe static float GetReleaseLowerResult(ScoringManager* s)
    {
        float value;
        if (*(int*)((byte*)s + 92 + 868) != 0)
        {
            if (*(ushort*)((byte*)s + 92 + 8) != 0)
            {
                value = (float)((1.0 - *(float*)((byte*)s + 92 + 840)) * 100.0);
            }
            else
            {
                value = 0f;
            }
        }
        else
        {
            value = -1f;
        }

        return RoundCompressionScore(s, value);
    }

    internal unsafe static float GetReleaseUpperResult(ScoringManager* s)
    {
        float value;
        if (*(int*)((byte*)s + 92 + 872) != 0)
        {
            if (*(ushort*)((byte*)s + 92 + 8) != 0)
            {
                value = (float)((1.0 - *(float*)((byte*)s + 92 + 844)) * 100.0);
            }
            else
            {
                value = 0f;
            }
        }
        else
        {
            value = -1f;
        }

        return RoundCompressionScore(s, value);
    }

    /// <summary>
    /// For a session-based ventilation score (algorithm at 1244), −1 when both volume and depth
    /// items exist; otherwise the inlined rate score, rounded.
    /// </summary>
    internal unsafe static float GetVentilationRateLowerResult(ScoringManager* s)
    {
        if ((int)AlgorithmEnum.SessionBased == *(int*)((byte*)s + 1244) && *(ushort*)((byte*)s + 1236) > 0U &&
            *(ushort*)((byte*)s + 96) > 0U) return -1f;
        float value;
        if (*(int*)((byte*)s + 1232 + 860) != 0 && *(ushort*)((byte*)s + 1232 + 6) != 0)
        {
            value = (float)((1.0 - *(float*)((byte*)s + 1232 + 832)) * 100.0);
        }
        else
        {
            value = -1f;
        }

        return RoundVentilationScore(s, value);
    }

    internal unsafe static float GetVentilationRateUpperResult(ScoringManager* s)
    {
        if ((int)AlgorithmEnum.SessionBased == *(int*)((byte*)s + 1244) && *(ushort*)((byte*)s + 1236) > 0U &&
            *(ushort*)((byte*)s + 96) > 0U) return -1f;
        float value;
        if (*(int*)((byte*)s + 1232 + 864) != 0 && *(ushort*)((byte*)s + 1232 + 6) != 0)
        {
            value = (float)((1.0 - *(float*)((byte*)s + 1232 + 836)) * 100.0);
        }
        else
        {
            value = -1f;
        }

        return RoundVentilationScore(s, value);
    }

    /// <summary>
    /// For a session-based ventilation score, −1 unless both volume (1236) and depth (96) items
    /// exist, the reverse of the rate getters' condition; GetVentilationReleaseUpperResult has no
    /// such check.
    /// </summary>
    internal unsafe static float GetVentilationReleaseLowerResult(ScoringManager* s)
    {
        if ((int)AlgorithmEnum.SessionBased == *(int*)((byte*)s + 1244))
        {
            if (*(ushort*)((byte*)s + 1236) == 0 || *(ushort*)((byte*)s + 96) == 0) return -1f;
        }

        float value;
        if (*(int*)((byte*)s + 1232 + 868) != 0)
        {
            if (*(ushort*)((byte*)s + 1232 + 8) != 0)
            {
                value = (float)((1.0 - *(float*)((byte*)s + 1232 + 840)) * 100.0);
            }
            else
            {
                value = 0f;
            }
        }
        else
        {
            value = -1f;
        }

        return RoundVentilationScore(s, value);
    }

    internal unsafe static float GetVentilationReleaseUpperResult(ScoringManager* s)
    {
        float value;
        if (*(int*)((byte*)s + 1232 + 872) != 0)
        {
            if (*(ushort*)((byte*)s + 1232 + 8) != 0)
            {
                value = (float)((1.0 - *(float*)((byte*)s + 1232 + 844)) * 100.0);
            }
            else
            {
                value = 0f;
            }
        }
        else
        {
            value = -1f;
        }

        return RoundVentilationScore(s, value);
    }

    /// <summary>
    /// Rounds the volume score GetVolumeScore returns as a percentage.
    /// </summary>
    internal unsafe static float GetVentilationResult(ScoringManager* s)
    {
        return RoundVentilationScore(s, GetVolumeScore((VentilationScore*)((byte*)s + 1232), true));
    }

    /// <summary>
    /// Inlines GetInflationUpperScore at the 100 scale before rounding.
    /// </summary>
    internal unsafe static float GetInflationUpperResult(ScoringManager* s)
    {
        float value;
        if ((int)AlgorithmEnum.SessionBased == *(int*)((byte*)s + 1232 + 12) && *(ushort*)((byte*)s + 1232 + 4) == 0 || *(int*)((byte*)s + 1232 + 896) == 0)
            value = -1f;
        else if (*(ushort*)((byte*)s + 1232 + 900) != 0)
            value = (float)((1.0 - *(float*)((byte*)s + 1232 + 884)) * 100.0);
        else
            value = 0f;
        return RoundVentilationScore(s, value);
    }

    internal unsafe static float GetInflationUpperPercent(ScoringManager* s)
    {
        float value = (float)(*(float*)((byte*)s + 2116) * 100.0);
        return RoundVentilationScore(s, value);
    }

    /// <summary>
    /// Inlines GetInflationLowerScore at the 100 scale before rounding.
    /// </summary>
    internal unsafe static float GetInflationLowerResult(ScoringManager* s)
    {
        float value;
        if ((int)AlgorithmEnum.SessionBased == *(int*)((byte*)s + 1232 + 12) && *(ushort*)((byte*)s + 1232 + 4) == 0 || *(int*)((byte*)s + 1232 + 896) == 0)
            value = -1f;
        else if (*(ushort*)((byte*)s + 1232 + 900) != 0)
            value = (float)((1.0 - *(float*)((byte*)s + 1232 + 888)) * 100.0);
        else
            value = 0f;
        return RoundVentilationScore(s, value);
    }

    internal unsafe static float GetInflationLowerPercent(ScoringManager* s)
    {
        float value = (float)(*(float*)((byte*)s + 2120) * 100.0);
        return RoundVentilationScore(s, value);
    }

    internal unsafe static float GetVentilationRateResult(ScoringManager* s)
    {
        return RoundVentilationScore(s, GetVentilationRateScore((VentilationScore*)((byte*)s + 1232), true));
    }

    /// <summary>
    /// Inlines GetVolumeLowerScore at the 100 scale before rounding.
    /// </summary>
    internal unsafe static float GetVolumeLowerResult(ScoringManager* s)
    {
        float value;
        if ((int)AlgorithmEnum.SessionBased == *(int*)((byte*)s + 1232 + 12) && *(ushort*)((byte*)s + 1232 + 4) == 0)
        {
            value = -1f;
        }
        else if (*(int*)((byte*)s + 1232 + 852) != 0)
        {
            if (*(ushort*)((byte*)s + 1232 + 4) != 0)
            {
                value = (float)((1.0 - *(float*)((byte*)s + 1232 + 824)) * 100.0);
            }
            else
            {
                value = 0f;
            }
        }
        else
        {
            value = -1f;
        }

        return RoundVentilationScore(s, value);
    }

    internal unsafe static float GetVolumeUpperResult(ScoringManager* s)
    {
        float value;
        if ((int)AlgorithmEnum.SessionBased == *(int*)((byte*)s + 1232 + 12) && *(ushort*)((byte*)s + 1232 + 4) == 0)
        {
            value = -1f;
        }
        else if (*(int*)((byte*)s + 1232 + 856) != 0)
        {
            if (*(ushort*)((byte*)s + 1232 + 4) != 0)
            {
                value = (float)((1.0 - *(float*)((byte*)s + 1232 + 828)) * 100.0);
            }
            else
            {
                value = 0f;
            }
        }
        else
        {
            value = -1f;
        }

        return RoundVentilationScore(s, value);
    }

    /// <summary>
    /// The first test is the negation of the compression-only condition, so a compression-only
    /// session returns −1, as does a ventilation-only one; every other case returns the rounded
    /// overall compression score.
    /// </summary>
    internal unsafe static float GetCompressionOverallResult(ScoringManager* s)
    {
        int ventilationOnly;
        AlgorithmEnum algorithm = *(AlgorithmEnum*)((byte*)s + 104);
        if (algorithm != AlgorithmEnum.SessionBased || *(ushort*)((byte*)s + 1236) != 0 ||
            *(ushort*)((byte*)s + 96) <= 0U || *(byte*)((byte*)s + 7) == 0 && *(byte*)((byte*)s + 1004) != 0)
        {
            if (algorithm == AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 96) == 0 &&
                *(ushort*)((byte*)s + 1236) > 0U)
            {
                ventilationOnly = 1;
            }
            else
            {
                ventilationOnly = 0;
            }

            if (ventilationOnly == 0)
            {
                return RoundCompressionScore(s, GetCompressionOverallScore((CompressionScore*)((byte*)s + 92), true));
            }
        }

        return -1f;
    }

    /// <summary>
    /// Same two exclusions, returning the rounded overall ventilation score.
    /// </summary>
    internal unsafe static float GetVentilationOverallResult(ScoringManager* s)
    {
        int ventilationOnly;
        AlgorithmEnum algorithm = *(AlgorithmEnum*)((byte*)s + 104);
        if (algorithm != AlgorithmEnum.SessionBased || *(ushort*)((byte*)s + 1236) != 0 ||
            *(ushort*)((byte*)s + 96) <= 0U || *(byte*)((byte*)s + 7) == 0 && *(byte*)((byte*)s + 1004) != 0)
        {
            if (algorithm == AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 96) == 0 &&
                *(ushort*)((byte*)s + 1236) > 0U)
            {
                ventilationOnly = 1;
            }
            else
            {
                ventilationOnly = 0;
            }

            if (ventilationOnly == 0)
            {
                return RoundVentilationScore(s, GetVentilationOverallScore((VentilationScore*)((byte*)s + 1232), true));
            }
        }

        return -1f;
    }

    /// <summary>
    /// 0 in a ventilation-only session; otherwise 1232 + 816, rounded by the ventilation reduction
    /// rule.
    /// </summary>
    internal unsafe static float GetVentilationSetLowerPercent(ScoringManager* s)
    {
        int ventilationOnly;
        if (*(int*)((byte*)s + 104) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 96) == 0 &&
            *(ushort*)((byte*)s + 1236) > 0U)
        {
            ventilationOnly = 1;
        }
        else
        {
            ventilationOnly = 0;
        }

        if (ventilationOnly != 0) return 0f;
        float value = (float)(*(float*)((byte*)s + 2048) * 100.0);
        return RoundVentilationReduction(s, value);
    }

    internal unsafe static float GetVentilationSetUpperPercent(ScoringManager* s)
    {
        int ventilationOnly;
        if (*(int*)((byte*)s + 104) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 96) == 0 &&
            *(ushort*)((byte*)s + 1236) > 0U)
        {
            ventilationOnly = 1;
        }
        else
        {
            ventilationOnly = 0;
        }

        if (ventilationOnly != 0) return 0f;
        float value = (float)(*(float*)((byte*)s + 2052) * 100.0);
        return RoundVentilationReduction(s, value);
    }

    /// <summary>
    /// Same session gate as GetVentilationReleaseLowerResult; −1 with no setting or no sets. The
    /// value is returned without the display rounding the other results receive.
    /// </summary>
    internal unsafe static float GetVentilationSetLowerResult(ScoringManager* s)
    {
        if (*(int*)((byte*)s + 1244) == (int)AlgorithmEnum.SessionBased)
        {
            if (*(ushort*)((byte*)s + 1236) == 0 || *(ushort*)((byte*)s + 96) == 0) return -1f;
        }

        float value;
        if (*(int*)((byte*)s + 1232 + 876) != 0)
        {
            if (*(ushort*)((byte*)s + 1232 + 10) != 0)
            {
                value = (float)((1.0 - *(float*)((byte*)s + 1232 + 816)) * 100.0);
            }
            else
            {
                value = -1f;
            }
        }
        else
        {
            value = -1f;
        }

        return value;
    }

    internal unsafe static float GetVentilationSetUpperResult(ScoringManager* s)
    {
        if (*(int*)((byte*)s + 1244) == (int)AlgorithmEnum.SessionBased)
        {
            if (*(ushort*)((byte*)s + 1236) == 0 || *(ushort*)((byte*)s + 96) == 0) return -1f;
        }

        float value;
        if (*(int*)((byte*)s + 1232 + 880) != 0)
        {
            if (*(ushort*)((byte*)s + 1232 + 10) != 0)
            {
                value = (float)((1.0 - *(float*)((byte*)s + 1232 + 820)) * 100.0);
            }
            else
            {
                value = -1f;
            }
        }
        else
        {
            value = -1f;
        }

        return value;
    }

    /// <summary>
    /// Unrounded; −1 for a session-based ventilation score whenever any depth item exists, whatever
    /// the volume count.
    /// </summary>
    internal unsafe static float GetVentilationRateLowerRaw(ScoringManager* s)
    {
        if (*(int*)((byte*)s + 1244) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 96) > 0U) return -1f;
        float value;
        if (*(int*)((byte*)s + 1232 + 860) != 0 && *(ushort*)((byte*)s + 1232 + 6) != 0)
        {
            value = (float)((1.0 - *(float*)((byte*)s + 1232 + 832)) * 100.0);
        }
        else
        {
            value = -1f;
        }

        return value;
    }

    internal unsafe static float GetVentilationRateUpperRaw(ScoringManager* s)
    {
        if (*(int*)((byte*)s + 1244) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 96) > 0U) return -1f;
        float value;
        if (*(int*)((byte*)s + 1232 + 864) != 0 && *(ushort*)((byte*)s + 1232 + 6) != 0)
        {
            value = (float)((1.0 - *(float*)((byte*)s + 1232 + 836)) * 100.0);
        }
        else
        {
            value = -1f;
        }

        return value;
    }

    /// <summary>
    /// Inlines GetQualityScore at the 100 scale before rounding.
    /// </summary>
    internal unsafe static float GetQualityResult(ScoringManager* s)
    {
        float value;
        if (*(int*)((byte*)s + 92 + 12) == (int)AlgorithmEnum.SessionBased && *(ushort*)((byte*)s + 92 + 4) == 0)
            value = -1f;
        else if (*(int*)((byte*)s + 92 + 916) == 0 && *(int*)((byte*)s + 92 + 920) == 0)
            value = -1f;
        else if (*(ushort*)((byte*)s + 92 + 4) != 0)
            value = (float)((1.0 - *(float*)((byte*)s + 92 + 892)) * 100.0);
        else
            value = 0f;
        return RoundCompressionScore(s, value);
    }

    /// <summary>
    /// Feeds one pre-aggregated summary as a single item per metric: the depth, rate and set counts
    /// each rise by one before their scorer runs, and the flow fraction replaces the previous one.
    /// Bin percentages, means and deviations go to AddDepthSummary and AddRateSummary.
    /// </summary>
    internal unsafe static void AddCompressionSummary(ScoringManager* s, std.ByteVector* percentageOfCompressionsWithinEachDepthBin,
        std.ByteVector* percentageOfCompressionsWithinEachRateBin, float flowFraction, float numAvgCompPerSet, float depthMean,
        float depthStd, float rateMean, float rateStd)
    {
        CompressionScore* compression = (CompressionScore*)((byte*)s + 92);
        *(short*)((byte*)compression + 4) = (short)(*(ushort*)((byte*)compression + 4) + 1);
        AddDepthSummary(compression, percentageOfCompressionsWithinEachDepthBin, depthMean, depthStd);
        *(short*)((byte*)compression + 6) = (short)(*(ushort*)((byte*)compression + 6) + 1);
        AddRateSummary(compression, percentageOfCompressionsWithinEachRateBin, rateMean, rateStd);
        *(short*)((byte*)compression + 10) = (short)(*(ushort*)((byte*)compression + 10) + 1);
        AddCompressionsPerSet(compression, numAvgCompPerSet);
        AddFlowFraction(compression, flowFraction);
    }

    /// <summary>
    /// Rounds a reduction percentage under the same byte at 4. While the value
    /// GetCompressionOverallRaw returns lies between 97 and 100, a reduction above 0 and below 1
    /// shows as 1, so a small nonzero deduction never displays as 0.
    /// </summary>
    internal unsafe static float RoundCompressionReduction(ScoringManager* s, float value)
    {
        if (*(byte*)((byte*)s + 4) != 0)
        {
            float total = GetCompressionOverallRaw(s);
            // Total 98.4 with a value of 0.3 gives 1; with a total of 95 the same value rounds to
            // 0.
            if (total > 97f && total < 100.0 && value < 1f && value > 0f) return 1f;
            float result;
            if (value < 0f)
            {
                result = (float)ceil(value - 0.5);
            }
            else
            {
                result = (float)Math.Floor(value + 0.5);
            }

            return result;
        }

        return value;
    }

    /// <summary>
    /// Same rule as RoundCompressionReduction, but gated on the value GetVentilationOverallRaw returns.
    /// </summary>
    internal unsafe static float RoundVentilationReduction(ScoringManager* s, float value)
    {
        if (*(byte*)((byte*)s + 4) == 0) return value;
        float total = GetVentilationOverallRaw(s);
        if (total > 97f && total < 100.0 && value < 1f && value > 0f) return 1f;
        float result;
        if (value < 0f)
        {
            result = (float)ceil(value - 0.5);
        }
        else
        {
            result = (float)Math.Floor(value + 0.5);
        }

        return result;
    }

    /// <summary>
    /// Rounds a 0..100 score for display only when the byte at 4 of the manager is set; otherwise
    /// the raw value is returned. While the value GetCompressionOverallRaw returns lies strictly
    /// between 97 and 100, a score just under 100 is shown as 99, never 100.
    /// </summary>
    internal unsafe static float RoundCompressionScore(ScoringManager* s, float value)
    {
        if (*(byte*)((byte*)s + 4) != 0)
        {
            float total = GetCompressionOverallRaw(s);
            // Total 98 with a value of 99.6 gives 99; with a total of 96 it rounds to 100.
            if (total > 97f && total < 100.0 && value > 99f && value < 100.0) return 99f;
            float result;
            if (value < 0f)
            {
                result = (float)ceil(value - 0.5);
            }
            else
            {
                result = (float)Math.Floor(value + 0.5);
            }

            // Exact halves are pulled down after rounding away from zero: 42.5 first becomes 43,
            // and since 43 − 42.5 is 0.5 the result is 42. Negative halves are unaffected because
            // their difference is −0.5.
            if ((double)result - (double)value == 0.5) return result - 1f;
            return result;
        }

        return value;
    }

    /// <summary>
    /// Same rule as RoundCompressionScore, but gated on the value GetVentilationOverallRaw returns.
    /// </summary>
    internal unsafe static float RoundVentilationScore(ScoringManager* s, float value)
    {
        if (*(byte*)((byte*)s + 4) != 0)
        {
            float total = GetVentilationOverallRaw(s);
            if (total > 97f && total < 100.0 && value > 99f && value < 100.0) return 99f;
            float result;
            if (value < 0f)
            {
                result = (float)ceil(value - 0.5);
            }
            else
            {
                result = (float)Math.Floor(value + 0.5);
            }

            // Same exact-half rule: 99.5 with a total outside 97..100 becomes 99, not 100.
            if ((double)result - (double)value == 0.5) return result - 1f;
            return result;
        }

        return value;
    }

    /// <summary>
    /// Each compression event is 16 bytes, so the byte span is shifted right by 4: 48 bytes hold 3
    /// events.
    /// </summary>
    internal unsafe static uint CompressionEventCount(std.CompressionEventVector* s)
    {
        return (uint)(*(int*)((byte*)s + 16) - *(int*)((byte*)s + 12) >> 4);
    }

    /// <summary>
    /// Index checked against that count; the address is first + index × 16.
    /// </summary>
    internal unsafe static CompressionEvent_t* CompressionEventAt(std.CompressionEventVector* s, uint _Pos)
    {
        if (_Pos >= (uint)(*(int*)((byte*)s + 16) - *(int*)((byte*)s + 12) >> 4)) _invalid_parameter_noinfo();
        return (CompressionEvent_t*)((int)(_Pos * 16u) + *(int*)((byte*)s + 12));
    }

    /// <summary>
    /// Ventilation events are 12 bytes, so the span is divided rather than shifted: 36 bytes hold
    /// 3.
    /// </summary>
    internal unsafe static uint VentilationEventCount(std.VentilationEventVector* s)
    {
        return (uint)((*(int*)((byte*)s + 16) - *(int*)((byte*)s + 12)) / 12);
    }

    internal unsafe static VentilationEvent_t* VentilationEventAt(std.VentilationEventVector* s, uint _Pos)
    {
        if (_Pos >= (uint)((*(int*)((byte*)s + 16) - *(int*)((byte*)s + 12)) / 12)) _invalid_parameter_noinfo();
        return (VentilationEvent_t*)((int)(_Pos * 12u) + *(int*)((byte*)s + 12));
    }

    /// <summary>
    /// Floats are 4 bytes, so the span is shifted right by 2.
    /// </summary>
    internal unsafe static uint FloatCount(std.FloatVector* s)
    {
        return (uint)(*(int*)((byte*)s + 16) - *(int*)((byte*)s + 12) >> 2);
    }

    internal unsafe static float* FloatAt(std.FloatVector* s, uint _Pos)
    {
        if (_Pos >= (uint)(*(int*)((byte*)s + 16) - *(int*)((byte*)s + 12) >> 2)) _invalid_parameter_noinfo();
        return (float*)((int)(_Pos * 4u) + *(int*)((byte*)s + 12));
    }

    /// <summary>
    /// As ByteVectorBegin, for 8-byte error pairs.
    /// </summary>
    internal unsafe static std.ErrorPairIterator* ErrorPairsBegin(std.ErrorPairVector* s, std.ErrorPairIterator* result)
    {
        ErrorValuePair_t* first = (ErrorValuePair_t*)*(int*)((byte*)s + 12);
        *(int*)result = 0;
        if (!((uint)first <= (uint)*(int*)((byte*)s + 16))) _invalid_parameter_noinfo();
        *(int*)result = *(int*)s;
        *(int*)((byte*)result + 4) = (int)first;
        return result;
    }

    internal unsafe static std.ErrorPairIterator* ErrorPairsEnd(std.ErrorPairVector* s, std.ErrorPairIterator* result)
    {
        ErrorValuePair_t* last = (ErrorValuePair_t*)*(int*)((byte*)s + 16);
        *(int*)result = 0;
        if (!((uint)*(int*)((byte*)s + 12) <= (uint)last)) _invalid_parameter_noinfo();
        *(int*)result = *(int*)s;
        *(int*)((byte*)result + 4) = (int)last;
        return result;
    }

    /// <summary>
    /// Span shifted right by 3, since each pair is 8 bytes.
    /// </summary>
    internal unsafe static uint ErrorPairCount(std.ErrorPairVector* s)
    {
        return unchecked((uint)(*(int*)((byte*)s + 16) - *(int*)((byte*)s + 12) >> 3));
    }

    internal unsafe static ErrorValuePair_t* ErrorPairAt(std.ErrorPairVector* s, uint _Pos)
    {
        if (_Pos >= (uint)(*(int*)((byte*)s + 16) - *(int*)((byte*)s + 12) >> 3)) _invalid_parameter_noinfo();
        return (ErrorValuePair_t*)((int)(_Pos * 8u) + *(int*)((byte*)s + 12));
    }

    /// <summary>
    /// Frees the auxiliary object whose address is the proxy's first word.
    /// </summary>
    internal unsafe static void DestroyProxy(std.bi* s)
    {
        delete((void*)*(int*)s);
    }

    internal unsafe static void DestroyProxy(std.bj* s)
    {
        delete((void*)*(int*)s);
    }

    internal unsafe static void DestroyProxy(std.bk* s)
    {
        delete((void*)*(int*)s);
    }

    internal unsafe static void DestroyProxy(std.ErrorPairVectorBase* s)
    {
        delete((void*)*(int*)s);
    }

    /// <summary>
    /// Frees the element buffer when there is one and zeroes first, end and capacity end, so the
    /// vector reads as empty; elements get no per-item destruction.
    /// </summary>
    internal unsafe static void ClearVector(std.CompressionEventVector* s)
    {
        uint first = (uint)*(int*)((byte*)s + 12);
        if (first != 0U) delete((void*)first);
        *(int*)((byte*)s + 12) = 0;
        *(int*)((byte*)s + 16) = 0;
        *(int*)((byte*)s + 20) = 0;
    }

    internal unsafe static void DestroyProxy(std.bp* s)
    {
        delete((void*)*(int*)s);
    }

    internal unsafe static void ClearVector(std.VentilationEventVector* s)
    {
        uint first = (uint)*(int*)((byte*)s + 12);
        if (first != 0U) delete((void*)first);
        *(int*)((byte*)s + 12) = 0;
        *(int*)((byte*)s + 16) = 0;
        *(int*)((byte*)s + 20) = 0;
    }

    internal unsafe static void DestroyProxy(std.bq* s)
    {
        delete((void*)*(int*)s);
    }

    internal unsafe static void ClearVector(std.FloatVector* s)
    {
        uint first = (uint)*(int*)((byte*)s + 12);
        if (first != 0U) delete((void*)first);
        *(int*)((byte*)s + 12) = 0;
        *(int*)((byte*)s + 16) = 0;
        *(int*)((byte*)s + 20) = 0;
    }

    internal unsafe static void DestroyProxy(std.br* s)
    {
        delete((void*)*(int*)s);
    }

    /// <summary>
    /// Counts up to the capacity end at 20, not the used end at 16; a vector with no buffer reports
    /// 0.
    /// </summary>
    internal unsafe static uint ErrorPairCapacity(std.ErrorPairVector* s)
    {
        uint first = (uint)*(int*)((byte*)s + 12);
        int result;
        if (first == 0U)
        {
            result = 0;
        }
        else
        {
            result = (*(int*)((byte*)s + 20) - (int)first >> 3);
        }

        return (uint)result;
    }

    internal unsafe static std.ErrorPairConstIterator* ErrorPairsBegin(std.ErrorPairVector* s, std.ErrorPairConstIterator* result)
    {
        ErrorValuePair_t* first = (ErrorValuePair_t*)*(int*)((byte*)s + 12);
        *(int*)result = 0;
        if (!((uint)first <= (uint)*(int*)((byte*)s + 16))) _invalid_parameter_noinfo();
        *(int*)result = *(int*)s;
        *(int*)((byte*)result + 4) = (int)first;
        return result;
    }

    internal unsafe static std.ErrorPairConstIterator* ErrorPairsEnd(std.ErrorPairVector* s, std.ErrorPairConstIterator* result)
    {
        ErrorValuePair_t* last = (ErrorValuePair_t*)*(int*)((byte*)s + 16);
        *(int*)result = 0;
        if (!((uint)*(int*)((byte*)s + 12) <= (uint)last)) _invalid_parameter_noinfo();
        *(int*)result = *(int*)s;
        *(int*)((byte*)result + 4) = (int)last;
        return result;
    }

    /// <summary>
    /// 536870911 is 2^29 − 1, so the byte count for that many 8-byte pairs, 2^32 − 8, still fits in
    /// 32 bits.
    /// </summary>
    internal unsafe static uint ErrorPairMaxSize(std.ErrorPairVector* s)
    {
        return 536870911U;
    }

    /// <summary>
    /// The pointers are cleared first so a zero request, or an exception from ThrowVectorTooLong or
    /// Allocate, leaves an empty vector. Begin sits at 12, end at 16 and capacity end at 20. A
    /// request of 0 allocates nothing and returns false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool ReserveErrorPairs(std.ErrorPairVector* s, uint _Capacity)
    {
        *(int*)((byte*)s + 12) = 0;
        *(int*)((byte*)s + 16) = 0;
        *(int*)((byte*)s + 20) = 0;
        if (_Capacity == 0U) return false;
        // Above the maximum, ThrowVectorTooLong is called before any allocation.
        if (536870911U < _Capacity)
        {
            ThrowVectorTooLong();
        }

        // The buffer starts empty: end equals first, and capacity end is first + capacity × 8, so
        // 4 pairs reserve 32 bytes.
        ErrorValuePair_t* pairs = Allocate((std.ErrorPairAllocator*)((byte*)s + 8), _Capacity);
        *(int*)((byte*)s + 12) = (int)pairs;
        *(int*)((byte*)s + 16) = (int)pairs;
        *(int*)((byte*)s + 20) = (int)_Capacity * 8 + (int)pairs;
        return true;
    }

    /// <summary>
    /// Pairs need no destruction, so nothing runs per element.
    /// </summary>
    internal unsafe static void DestroyVectorRange(std.ErrorPairVector* s, ErrorValuePair_t* _First, ErrorValuePair_t* _Last)
    {
    }

    internal unsafe static void ClearVector(std.ErrorPairVector* s)
    {
        uint first = (uint)*(int*)((byte*)s + 12);
        if (first != 0U) delete((void*)first);
        *(int*)((byte*)s + 12) = 0;
        *(int*)((byte*)s + 16) = 0;
        *(int*)((byte*)s + 20) = 0;
    }

    /// <summary>
    /// Allocates a 4-byte auxiliary object holding a back-pointer to s and stores its address in
    /// s's first word; if allocation returns null, s holds null. The flag and finally release the
    /// memory if anything between allocation and marking throws.
    /// </summary>
    internal unsafe static std.ErrorPairVectorBase* ConstructProxy(std.ErrorPairVectorBase* s, std.ErrorPairAllocator* _Al)
    {
        void* memory = @new(4U);
        std._Aux_cont* result;
        std._Aux_cont* auxiliary = (std._Aux_cont*)memory;
        bool constructed = false;
        try
        {
            if (memory != null)
            {
                *(int*)memory = (int)s;
                result = (std._Aux_cont*)memory;
                constructed = true;
            }
            else
            {
                result = null;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                delete(auxiliary, memory);
            }
        }

        *(int*)s = (int)result;
        return s;
    }

    internal unsafe static void DestroyProxy(std.bs* s)
    {
        delete((void*)*(int*)s);
    }

    internal unsafe static std.ErrorPairAllocator* ConstructAllocator(std.ErrorPairAllocator* s)
    {
        return s;
    }

    /// <summary>
    /// The allocator has no state, so assignment changes nothing.
    /// </summary>
    [SpecialName]
    internal unsafe static std.ErrorPairAllocator* AssignAllocator(std.ErrorPairAllocator* s, std.ErrorPairAllocator* t)
    {
        return s;
    }

    /// <summary>
    /// The count is not used; the whole block is released.
    /// </summary>
    internal unsafe static void Deallocate(std.ErrorPairAllocator* s, ErrorValuePair_t* _Ptr, uint count)
    {
        delete(_Ptr);
    }

    /// <summary>
    /// Same range rule as ConstructByteIterator: the pointer must lie between first and end
    /// inclusive.
    /// </summary>
    internal unsafe static std.ErrorPairIterator* ConstructErrorPairIterator(std.ErrorPairIterator* s, ErrorValuePair_t* _Ptr,
        std._Container_base_aux* _Pvector)
    {
        *(int*)s = 0;
        if (_Pvector == null || (uint)*(int*)((byte*)_Pvector + 12) > (uint)_Ptr ||
            !((uint)_Ptr <= (uint)*(int*)((byte*)_Pvector + 16)))
        {
            _invalid_parameter_noinfo();
        }

        *(int*)s = *(int*)_Pvector;
        *(int*)((byte*)s + 4) = (int)_Ptr;
        return s;
    }

    /// <summary>
    /// Reuses the const iterator's advance; both iterator types keep the container at 0 and the
    /// pointer at 4.
    /// </summary>
    internal unsafe static std.ErrorPairIterator* AdvanceIterator(std.ErrorPairIterator* s, int _Off)
    {
        AdvanceIterator((std.ErrorPairConstIterator*)s, _Off);
        return s;
    }

    internal unsafe static void DestroyVectorRange(std.CompressionEventVector* s, CompressionEvent_t* _First,
        CompressionEvent_t* _Last)
    {
    }

    internal unsafe static void Deallocate(std.CompressionEventAllocator* s, CompressionEvent_t* _Ptr, uint count)
    {
        delete(_Ptr);
    }

    internal unsafe static void Deallocate(std.AuxContainerAllocator* s, std._Aux_cont* _Ptr, uint count)
    {
        delete(_Ptr);
    }

    internal unsafe static void DestroyVectorRange(std.VentilationEventVector* s, VentilationEvent_t* _First,
        VentilationEvent_t* _Last)
    {
    }

    internal unsafe static void Deallocate(std.VentilationEventAllocator* s, VentilationEvent_t* _Ptr, uint count)
    {
        delete(_Ptr);
    }

    internal unsafe static void DestroyVectorRange(std.FloatVector* s, float* _First, float* _Last)
    {
    }

    internal unsafe static void Deallocate(std.FloatAllocator* s, float* _Ptr, uint count)
    {
        delete(_Ptr);
    }

    /// <summary>
    /// Same allocation pattern as the error-pair vector proxy.
    /// </summary>
    internal unsafe static std.bs* ConstructProxy(std.bs* s, std.ErrorPairAllocator* _Al)
    {
        void* memory = @new(4U);
        std._Aux_cont* result;
        std._Aux_cont* auxiliary = (std._Aux_cont*)memory;
        bool constructed = false;
        try
        {
            if (memory != null)
            {
                *(int*)memory = (int)s;
                result = (std._Aux_cont*)memory;
                constructed = true;
            }
            else
            {
                result = null;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                delete(auxiliary, memory);
            }
        }

        *(int*)s = (int)result;
        return s;
    }

    /// <summary>
    /// Same limit as ErrorPairMaxSize.
    /// </summary>
    internal unsafe static uint AllocatorMaxSize(std.ErrorPairAllocator* s)
    {
        return 536870911U;
    }

    internal unsafe static std.ErrorPairConstIterator* ConstructErrorPairIterator(std.ErrorPairConstIterator* s,
        ErrorValuePair_t* _Ptr, std._Container_base_aux* _Pvector)
    {
        *(int*)s = 0;
        if (_Pvector == null || (uint)*(int*)((byte*)_Pvector + 12) > (uint)_Ptr ||
            !((uint)_Ptr <= (uint)*(int*)((byte*)_Pvector + 16)))
        {
            _invalid_parameter_noinfo();
        }

        *(int*)s = *(int*)_Pvector;
        *(int*)((byte*)s + 4) = (int)_Ptr;
        return s;
    }

    /// <summary>
    /// Both iterators must belong to the same nonzero container, otherwise
    /// _invalid_parameter_noinfo is called. The byte difference is shifted by 3: pointers 24 bytes
    /// apart give 3, negative when the left comes before the right.
    /// </summary>
    internal unsafe static int IteratorDistance(std.ErrorPairConstIterator* s, std.ErrorPairConstIterator* _Right)
    {
        uint container = (uint)*(int*)s;
        int hasContainer;
        if (container == 0U)
        {
            hasContainer = 0;
        }
        else
        {
            hasContainer = 1;
        }

        if (hasContainer == 0 || (int)container != *(int*)_Right) _invalid_parameter_noinfo();
        return *(int*)((byte*)s + 4) - *(int*)((byte*)_Right + 4) >> 3;
    }

    internal unsafe static std.cf* InitNonscalarTag(std.cf* s)
    {
        *(int*)s = 0;
        return s;
    }

    internal unsafe static std.cg* InitScalarTag(std.cg* s)
    {
        *(int*)s = 0;
        return s;
    }

    /// <summary>
    /// 2.5 gives 3 and −2.5 gives −3, the same rule the rounding helpers inline.
    /// </summary>
    internal static float RoundHalfAwayFromZero(float number)
    {
        float result;
        if (number < 0f)
        {
            result = (float)ceil(number - 0.5);
        }
        else
        {
            result = (float)Math.Floor(number + 0.5);
        }

        return result;
    }

    /// <summary>
    /// Dispatches to the forward-iterator overload of the insert.
    /// </summary>
    internal unsafe static void InsertErrorPairs(std.ErrorPairVector* s, std.ErrorPairConstIterator _Where,
        std.ErrorPairIterator _First, std.ErrorPairIterator _Last)
    {
        InsertErrorPairs(s, _Where, _First, _Last, default(std.forward_iterator_tag));
    }

    /// <summary>
    /// Ties return the left pointer.
    /// </summary>
    internal unsafe static ushort* MinUShort(ushort* _Left, ushort* _Right)
    {
        ushort* result;
        if (*_Right < *_Left)
        {
            result = _Right;
        }
        else
        {
            result = _Left;
        }

        return result;
    }

    /// <summary>
    /// Pairs, events and floats have no destructor, so destroying a range does nothing.
    /// </summary>
    internal unsafe static void DestroyRange(ErrorValuePair_t* _First, ErrorValuePair_t* _Last, std.ErrorPairAllocator* _Al)
    {
    }

    internal unsafe static void DestroyRange(CompressionEvent_t* _First, CompressionEvent_t* _Last,
        std.CompressionEventAllocator* _Al)
    {
    }

    internal unsafe static void DestroyRange(VentilationEvent_t* _First, VentilationEvent_t* _Last,
        std.VentilationEventAllocator* _Al)
    {
    }

    internal unsafe static void DestroyRange(float* _First, float* _Last, std.FloatAllocator* _Al)
    {
    }

    internal unsafe static std.AuxContainerAllocator* ConvertAllocator(std.AuxContainerAllocator* s, std.ErrorPairAllocator* t)
    {
        return s;
    }

    internal unsafe static std.random_access_iterator_tag* IteratorCategory(std.random_access_iterator_tag* s,
        std.ErrorPairIterator* t)
    {
        return s;
    }

    internal unsafe static ErrorValuePair_t* UncheckedBase(ErrorValuePair_t** _It)
    {
        return (ErrorValuePair_t*)*(int*)_It;
    }

    internal unsafe static std.random_access_iterator_tag* IteratorCategory(std.random_access_iterator_tag* s,
        ErrorValuePair_t** t, ErrorValuePair_t** u)
    {
        return s;
    }

    /// <summary>
    /// Pair and event pointers are tagged non-scalar and float pointers scalar; the destroy-range
    /// overloads for both tags do nothing.
    /// </summary>
    internal unsafe static std._Nonscalar_ptr_iterator_tag PointerCategory(ErrorValuePair_t** s, ErrorValuePair_t** t)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    internal unsafe static void DestroyRange(ErrorValuePair_t* _First, ErrorValuePair_t* _Last, std.ErrorPairAllocator* _Al,
        std._Nonscalar_ptr_iterator_tag tag)
    {
    }

    internal unsafe static std._Nonscalar_ptr_iterator_tag PointerCategory(CompressionEvent_t** s, CompressionEvent_t** t)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    internal unsafe static void DestroyRange(CompressionEvent_t* _First, CompressionEvent_t* _Last,
        std.CompressionEventAllocator* _Al, std._Nonscalar_ptr_iterator_tag tag)
    {
    }

    internal unsafe static std._Nonscalar_ptr_iterator_tag PointerCategory(VentilationEvent_t** s, VentilationEvent_t** t)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    internal unsafe static void DestroyRange(VentilationEvent_t* _First, VentilationEvent_t* _Last,
        std.VentilationEventAllocator* _Al, std._Nonscalar_ptr_iterator_tag tag)
    {
    }

    internal unsafe static std._Scalar_ptr_iterator_tag PointerCategory(float** s, float** t)
    {
        return default(std._Scalar_ptr_iterator_tag);
    }

    internal unsafe static void DestroyRange(float* _First, float* _Last, std.FloatAllocator* _Al, std._Scalar_ptr_iterator_tag tag)
    {
    }

    internal unsafe static std._Undefined_move_tag MoveCategory(ErrorValuePair_t** s)
    {
        return default(std._Undefined_move_tag);
    }

    internal unsafe static void DestroyElement(std.CompressionEventAllocator* s, CompressionEvent_t* _Ptr)
    {
    }

    internal unsafe static void DestroyElement(std.VentilationEventAllocator* s, VentilationEvent_t* _Ptr)
    {
    }

    internal unsafe static void DestroyElement(std.ErrorPairAllocator* s, ErrorValuePair_t* _Ptr)
    {
    }

    internal unsafe static ErrorValuePair_t* UncheckedBase(std.ErrorPairConstIterator* _It)
    {
        return (ErrorValuePair_t*)*(int*)((byte*)_It + 4);
    }

    internal unsafe static std._Nonscalar_ptr_iterator_tag PointerCategory(std.ErrorPairConstIterator* s, ErrorValuePair_t** t)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    internal unsafe static ErrorValuePair_t* UncheckedBase(std.ErrorPairIterator* _It)
    {
        return (ErrorValuePair_t*)*(int*)((byte*)_It + 4);
    }

    internal unsafe static ErrorValuePair_t* UncheckedBase(ErrorValuePair_t** _It,
        std._Unchanged_checked_iterator_base_type_tag tag)
    {
        return (ErrorValuePair_t*)*(int*)_It;
    }

    internal unsafe static void DestroyObject(CompressionEvent_t* _Ptr)
    {
    }

    internal unsafe static void DestroyObject(VentilationEvent_t* _Ptr)
    {
    }

    internal unsafe static void DestroyObject(ErrorValuePair_t* _Ptr)
    {
    }

    internal unsafe static ErrorValuePair_t* UncheckedBase(std.ErrorPairConstIterator* _It,
        std._Different_checked_iterator_base_type_tag tag)
    {
        return (ErrorValuePair_t*)*(int*)((byte*)_It + 4);
    }

    internal unsafe static ErrorValuePair_t* UncheckedBase(std.ErrorPairIterator* _It,
        std._Different_checked_iterator_base_type_tag tag)
    {
        return (ErrorValuePair_t*)*(int*)((byte*)_It + 4);
    }

    internal unsafe static ErrorValuePair_t* IteratorPointer(std.ErrorPairIterator* s)
    {
        return (ErrorValuePair_t*)*(int*)((byte*)s + 4);
    }

    /// <summary>
    /// Same container check and 8-byte scaling as the const-iterator version.
    /// </summary>
    internal unsafe static int IteratorDistance(std.ErrorPairIterator* s, std.ErrorPairConstIterator* _Right)
    {
        uint container = (uint)*(int*)s;
        int hasContainer;
        if (container == 0U)
        {
            hasContainer = 0;
        }
        else
        {
            hasContainer = 1;
        }

        if (hasContainer == 0 || (int)container != *(int*)_Right) _invalid_parameter_noinfo();
        return *(int*)((byte*)s + 4) - *(int*)((byte*)_Right + 4) >> 3;
    }

    internal unsafe static ErrorValuePair_t* IteratorPointer(std.ErrorPairConstIterator* s)
    {
        return (ErrorValuePair_t*)*(int*)((byte*)s + 4);
    }

    internal unsafe static std._Nonscalar_ptr_iterator_tag PointerCategory(std.ErrorPairIterator* s, ErrorValuePair_t** t)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    /// <summary>
    /// Sigmoid layout: scale at 0, width 4, center 8, offset 12, low limit 16, high limit 18,
    /// increasing flag 20, and the two targets at 24 and 28 that CalibrateSigmoid sets.
    /// </summary>
    internal unsafe static float GetSigmoidScale(Sigmoid_S_Shape* s)
    {
        return *(float*)s;
    }

    internal unsafe static float GetSigmoidWidth(Sigmoid_S_Shape* s)
    {
        return *(float*)((byte*)s + 4);
    }

    internal unsafe static float GetSigmoidCenter(Sigmoid_S_Shape* s)
    {
        return *(float*)((byte*)s + 8);
    }

    internal unsafe static float GetSigmoidOffset(Sigmoid_S_Shape* s)
    {
        return *(float*)((byte*)s + 12);
    }

    internal unsafe static short GetSigmoidLowLimit(Sigmoid_S_Shape* s)
    {
        return *(short*)((byte*)s + 16);
    }

    internal unsafe static short GetSigmoidHighLimit(Sigmoid_S_Shape* s)
    {
        return *(short*)((byte*)s + 18);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsSigmoidIncreasing(Sigmoid_S_Shape* s)
    {
        return *(byte*)((byte*)s + 20) != 0;
    }

    /// <summary>
    /// Single-precision wrapper over Math.Exp; exp below does the same.
    /// </summary>
    internal static float expf(float _X)
    {
        return (float)Math.Exp(_X);
    }

    internal static float exp(float _X)
    {
        return (float)Math.Exp(_X);
    }

    /// <summary>
    /// The setting embeds its sigmoid at 8, so offsets 24, 26 and 28 are the sigmoid's low limit,
    /// high limit and increasing flag. At or below the low limit an increasing curve gives 0 and a
    /// decreasing one 1; at or above the high limit the reverse; between them the calibrated
    /// sigmoid meets those ends. Callers turn the result into a penalty of 1 − result.
    /// </summary>
    internal unsafe static float EvaluateSetting(ScoringSetting* s, float parameter)
    {
        if (parameter <= (double)*(short*)((byte*)s + 24))
        {
            if (*(byte*)((byte*)s + 28) != 0) return 0f;
            return 1f;
        }

        if (parameter < (double)*(short*)((byte*)s + 26)) return EvaluateSigmoid((Sigmoid_S_Shape*)((byte*)s + 8), parameter);
        if (*(byte*)((byte*)s + 28) != 0) return 1f;
        return 0f;
    }

    /// <summary>
    /// Computes (scale / (e^(−width × (p − center)) + 1) − offset) / 100, mapping the calibrated
    /// 0..100 curve onto 0..1.
    /// </summary>
    internal unsafe static float EvaluateSigmoid(Sigmoid_S_Shape* sigmoid, float parameter)
    {
        float scale = *(float*)sigmoid;
        float width = *(float*)((byte*)sigmoid + 4);
        float center = *(float*)((byte*)sigmoid + 8);
        float exponential = (float)Math.Exp((double)(float)(((double)parameter - (double)center) * -width));
        float offset = *(float*)((byte*)sigmoid + 12);
        return (float)((scale / (exponential + 1.0) - offset) / 100.0);
    }

    /// <summary>
    /// Calibrates from whatever limits, width and flag the object already holds.
    /// </summary>
    internal unsafe static Sigmoid_S_Shape* ConstructSigmoid(Sigmoid_S_Shape* s)
    {
        CalibrateSigmoid(s);
        return s;
    }

    /// <summary>
    /// Scale, center and offset start at 0 and are filled in by CalibrateSigmoid.
    /// </summary>
    internal unsafe static Sigmoid_S_Shape* ConstructSigmoid(Sigmoid_S_Shape* s, short lowLimit_, short highLimit_, float width,
        [MarshalAs(UnmanagedType.U1)] bool increasing_)
    {
        *(float*)s = 0f;
        *(float*)((byte*)s + 4) = width;
        *(float*)((byte*)s + 8) = 0f;
        *(float*)((byte*)s + 12) = 0f;
        *(short*)((byte*)s + 16) = lowLimit_;
        *(short*)((byte*)s + 18) = highLimit_;
        *(bool*)((byte*)s + 20) = increasing_;
        CalibrateSigmoid(s);
        return s;
    }

    /// <summary>
    /// Fits the curve through the targets at both limits: decreasing gives 100 at the low limit and
    /// 0 at the high, increasing the reverse. The center is the midpoint; scale stretches the
    /// logistic difference between the limits to span the targets and offset moves the low limit
    /// onto its target. Limits 40 and 60, width 0.2, increasing: center 50, scale ≈ 100 / (0.881 −
    /// 0.119) ≈ 131.3, offset ≈ 15.65, and at 50 the curve gives 131.3 / 2 − 15.65 = 50.
    /// </summary>
    internal unsafe static void CalibrateSigmoid(Sigmoid_S_Shape* s)
    {
        *(int*)((byte*)s + 24) = 100;
        *(int*)((byte*)s + 28) = 0;
        if (*(byte*)((byte*)s + 20) != 0)
        {
            *(int*)((byte*)s + 24) = 0;
            *(int*)((byte*)s + 28) = 100;
        }

        short highLimit = *(short*)((byte*)s + 18);
        short lowLimit = *(short*)((byte*)s + 16);
        // An odd sum keeps the half: limits 40 and 61 give a center of 50.5.
        float center = (lowLimit + highLimit) * 0.5f;
        *(float*)((byte*)s + 8) = center;
        float slope = -*(float*)((byte*)s + 4);
        float lowExponential = (float)Math.Exp((double)(float)(((double)lowLimit - (double)center) * slope));
        float lowDenominator = lowExponential + 1f;
        float highDenominator = (float)Math.Exp((double)(float)(((double)highLimit - (double)center) * slope)) + 1f;
        int lowValue = *(int*)((byte*)s + 24);
        // Equal limits make both denominators equal and the divisor 0, which yields an infinite or
        // NaN scale.
        float scale = (float)((double)(float)(*(int*)((byte*)s + 28) - lowValue) /
                              (double)(float)((double)(float)(1.0 / highDenominator) - (double)(float)(1.0 / lowDenominator)));
        *(float*)s = scale;
        *(float*)((byte*)s + 12) = (float)(scale / (lowExponential + 1.0) - (float)lowValue);
    }

    /// <summary>
    /// Clears the base, the two inflation reductions and the inflation count at 900.
    /// </summary>
    internal unsafe static void ResetVentilationScore(VentilationScore* s)
    {
        ResetScoreBase((ScoreBase*)s);
        *(float*)((byte*)s + 884) = 0f;
        *(float*)((byte*)s + 888) = 0f;
        *(short*)((byte*)s + 900) = 0;
    }

    /// <summary>
    /// Copies the base first, with its own same-object check, then the inflation reductions, the
    /// inflation count and any non-null inflation settings; a null setting in rhs leaves this
    /// object's setting in place.
    /// </summary>
    internal unsafe static VentilationScore* AssignVentilationScore(VentilationScore* s, VentilationScore* rhs)
    {
        AssignScoreBase((ScoreBase*)s, (ScoreBase*)rhs);
        if (s != rhs)
        {
            *(float*)((byte*)s + 884) = *(float*)((byte*)rhs + 884);
            *(float*)((byte*)s + 888) = *(float*)((byte*)rhs + 888);
            *(ushort*)((byte*)s + 900) = *(ushort*)((byte*)rhs + 900);
            uint inflationLower = (uint)*(int*)((byte*)rhs + 892);
            if (inflationLower != 0U)
            {
                AssignSetting(inflationLower, (ScoringSetting**)((byte*)s + 892));
            }

            uint inflationUpper = (uint)*(int*)((byte*)rhs + 896);
            if (inflationUpper != 0U)
            {
                AssignSetting(inflationUpper, (ScoringSetting**)((byte*)s + 896));
            }
        }

        return s;
    }

    /// <summary>
    /// Volume reuses the base level slots through ApplyDepthSettings, so it is scored the way
    /// compression depth is.
    /// </summary>
    internal unsafe static void ApplyVolumeGuideline(VentilationScore* s, ScoringVentilationGuideline_t* gl)
    {
        ApplyDepthSettings((ScoreBase*)s, (ScoringSettingFull_t*)gl);
    }

    /// <summary>
    /// The rate block starts at 32 of the ventilation guideline.
    /// </summary>
    internal unsafe static void ApplyVentilationRateGuideline(VentilationScore* s, ScoringVentilationGuideline_t* gl)
    {
        ApplyRateSettings((ScoreBase*)s, (ScoringSettingFull_t*)((byte*)gl + 32));
    }

    /// <summary>
    /// The release block starts at 96 of the ventilation guideline.
    /// </summary>
    internal unsafe static void ApplyVentilationReleaseGuideline(VentilationScore* s, ScoringVentilationGuideline_t* gl)
    {
        ApplyReleaseSettings((ScoreBase*)s, (ScoringSettingFull_t*)((byte*)gl + 96));
    }

    /// <summary>
    /// Inflation lower comes from the block at 128 into slot 892, upper from the block at 144 into
    /// slot 896.
    /// </summary>
    internal unsafe static void ApplyInflationGuideline(VentilationScore* s, ScoringVentilationGuideline_t* gl)
    {
        *(int*)((byte*)s + 892) = ConstructLowerSetting((ScoreBase*)s, *(int*)((byte*)s + 892),
            (ScoringSettingLower_t*)((byte*)gl + 128));
        *(int*)((byte*)s + 896) = ConstructUpperSetting((ScoreBase*)s, *(int*)((byte*)s + 896),
            (ScoringSettingUpper_t*)((byte*)gl + 144));
    }

    /// <summary>
    /// The short volume is widened to float for AddLevel; the volume count at 4 must be raised
    /// first.
    /// </summary>
    internal unsafe static void AddVolume(VentilationScore* s, short volume)
    {
        AddLevel((ScoreBase*)s, volume);
    }

    internal unsafe static void AddVentilationRate(VentilationScore* s, float rate)
    {
        AddRate((ScoreBase*)s, rate);
    }

    internal unsafe static void AddVentilationRelease(VentilationScore* s)
    {
        AddRelease((ScoreBase*)s);
    }

    internal unsafe static void AddVentilationsPerSet(VentilationScore* s, float numPerSet)
    {
        AddPerSet((ScoreBase*)s, numPerSet);
    }

    /// <summary>
    /// Both inflation reductions are running means over the count at 900, which the caller raises
    /// first; lower uses setting 892 and reduction 888, upper 896 and 884, with no moving window.
    /// </summary>
    internal unsafe static void AddInflationTime(VentilationScore* s, short inflationTime)
    {
        float time = inflationTime;
        *(float*)((byte*)s + 888) = UpdateReduction((ScoreBase*)s, (ScoringSetting*)*(int*)((byte*)s + 892),
            *(float*)((byte*)s + 888), *(ushort*)((byte*)s + 900), time);
        *(float*)((byte*)s + 884) = UpdateReduction((ScoreBase*)s, (ScoringSetting*)*(int*)((byte*)s + 896),
            *(float*)((byte*)s + 884), *(ushort*)((byte*)s + 900), time);
    }

    /// <summary>
    /// Defaults: int 1 at 0, byte 5 set, bytes 4, 6 and 7 clear.
    /// </summary>
    internal unsafe static DeviceProperties_t* ResetDeviceProperties(DeviceProperties_t* s)
    {
        *(int*)s = 1;
        *(sbyte*)((byte*)s + 4) = 0;
        *(sbyte*)((byte*)s + 5) = 1;
        *(sbyte*)((byte*)s + 6) = 0;
        *(sbyte*)((byte*)s + 7) = 0;
        return s;
    }

    /// <summary>
    /// A rate of −1 tells AddCompressionEvent there is no rate; the short at 12 starts at −1 and
    /// both flag bytes are clear.
    /// </summary>
    internal unsafe static CompressionEvent_t* ResetCompressionEvent(CompressionEvent_t* s)
    {
        *(float*)s = 0f;
        *(float*)((byte*)s + 4) = 0f;
        *(float*)((byte*)s + 8) = -1f;
        *(short*)((byte*)s + 12) = -1;
        *(sbyte*)((byte*)s + 14) = 0;
        *(sbyte*)((byte*)s + 15) = 0;
        return s;
    }

    /// <summary>
    /// Rate −1 skips the rate update, inflation time starts at −1 and volume at 0; the clear byte
    /// at 8 selects AddVentilationEvent's second branch.
    /// </summary>
    internal unsafe static VentilationEvent_t* ResetVentilationEvent(VentilationEvent_t* s)
    {
        *(float*)s = -1f;
        *(short*)((byte*)s + 4) = 0;
        *(short*)((byte*)s + 6) = -1;
        *(sbyte*)((byte*)s + 8) = 0;
        return s;
    }

    /// <summary>
    /// Bit 0 of flags decides whether the manager's memory is freed after DestroyScoringManager runs.
    /// </summary>
    internal unsafe static void* DeleteScoringManager(ScoringManager* s, uint flags)
    {
        DestroyScoringManager(s);
        if ((flags & 1U) != 0U)
        {
            delete(s);
        }

        return s;
    }

    /// <summary>
    /// uint.MaxValue means the reason has not been set.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDllMainReasonSet()
    {
        int isSet;
        if (__native_dllmain_reason == uint.MaxValue)
        {
            isSet = 0;
        }
        else
        {
            isSet = 1;
        }

        return isSet != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsProcessAttach()
    {
        // 1 is the process-attach reason and 0 process-detach, as in the Windows DllMain
        // convention.
        return __native_dllmain_reason == 1U;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsProcessDetach()
    {
        return __native_dllmain_reason == 0U;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsVcclritReasonSet()
    {
        int isSet;
        if (__native_vcclrit_reason == uint.MaxValue)
        {
            isSet = 0;
        }
        else
        {
            isSet = 1;
        }

        return isSet != 0;
    }

    /// <summary>
    /// False only when the DllMain reason is attach or detach and the vcclrit reason is unset;
    /// every other combination allows initialisation.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NativeReasonAllowsInit()
    {
        if (__native_dllmain_reason == uint.MaxValue) return true;
        if (__native_vcclrit_reason != uint.MaxValue) return true;
        if (__native_dllmain_reason != 1U && __native_dllmain_reason != 0U) return true;
        return false;
    }

    internal unsafe static int KeepAliveCookie(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsInitialization()
    {
        int needed;
        // Initialisation is needed when per-process initializers have not run yet, or when native
        // ones have not run yet and native startup has not begun.
        if ((HasPerProcessInitializers() && !perProcessInitialized) ||
            (HasNativeInitializers() && !nativeInitialized && __native_startup_state == __enative_startup_state.__uninitialized))
        {
            needed = 1;
        }
        else
        {
            needed = 0;
        }

        return needed != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsInitialized()
    {
        return defaultDomainEntered;
    }

    /// <summary>
    /// With 0 here, DomainUnload skips its work until initialisation sets the flag again.
    /// </summary>
    internal static void ResetModuleInitialized()
    {
        moduleInitialized = 0;
    }

    /// <summary>
    /// With 0 here, the next DomainUnload may run the app exit callback again.
    /// </summary>
    internal static void ResetExitCallbackRun()
    {
        exitCallbackRun = 0;
    }

    internal static void ResetDomainEntered()
    {
        domainEntered = false;
    }

    internal static void ResetAppDomainInitState()
    {
        appDomainInitState = CrtImplementationDetails.Progress.State.Uninitialized;
    }

    internal static void ResetVtableInitState()
    {
        vtableInitState = CrtImplementationDetails.Progress.State.Uninitialized;
    }

    internal static void ResetProcessInitState()
    {
        processInitState = CrtImplementationDetails.Progress.State.Uninitialized;
    }

    internal static void ResetNativeInitState()
    {
        nativeInitState = CrtImplementationDetails.Progress.State.Uninitialized;
    }

    /// <summary>
    /// The handle message is set before the step, so a failure inside it is reported with this text
    /// by InitializeLanguageSupport.
    /// </summary>
    internal unsafe static void InitializeDefaultDomain(CrtImplementationDetails.LanguageSupport* s)
    {
        SetHandleMessage((gcroot*)s, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        DefaultDomainInitialize();
    }

    /// <summary>
    /// The message is set before DomainUnload is added as the unload handler, for the same failure
    /// reporting.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static void RegisterUnloadEvents(CrtImplementationDetails.LanguageSupport* s)
    {
        SetHandleMessage((gcroot*)s, "The C++ module failed to load during registration for the unload events.\n");
        AddUnloadHandler(new EventHandler(DomainUnload));
    }

    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Clears the startup flags. _cexit runs and the startup state returns to uninitialised only
    /// when nativeInitializedFromCctor was set.
    /// </summary>
    internal unsafe static int ExitCallback(void* cookie)
    {
        _exit_callback();
        perProcessInitialized = false;
        if (nativeInitializedFromCctor)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            nativeInitializedFromCctor = false;
        }

        nativeInitialized = false;
        return 0;
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    internal static void DomainUnload(object source, EventArgs arguments)
    {
        if (moduleInitialized != 0 && Interlocked.Exchange(ref exitCallbackRun, 1) == 0)
        {
            // The decrement comes first, but DefaultDomainUninitialize runs after the exit callback
            // and only for the caller that brought the count to zero.
            bool lastReference = Interlocked.Decrement(ref domainCount) == 0;
            _app_exit_callback();
            if (lastReference)
            {
                DefaultDomainUninitialize();
            }
        }
    }

    /// <summary>
    /// A failure during cleanup goes to ThrowNestedModuleLoadException together with the exception
    /// that started it.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal unsafe static void Cleanup(CrtImplementationDetails.LanguageSupport* s, Exception innerException)
    {
        try
        {
            bool lastReference = Interlocked.Decrement(ref domainCount) == 0;
            RunAppExitCallback();
            if (lastReference)
            {
                DefaultDomainUninitialize();
            }
        }
        catch (Exception exception)
        {
            ThrowNestedModuleLoadException(innerException, exception);
        }
    }

    /// <summary>
    /// The increment runs in the finally of an empty try inside a constrained region, which a
    /// thread abort does not interrupt, so incremented is true exactly when domainCount was raised
    /// and Cleanup has to undo it.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal unsafe static void InitializeLanguageSupport(CrtImplementationDetails.LanguageSupport* s)
    {
        bool incremented = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetHandleMessage((gcroot*)s, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref domainCount);
                incremented = true;
            }

            // Each stage stores its own message on the handle before running, so a failure reports
            // the stage that was running.
            RunInitializationStages(s);
        }
        catch (Exception exception)
        {
            if (incremented)
            {
                Cleanup(s, exception);
            }

            // ThrowModuleLoadException receives the stage message last stored on the handle and the
            // exception.
            ThrowModuleLoadException(GetHandleMessage((gcroot*)s), exception);
        }
    }

    /// <summary>
    /// The handle is allocated with a null target; SetHandleMessage fills it in later.
    /// </summary>
    internal unsafe static CrtImplementationDetails.LanguageSupport* ConstructLanguageSupport(
        CrtImplementationDetails.LanguageSupport* s)
    {
        AllocHandle((gcroot*)s);
        return s;
    }

    /// <summary>
    /// Frees the handle; after this no message can be read from it.
    /// </summary>
    internal unsafe static void DestroyLanguageSupport(CrtImplementationDetails.LanguageSupport* s)
    {
        FreeHandle((gcroot*)s);
    }

    /// <summary>
    /// The handle is kept in the object's first 4 bytes as a 32-bit value.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static gcroot* AllocHandle(gcroot* s)
    {
        IntPtr handle = (IntPtr)GCHandle.Alloc(null);
        *(int*)s = (int)handle.ToPointer();
        return s;
    }

    /// <summary>
    /// Zeroes the word after freeing so the freed handle is not read again.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static void FreeHandle(gcroot* s)
    {
        IntPtr value = new IntPtr(*(int*)s);
        GCHandle gcHandle = (GCHandle)value;
        gcHandle.Free();
        *(int*)s = 0;
    }

    [DebuggerStepThrough]
    internal unsafe static gcroot* SetHandleMessage(gcroot* s, string message)
    {
        IntPtr value = new IntPtr(*(int*)s);
        GCHandle gcHandle = (GCHandle)value;
        gcHandle.Target = message;
        return s;
    }

    /// <summary>
    /// The cast succeeds for the strings SetHandleMessage stores and for a null target.
    /// </summary>
    internal unsafe static string GetHandleMessage(gcroot* s)
    {
        IntPtr value = new IntPtr(*(int*)s);
        GCHandle gcHandle = (GCHandle)value;
        return (string)gcHandle.Target;
    }

    /// <summary>
    /// Message string at 12, as in LogicErrorWhat.
    /// </summary>
    internal unsafe static sbyte* RuntimeErrorWhat(std.runtime_error* s)
    {
        return GetStringChars((std.basic_string*)((byte*)s + 12));
    }

    /// <summary>
    /// A nonzero result from registering the exit function ends the process through abort.
    /// </summary>
    internal unsafe static void _AtModuleExit_m(delegate*<void> pf)
    {
        if (_atexit_m_appdomain(pf) != 0)
        {
            abort();
        }
    }

    /// <summary>
    /// Node layout: next node at 0, facet at 4.
    /// </summary>
    internal unsafe static std._Fac_node* ConstructFacetNode(std._Fac_node* s, std._Fac_node* _Nextarg,
        std.locale.facet* _Facptrarg)
    {
        *(int*)s = (int)_Nextarg;
        *(int*)((byte*)s + 4) = (int)_Facptrarg;
        return s;
    }

    /// <summary>
    /// Pops every node from the head under the runtime lock, reading the next link before deleting
    /// the node. The lock is taken inside a finally, so locked is set exactly when the lock is held
    /// and the outer finally releases it.
    /// </summary>
    internal unsafe static void _Fac_tidy_m()
    {
        bool locked = false;
        int lockId = 0;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                EnterRuntimeLock(lockId);
                locked = true;
            }

            while (facetListHead != null)
            {
                std._Fac_node* node = facetListHead;
                facetListHead = (std._Fac_node*)*(int*)facetListHead;
                DeleteFacetNode(node, 1U);
            }
        }
        finally
        {
            if (locked)
            {
                ExitRuntimeLock(lockId);
            }
        }
    }

    /// <summary>
    /// Bit 0 of flags decides whether the node's memory is freed after DestroyFacetNode runs.
    /// </summary>
    internal unsafe static void* DeleteFacetNode(std._Fac_node* s, uint flags)
    {
        DestroyFacetNode(s);
        if ((flags & 1U) != 0U)
        {
            delete(s);
        }

        return s;
    }

    /// <summary>
    /// Registering into an empty list also schedules _Fac_tidy_m for module exit. Each 8-byte node
    /// is pushed on the head, so later facets are freed first.
    /// </summary>
    internal unsafe static void RegisterFacet(std.locale.facet* s)
    {
        if (facetListHead == null)
        {
            _AtModuleExit_m(&_Fac_tidy_m);
        }

        std._Fac_node* node = (std._Fac_node*)@new(8U);
        bool constructed = false;
        std._Fac_node* result;
        try
        {
            if (node != null)
            {
                *(int*)node = (int)facetListHead;
                *(int*)((byte*)node + 4) = (int)s;
                result = node;
                constructed = true;
            }
            else
            {
                result = null;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                delete(node);
            }
        }

        facetListHead = result;
    }

    [SpecialName]
    internal unsafe static std.p* AssignProxy(std.p* s, std.p* t)
    {
        return s;
    }

    /// <summary>
    /// Turns the stored address back into a GCHandle and returns it boxed, or null when none is
    /// stored.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static ValueType GetLockHandle()
    {
        if (lockHandle != null)
        {
            IntPtr value = new IntPtr(lockHandle);
            return (ValueType)GCHandle.FromIntPtr(value);
        }

        return null;
    }

    [DebuggerStepThrough]
    internal unsafe static void SetLockObject(object value)
    {
        lockHandle = null;
        SetAtExitLock(value);
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockInitialized()
    {
        int initialized;
        if (GetAtExitLock() == null)
        {
            initialized = 0;
        }
        else
        {
            initialized = 1;
        }

        return initialized != 0;
    }

    /// <summary>
    /// Creates the lock object on first use and resets the count to 0, so the first holder brings
    /// it to 1.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static void AddLockReference()
    {
        if (!IsLockInitialized())
        {
            object value = new object();
            lockHandle = null;
            SetAtExitLock(value);
            lockRefCount = 0;
        }

        lockRefCount = lockRefCount + 1;
    }

    [DebuggerStepThrough]
    internal static void ReleaseLockReference()
    {
        // The lock is released through ClearAtExitLock when the last reference goes.
        lockRefCount -= 1;
        if (lockRefCount == 0)
        {
            ClearAtExitLock();
        }
    }

    [DebuggerStepThrough]
    internal static void EnterLock()
    {
        Monitor.Enter(GetAtExitLock());
    }

    [DebuggerStepThrough]
    internal static void ExitLock()
    {
        Monitor.Exit(GetAtExitLock());
    }

    /// <summary>
    /// Unlike EnterLock, does nothing and returns false when no lock object exists.
    /// </summary>
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool result = false;
        if (IsLockInitialized())
        {
            Monitor.Enter(GetAtExitLock());
            result = true;
        }

        return result;
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool result = false;
        if (IsLockInitialized())
        {
            Monitor.Exit(GetAtExitLock());
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Each call adds a reference that ReleaseLock must later drop.
    /// </summary>
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool InitializeLock()
    {
        AddLockReference();
        return IsLockInitialized();
    }

    /// <summary>
    /// Same decrement-and-clear as ReleaseLockReference.
    /// </summary>
    [DebuggerStepThrough]
    internal static void ReleaseLock()
    {
        lockRefCount -= 1;
        if (lockRefCount == 0)
        {
            ClearAtExitLock();
        }
    }

    /// <summary>
    /// 128 bytes hold 32 four-byte function pointers, hence the size of 32; begin and end start
    /// equal, an empty list. Returns 0 and allocates nothing when the lock is not available.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_m()
    {
        int result = 0;
        if (InitializeLock())
        {
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            __onexitbegin_m = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size = 32U;
            result = 1;
        }

        return result;
    }

    /// <summary>
    /// Same set-up for the app-domain list, but it returns 1 whether or not the lock was available.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_app_domain()
    {
        if (InitializeLock())
        {
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32U;
        }

        return 1;
    }

    /// <summary>
    /// The module of the ThisModule type; ResolveMethodPointer resolves tokens through its handle.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// The pointer value is used as a metadata method token of this module and replaced by that
    /// method's entry point.
    /// </summary>
    [DebuggerStepThrough]
    internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        ModuleHandle moduleHandle = GetThisModuleHandle();
        RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle((int)(void*)methodToken);
        IntPtr intPtr = methodHandle.GetFunctionPointer();
        return (delegate*<void*>)intPtr.ToPointer();
    }
}
