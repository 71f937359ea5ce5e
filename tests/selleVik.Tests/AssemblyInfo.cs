using Xunit;

// The tests share process-wide state (the current folder, static settings, the registry).
[assembly: CollectionBehavior(DisableTestParallelization = true)]
