using Xunit;

// The launcher keeps its state in singletons (ServerController.Instance, SDKController.Instance).
[assembly: CollectionBehavior(DisableTestParallelization = true)]
