// Stand-in for UnityEngine.ParticleSystem, its MinMaxCurve and MinMaxGradient: settings are kept, nothing is simulated.
namespace UnityEngine
{
    // Like Unity, adding a particle system brings its renderer along.
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed partial class ParticleSystem : Component
    {
        private bool m_Playing;

        // True from Play until Stop. Nothing is simulated, so a system that does not loop is not
        // stopped on its own when its duration has passed.
        public bool isPlaying => m_Playing;

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_Playing = true;
            }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.m_Playing = false;
            }
        }

        private ParticleSystem[] Systems(bool withChildren)
        {
            if (withChildren && gameObject != null)
            {
                ParticleSystem[] all = GetComponentsInChildren<ParticleSystem>();
                if (all != null && all.Length > 0)
                {
                    return all;
                }
            }
            return new[] { this };
        }

        // A value that is a constant, a random pick between two constants, a curve or a pick between two curves.
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                mode = ParticleSystemCurveMode.Constant;
                curveMultiplier = 0f;
                curveMin = null;
                curveMax = null;
                constantMin = 0f;
                constantMax = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                mode = ParticleSystemCurveMode.TwoConstants;
                curveMultiplier = 0f;
                curveMin = null;
                curveMax = null;
                constantMin = min;
                constantMax = max;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                mode = ParticleSystemCurveMode.Curve;
                curveMultiplier = multiplier;
                curveMin = null;
                curveMax = curve;
                constantMin = 0f;
                constantMax = 0f;
            }

            public ParticleSystemCurveMode mode { get; set; }

            public float curveMultiplier { get; set; }

            public AnimationCurve curveMin { get; set; }

            public AnimationCurve curveMax { get; set; }

            public float constantMin { get; set; }

            public float constantMax { get; set; }

            public float constant
            {
                get => constantMax;
                set => constantMax = value;
            }

            public AnimationCurve curve
            {
                get => curveMax;
                set => curveMax = value;
            }

            // What the modules' ...Multiplier properties read and write: the constant (the upper one for two
            // constants) in the constant modes, the curve multiplier in the curve modes.
            internal float multiplier
            {
                get
                {
                    return mode == ParticleSystemCurveMode.Curve || mode == ParticleSystemCurveMode.TwoCurves ? curveMultiplier : constantMax;
                }
            }

            internal MinMaxCurve WithMultiplier(float value)
            {
                MinMaxCurve result = this;
                if (mode == ParticleSystemCurveMode.Curve || mode == ParticleSystemCurveMode.TwoCurves)
                {
                    result.curveMultiplier = value;
                }
                else
                {
                    result.constantMax = value;
                }
                return result;
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        // A colour, a gradient, a pick between two colours or two gradients, or a random colour.
        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                mode = ParticleSystemGradientMode.Color;
                colorMin = new Color(0f, 0f, 0f, 0f);
                colorMax = color;
                gradientMin = null;
                gradientMax = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                mode = ParticleSystemGradientMode.Gradient;
                colorMin = new Color(0f, 0f, 0f, 0f);
                colorMax = new Color(0f, 0f, 0f, 0f);
                gradientMin = null;
                gradientMax = gradient;
            }

            public ParticleSystemGradientMode mode { get; set; }

            public Color colorMin { get; set; }

            public Color colorMax { get; set; }

            public Gradient gradientMin { get; set; }

            public Gradient gradientMax { get; set; }

            public Color color
            {
                get => colorMax;
                set => colorMax = value;
            }

            public Gradient gradient
            {
                get => gradientMax;
                set => gradientMax = value;
            }

            public static implicit operator MinMaxGradient(Gradient gradient)
            {
                return new MinMaxGradient(gradient);
            }
        }
    }
}
