using ni.serialization;

namespace ni.manuscript.expressions
{
    /// <summary>
    /// Base of the manuscript functions with up to two arguments and a result variable:
    /// keys "var1", "var2" (variable names or literal values, read with Manuscript.getVar) and "result" (variable name).
    /// </summary>
    public abstract class BinaryFunctionExpression : BaseFunctionExpression
    {
        public const string VAR1_KEY = "var1";
        public const string VAR2_KEY = "var2";
        public const string RESULT_KEY = "result";

        protected string myVar1;
        protected string myVar2;
        protected string myResultVarName;

        protected BinaryFunctionExpression(string name) : base(name)
        {
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);

            if (!string.IsNullOrEmpty(myVar1))
            {
                serializer.add(VAR1_KEY, myVar1);
            }

            if (!string.IsNullOrEmpty(myVar2))
            {
                serializer.add(VAR2_KEY, myVar2);
            }

            if (!string.IsNullOrEmpty(myResultVarName))
            {
                serializer.add(RESULT_KEY, myResultVarName);
            }
        }

        public override void unSerialize(JsonSerializer serializer)
        {
            myVar1 = serializer.getString(VAR1_KEY, "");
            myVar2 = serializer.getString(VAR2_KEY, "");
            myResultVarName = serializer.getString(RESULT_KEY, "");

            base.unSerialize(serializer);
        }
    }
}
