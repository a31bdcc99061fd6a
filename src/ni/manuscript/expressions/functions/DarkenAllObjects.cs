/*
 * Switches the scene into darken mode. It applies the tutorial darken colour to every entity that
 * has a renderer component, sets TutorialManager's darken flag and fires a DarkenEvent with true.
 * It completes in one call.
 */
using Application;
using ni.events;
using ni.game.based;
using ni.game.tutorial;
using ni.utils;

namespace ni.manuscript.expressions.functions
{
    public class DarkenAllObjects : BaseFunctionExpression
    {
        public DarkenAllObjects() : base("darkenAllObjects")
        {
        }

        public override IManuscriptExpression create()
        {
            return new DarkenAllObjects();
        }

        public override bool execute(Manuscript script, float deltaTime)
        {
            var entities = EntityUtils.EntitiesWithRendererComponent;
            for (int i = 0; i < entities.Count; i++)
            {
                // Each renderer entity gets the darken colour before the flag is set and the event
                // is fired.
                TutorialManager.setDarkenHSBA(entities[i]);
            }
            
            // The flag is set before the event fires, so listeners that read
            // TutorialManager.isDarkenMode already see true.
            TutorialManager.isDarkenMode = true;
            Game2.Events.fireEvent<DarkenEvent>( new DarkenEvent(true) );
            
            return true;
        }
    }
}
