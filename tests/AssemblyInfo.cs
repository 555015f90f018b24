using Xunit;

// The programs read their files from the working folder (D:\Platinum under Mono's MONO_IOMAP): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
