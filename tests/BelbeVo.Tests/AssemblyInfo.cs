using Xunit;

// The tests share the registry, ports and the program's shared instances: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
