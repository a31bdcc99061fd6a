using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

// The booted game is shared by the test classes (tests/Game/BootedGame.cs): run them in one order, by name, so that a
// run is the same run each time.
[assembly: TestCollectionOrderer("Tests.TestOrder", "Tests")]

namespace Tests
{
    public sealed class TestOrder : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            // Ordinal comparison, so the order does not depend on the machine's culture.
            return testCollections.OrderBy(collection => collection.DisplayName, StringComparer.Ordinal);
        }
    }
}
