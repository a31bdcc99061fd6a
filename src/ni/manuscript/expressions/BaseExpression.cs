/*
 * Holds a command's function name, which the constructor sets once, and gives defaults for the
 * rest of IManuscriptExpression. clone makes a memberwise copy, serialize writes only the name,
 * and unSerialize and clear do nothing. Subclasses supply create and execute, and call the base
 * serialize so that the name is written.
 */
using ni.serialization;

namespace ni.manuscript.expressions
{
    /// <summary>
    /// Base of all manuscript commands: holds the function name and writes it under the "function" key.
    /// </summary>
    public abstract class BaseExpression : IManuscriptExpression
    {
        public const string FUNCTION_KEY = "function";

        private readonly string myName;

        protected BaseExpression(string name)
        {
            myName = name;
        }

        public string getName()
        {
            return myName;
        }

        public abstract IManuscriptExpression create();

        public abstract bool execute(Manuscript script, float deltaTime);

        public virtual IManuscriptExpression clone()
        {
            // The copy is shallow, so a subclass that keeps reference-type run state shares it
            // with its clone unless it overrides this method.
            return (IManuscriptExpression)MemberwiseClone();
        }

        public virtual void serialize(JsonSerializer serializer)
        {
            serializer.add(FUNCTION_KEY, myName);
        }

        public virtual void unSerialize(JsonSerializer serializer)
        {
        }

        public virtual void clear()
        {
        }
    }
}
