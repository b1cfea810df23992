// The engine stand-in's player loop is global: test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
