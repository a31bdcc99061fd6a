using System;

namespace ni.utils.log
{
    /// <summary>
    /// Marks a method whose log lines go to the Unity console only: NILogger does not keep them for the log file
    /// (NILoggerAppWindow) when this method is the one that logged.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = false)]
    public class LogUnityOnlyAttribute : Attribute
    {
        public LogUnityOnlyAttribute()
        {
        }
    }
}
