// Stand-in for UnityEngine.AsyncOperation: an operation that is already complete (loads and unloads here are synchronous).
namespace UnityEngine
{
    public class AsyncOperation
    {
    }
}
