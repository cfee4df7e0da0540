/*
 * Declares plain enums of option and job-state values, each numbered from zero in declared order.
 */
namespace PdfMnS
{
    internal enum WorkMode { Merge, Split }
    internal enum MergeOrder { Added, Name }
    internal enum SplitHow { Each, Odd, Even, Range }
    internal enum SplitOut { Collect, PerRange, PerPage }
    internal enum SaveMode { Same, Sub, Fixed }
    internal enum JobState { Wait, Running, Done, Failed, Stopped }
}
