/*
 * Checks KeyValueMap with both a reference and a value type. put replaces the value on a repeated
 * key, and get gives default(V) for missing or null keys. containsKey reports stored nulls as
 * present, and remove returns whether anything was removed.
 */
using App.Trees;
using Xunit;

namespace Tests.Basics
{
    public class KeyValueMapTests
    {
        [Fact]
        public void KeepsWhatItIsGivenAndGivesDefaultForMissingKeys()
        {
            var names = new KeyValueMap<string, string>();
            var counts = new KeyValueMap<string, int>();

            names.put("a", "first");
            // The second put on "a" replaces its value, so after "b" is added Count is 2, not 3.
            names.put("a", "second");
            names.put("b", null);
            counts.put("c", 3);
            Assert.Equal("second", names.get("a"));
            Assert.Equal(2, names.Count);

            // a missing (or null) key reads as default instead of throwing
            Assert.Null(names.get("missing"));
            Assert.Null(names.get(null));
            Assert.Equal(0, counts.get("missing"));
            Assert.Equal(3, counts.get("c"));

            // a stored null still counts as present
            Assert.True(names.containsKey("b"));
            Assert.False(names.containsKey("missing"));

            Assert.True(names.remove("a"));
            // A second remove of the same key returns false, and remove(null) also returns false
            // rather than throwing.
            Assert.False(names.remove("a"));
            Assert.False(names.remove(null));
            Assert.Null(names.get("a"));
            Assert.False(names.containsKey("a"));
            Assert.Equal(1, names.Count);
        }
    }
}
