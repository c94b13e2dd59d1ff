using Xunit;

// The tests share the program's settings file and the engine stand-in's one solution, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
