using Xunit;

// The library keeps its export folder and backup versions in singletons, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
