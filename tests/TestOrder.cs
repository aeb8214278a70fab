using Xunit;

// The tests share one database and the server's background work on it: test classes run one after another, not side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
