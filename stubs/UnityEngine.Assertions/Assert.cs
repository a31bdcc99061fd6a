// Stand-in for UnityEngine.Assertions: src only imports the namespace (nothing in it is called).
using System;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
    }
}
