namespace ni.manuscript.expressions
{
    /// <summary>
    /// Engine function "set": the "result" variable takes the value of "var1" (a literal value or another variable).
    /// {"function":"set","var1":"3","result":"count"}
    /// </summary>
    public class SetVarExpression : BinaryFunctionExpression
    {
        public SetVarExpression() : base("set")
        {
        }

        public override IManuscriptExpression create()
        {
            return new SetVarExpression();
        }

        public override bool execute(Manuscript script, float deltaTime)
        {
            script.getVar(myResultVarName).setValue(script.getVar(myVar1));
            return true;
        }
    }
}
