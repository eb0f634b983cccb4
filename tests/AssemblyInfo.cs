using Xunit;

// The engine loop, tickers, Lua state and scene registries are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
