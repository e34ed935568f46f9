using Xunit;

// The engine reads one configuration root per process and the tests share it: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
