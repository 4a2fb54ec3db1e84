using Xunit;

// Many clients keep their service address in static settings, so test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
