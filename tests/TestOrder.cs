using Xunit;

// The engine stand-in's frame loop and the game's singletons are one per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
