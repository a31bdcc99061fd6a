namespace App.Trees
{
    /// <summary>
    /// An immutable pair of two values.
    /// A()/GetFirst()/getName() give the first, a()/GetSecond() the second.
    /// </summary>
    public class AlphaPair<TFirst, TSecond>
    {
        private readonly TFirst myFirst;

        private readonly TSecond mySecond;

        public AlphaPair(TFirst first, TSecond second)
        {
            this.myFirst = first;
            this.mySecond = second;
        }

        public TFirst GetFirst()
        {
            return myFirst;
        }

        public TSecond GetSecond()
        {
            return mySecond;
        }

        public TFirst A() { return myFirst; }

        public TSecond a() { return mySecond; }

        /// <summary>
        /// The first value, when it names the pair (resource name and amount).
        /// </summary>
        public TFirst getName() { return myFirst; }
    }
}
