using Xunit;

// The services registry (ServiceManager) and AppConfig.Current are global: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
