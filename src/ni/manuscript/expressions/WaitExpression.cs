/*
 * Waits for a delay by adding up frame times. unSerialize converts the "delay" text from
 * milliseconds to seconds once. Each execute adds that frame's deltaTime to myElapsed and finishes
 * when the sum reaches the delay. It then resets itself, so the same command waits the full delay
 * again if the script comes back to it.
 */
using ni.serialization;
using ni.utils.math;

namespace ni.manuscript.expressions
{
    /// <summary>
    /// Engine function "wait": finishes after "delay" milliseconds.
    /// {"function":"wait","delay":"1500"}
    /// </summary>
    public class WaitExpression : BaseFunctionExpression
    {
        /// <summary>
        /// The text is kept as it was read, so serialize writes back the original milliseconds.
        /// </summary>
        private string myDelay;
        private float myDelayFloat;
        private float myElapsed;

        public WaitExpression() : base("wait")
        {
        }

        public override IManuscriptExpression create()
        {
            return new WaitExpression();
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);

            if (!string.IsNullOrEmpty(myDelay))
            {
                serializer.add("delay", myDelay);
            }
        }

        public override void unSerialize(JsonSerializer serializer)
        {
            myDelay = serializer.getString("delay", "");
            // For example "1500" becomes 1.5 seconds, so deltaTime must be in seconds. An empty or
            // missing delay gives 0, and the command finishes on its first run.
            myDelayFloat = string.IsNullOrEmpty(myDelay) ? 0f : myDelay.ParseToFloat() / 1000f;

            base.unSerialize(serializer);
        }

        public override bool execute(Manuscript script, float deltaTime)
        {
            myElapsed += deltaTime;
            // With 1.5 s and frames of 0.5 s the sum reaches 1.5 on the third frame.
            if (myElapsed >= myDelayFloat)
            {
                // Resetting myElapsed here lets a goto loop reuse this command with a fresh wait.
                clear();
                return true;
            }

            return false;
        }

        public override void clear()
        {
            base.clear();
            myElapsed = 0f;
        }
    }
}
