using Xunit;

// The program keeps process-wide state (the resource registry, the developer settings file of the
// running program, the active services), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
