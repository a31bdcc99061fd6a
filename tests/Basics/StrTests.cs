using System;
using ni.utils.str;
using Xunit;

namespace Tests.Basics
{
    public class StrTests
    {
        // text made at run time, so that the .NET string literal pool does not make it the same object
        private static string freshText(string prefix)
        {
            return prefix + "-" + Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void EqualTextGivesTheSameObject()
        {
            string text = freshText("intern");
            Str first = Str.create(text);
            // Built by concatenation, this is a different string object with the same text, so
            // Same proves lookup is by content.
            Str second = Str.create(string.Concat(text.Substring(0, 3), text.Substring(3)));
            Assert.Same(first, second);
            Assert.Equal(text, first.String);
            Assert.NotSame(first, Str.create(text + "x"));

            // the parts of split and the lower-case twin are interned too: callers compare them by reference
            Str pair = Str.create(text + ";B");
            Str[] parts = pair.split(';');
            Assert.Same(first, parts[0]);
            Assert.Same(Str.create("B"), parts[1]);
            Assert.Same(Str.create("b"), parts[1].toLower());

            // Empty text maps to the shared Str.Empty, and null gives null rather than a Str.
            Assert.Same(Str.Empty, Str.create(string.Empty));
            Assert.Null(Str.create(null));
        }

        [Fact]
        public void GetReturnsOnlyTextAlreadyCreated()
        {
            string text = freshText("never");
            // get only looks text up. It never creates a Str, so fresh text gives null.
            Assert.Null(Str.get(text));
            Assert.Null(Str.get(null));

            Str created = Str.create(text);
            Assert.Same(created, Str.get(text));
        }
    }
}
