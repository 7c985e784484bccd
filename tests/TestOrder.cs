using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

// The engine stand-in's frame loop and the game's singletons are one per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
// The database is read once per process, on the title screen's first visit: the boot's test class runs first.
[assembly: TestCollectionOrderer("BootFirst", "Tests")]

public class BootFirst : ITestCollectionOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
    {
        return testCollections.OrderBy(c => c.DisplayName.EndsWith(" BootTests") ? 0 : 1).ThenBy(c => c.DisplayName, StringComparer.Ordinal);
    }
}
