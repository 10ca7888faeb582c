// The library keeps static state (registries, settings, the AMS URL): run the tests one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
