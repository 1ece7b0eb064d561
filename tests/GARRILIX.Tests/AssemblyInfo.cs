// The app keeps its state in statics (Application.Current, repositories, Logger), so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
