using Xunit;

// The engine stand-in holds one running game at a time, so tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
