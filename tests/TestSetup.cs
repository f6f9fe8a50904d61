using Xunit;

// The engine stand-in and the game keep process-wide statics: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
