using ni.game.tutorial;

namespace ni.manuscript.expressions.functions
{
    /// <summary>
    /// Manuscript function "closeTransparentFog": the counterpart of OpenTransparentFogScreen ("openTransparentFog") —
    /// closes the tutorial fog screen (TutorialManager.closeFogScreen: the keys are unblocked, the objects let through
    /// the fog, the tutorial box and the arrow go). The commands that close a tutorial (the engine library script
    /// "endTutorial", Config/engineScripts) end with it. {"function":"closeTransparentFog"}
    /// </summary>
    public class CloseTransparentFogScreen : BaseFunctionExpression
    {
        public CloseTransparentFogScreen() : base("closeTransparentFog")
        {
        }

        public override IManuscriptExpression create()
        {
            return new CloseTransparentFogScreen();
        }

        public override bool execute(Manuscript script, float deltaTime)
        {
            TutorialManager.closeFogScreen();
            return true;
        }
    }
}
