using Xunit;

// The service's classes work in the current directory, which is one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
