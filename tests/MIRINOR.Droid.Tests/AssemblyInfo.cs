// The device and the app keep static state (the running device, the registries): one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
