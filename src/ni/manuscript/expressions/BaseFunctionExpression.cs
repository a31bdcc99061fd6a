namespace ni.manuscript.expressions
{
    /// <summary>
    /// Base of the manuscript functions that take no variable arguments (or read their own keys).
    /// </summary>
    public abstract class BaseFunctionExpression : BaseExpression
    {
        /// <summary>
        /// Each subclass passes its own fixed function name, for example "darkenAllObjects".
        /// </summary>
        protected BaseFunctionExpression(string name) : base(name)
        {
        }
    }
}
