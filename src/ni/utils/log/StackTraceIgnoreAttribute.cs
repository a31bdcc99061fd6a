using System;

namespace ni.utils.log
{
    /// <summary>
    /// Marks a logging helper (a method that only passes its message on to NILogger, like Application.Logger.Log):
    /// NILogger skips it when it looks for the method that logged, so a line names the real caller.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = false)]
    public class StackTraceIgnoreAttribute : Attribute
    {
        public StackTraceIgnoreAttribute()
        {
        }
    }
}
