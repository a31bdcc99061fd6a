using ni.serialization;

namespace Application
{
    /// <summary>
    /// Base of the property setters driven by a tween (Gameplay.MaterialColorTween, TransformMoveTween,
    /// RotateXTween, ScaleXTween...): bound to a target object, <c>Apply(value)</c> writes the tweened value
    /// into it, so <c>new TweenValueHandler(setter.Apply)</c> feeds it from a FloatTween.
    /// Subclasses add their own settings to serialize/unSerialize; the base has none.
    /// </summary>
    public abstract class PropertyTween
    {
        protected object target;

        public virtual void serialize(JsonSerializer serializer)
        {
        }

        public virtual void unSerialize(JsonSerializer serializer)
        {
        }

        public virtual PropertyTween Bind(object target)
        {
            this.target = target;
            return this;
        }

        public abstract void Apply(object value);
    }
}
