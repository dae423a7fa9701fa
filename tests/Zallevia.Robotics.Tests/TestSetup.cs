using Xunit;

// The stand-in host's components are one per process, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
