using Application;
using ni.game.tutorial;
using ni.utils;

namespace ni.manuscript.expressions.functions
{
    /// <summary>
    /// Manuscript function "removeDarkenAllObjects": the counterpart of DarkenAllObjects — takes the darkening off
    /// every rendered entity, leaves the darken mode and fires DarkenEvent(false).
    /// </summary>
    public class RemoveDarkenAllObjects : BaseFunctionExpression
    {
        public RemoveDarkenAllObjects() : base("removeDarkenAllObjects")
        {
        }

        public override IManuscriptExpression create()
        {
            return new RemoveDarkenAllObjects();
        }

        public override bool execute(Manuscript script, float deltaTime)
        {
            var entities = EntityUtils.EntitiesWithRendererComponent;
            for (int i = 0; i < entities.Count; i++)
            {
                EntityUtils.removeDarken(entities[i]);
            }

            TutorialManager.isDarkenMode = false;
            Game2.Events.fireEvent<DarkenEvent>(new DarkenEvent(false));

            return true;
        }
    }
}
