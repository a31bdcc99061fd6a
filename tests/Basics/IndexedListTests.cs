/*
 * Exercises IndexedList as a growable, index-addressed list. Set past the end pads the gap with
 * default holes, Get and GetOrDefault read slots, and RemoveAt, remove and clear shrink it, with
 * Count checked after each step.
 */
using App.Trees;
using Xunit;

namespace Tests.Basics
{
    public class IndexedListTests
    {
        [Fact]
        public void SetBeyondTheEndGrowsAndHolesGiveDefault()
        {
            // as Game2.RegisterGameplayMode fills its mode tables by index
            var list = new IndexedList<string>(1);
            // A capacity of 1 does not limit Set: writing index 3 grows Count to 4 and leaves
            // slots 0 to 2 null.
            list.Set(3, "d");
            Assert.Equal(4, list.Count());
            Assert.Null(list.Get(1));
            Assert.Equal("d", list.Get(3));
            // GetOrDefault gives null both for index 4, one past the last slot, and for -1.
            Assert.Null(list.GetOrDefault(4));
            Assert.Null(list.GetOrDefault(-1));

            list.Set(0, "a");
            list.Add("e");
            Assert.Equal(5, list.Count());
            Assert.Equal("e", list.Get(4));
            Assert.Equal(4, list.IndexOf("e"));
        }

        [Fact]
        public void RemoveShiftsTheRestAndLeavesNoStaleItems()
        {
            var list = new IndexedList<string>(4);
            list.Add("a");
            list.Add("b");
            list.Add("c");

            Assert.Equal("a", list.RemoveAt(0));
            Assert.Equal(2, list.Count());
            Assert.Equal("b", list.Get(0));
            Assert.Equal("c", list.Get(1));
            // An index past the count returns null and leaves Count at 2.
            Assert.Null(list.RemoveAt(5));
            Assert.Equal(2, list.Count());

            Assert.True(list.remove("c"));
            Assert.False(list.remove("c"));
            Assert.Equal(1, list.Count());

            // a slot freed by a remove or a clear reads as a hole when the list grows over it again
            list.Set(3, "d");
            Assert.Null(list.Get(1));
            list.clear();
            Assert.True(list.IsEmpty());
            list.Set(2, "x");
            Assert.Null(list.Get(0));
            Assert.Null(list.Get(1));
        }
    }
}
