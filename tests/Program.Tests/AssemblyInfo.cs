// The code under test keeps process-wide state (settings, base folder, shared database scope, language),
// so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
