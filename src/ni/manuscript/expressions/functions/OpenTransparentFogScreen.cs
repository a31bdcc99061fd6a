/*
 * Opens the tutorial fog screen and starts the "start_tutorial" music without looping. It
 * completes in one call.
 */
using Application;
using ni.game.tutorial;
using ni.utils.calc;

namespace ni.manuscript.expressions.functions
{
    public class OpenTransparentFogScreen : BaseFunctionExpression
    {
        public OpenTransparentFogScreen() : base("openTransparentFog")
        {
        }

        public override IManuscriptExpression create()
        {
            return new OpenTransparentFogScreen();
        }
        
        public override bool execute(Manuscript script, float deltaTime)
        {
            // The fog screen opens before the music starts.
            TutorialManager.openFogScreen();
            Game2.GameRegistry.playMusic( "start_tutorial", false, 8, false );
            return true;
        }

    }
}
