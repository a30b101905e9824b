using System.Runtime.InteropServices;

namespace ScoringLibrary
{
    // Native layouts that Module1 reaches only through byte offsets. Sizes follow the highest
    // offset each one is touched at (32-bit pointers, stored as ints); by-value copies of the
    // setting blocks rely on them.

    [StructLayout(LayoutKind.Sequential, Size = 884)]
    internal struct ScoreBase
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 936)]
    internal struct CompressionScore
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 904)]
    internal struct VentilationScore
    {
    }

    /// <summary>
    /// Weighting at 0, flags at 4..8, the setting blocks at 12, 28 and 60, the compression score
    /// at 92 and the ventilation score at 1232.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 2136)]
    internal struct ScoringManager
    {
    }

    /// <summary>
    /// Weight at 4 and the curve at 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct ScoringSetting
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct Sigmoid_S_Shape
    {
    }

    /// <summary>
    /// Low limit short at 0, high limit short at 2, weight at 4, sigmoid width at 8 and the
    /// enable byte at 12.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct ScoringSettingLower_t
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct ScoringSettingUpper_t
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct ScoringSettingFull_t
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 132)]
    internal struct ScoringSettingBins_t
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 212)]
    internal struct ScoringCompressionGuideline_t
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 160)]
    internal struct ScoringVentilationGuideline_t
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 212)]
    internal struct ScoringGuideline_t
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct CompressionEvent_t
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct VentilationEvent_t
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct ErrorValuePair_t
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct DeviceProperties_t
    {
    }

    /// <summary>
    /// What getWorstErrorEnum reports; 0 is no error.
    /// </summary>
    internal enum ErrorTypeEnum
    {
        NoError = 0,
        CompressionTooShallow = 1,
        CompressionTooDeep = 2,
        CompressionRateTooSlow = 3,
        CompressionRateTooFast = 4,
        CompressionLeaning = 5,
        CompressionHandPosition = 6,
        FlowFractionTooLow = 7,
        TooFewCompressionsPerSet = 8,
        TooManyCompressionsPerSet = 9,
        VentilationVolumeTooLow = 10,
        VentilationVolumeTooHigh = 11,
        VentilationRateTooSlow = 12,
        VentilationRateTooFast = 13,
        TooFewVentilationsPerSet = 14,
        TooManyVentilationsPerSet = 15
    }

    /// <summary>
    /// Algorithm 6 is the only value the scores tell apart: with it, a score without events is
    /// -1 (not scored) and compression-only and ventilation-only sessions are recognised.
    /// </summary>
    internal enum AlgorithmEnum
    {
        Standard = 0,
        SessionBased = 6
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct gcroot
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct _s__ThrowInfo
    {
    }

    /// <summary>
    /// The exception record and context pointers, 32-bit.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct _EXCEPTION_POINTERS
    {
    }

    internal static class CrtImplementationDetails
    {
        [StructLayout(LayoutKind.Sequential, Size = 4)]
        internal struct LanguageSupport
        {
        }

        internal static class Progress
        {
            internal enum State
            {
                Uninitialized,
                Started,
                Completed
            }
        }

        internal class ThisModule
        {
        }
    }

    /// <summary>
    /// The standard-library types, 32-bit. Vectors hold the proxy at 0, the allocator at 8 and
    /// begin, end and capacity end at 12, 16 and 20; iterators hold the proxy and the element
    /// pointer.
    /// </summary>
    internal static class std
    {
        [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct exception { }
        [StructLayout(LayoutKind.Sequential, Size = 40)] internal struct logic_error { }
        [StructLayout(LayoutKind.Sequential, Size = 40)] internal struct runtime_error { }
        [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct basic_string { }

        internal static class locale
        {
            [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct facet { }
        }

        [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct _Fac_node { }
        [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _Aux_cont { }
        [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _Container_base_aux { }
        [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _Iterator_base_aux { }

        [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct ByteVector { }
        [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct CompressionEventVector { }
        [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct VentilationEventVector { }
        [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct FloatVector { }
        [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct ErrorPairVector { }

        [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ByteIterator { }
        [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ErrorPairIterator { }
        [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ErrorPairConstIterator { }

        [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct bi { }
        [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct bj { }
        [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct bk { }
        [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct ErrorPairVectorBase { }
        [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct bp { }
        [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct bq { }
        [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct br { }
        [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct bs { }
        [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct n { }
        [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct o { }
        [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct p { }
        [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct cf { }
        [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct cg { }

        internal struct ErrorPairAllocator { }
        internal struct CompressionEventAllocator { }
        internal struct AuxContainerAllocator { }
        internal struct VentilationEventAllocator { }
        internal struct FloatAllocator { }
        internal struct forward_iterator_tag { }
        internal struct random_access_iterator_tag { }
        internal struct _Different_checked_iterator_base_type_tag { }
        internal struct _Unchanged_checked_iterator_base_type_tag { }
        internal struct _Undefined_move_tag { }
        internal struct _Scalar_ptr_iterator_tag { }
        internal struct _Nonscalar_ptr_iterator_tag { }
    }
}
