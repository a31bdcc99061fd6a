using System;
using Game;
using UnityEngine;

namespace ni.utils.math {
    /// <summary>
    /// Seeded generator: equal seeds give equal sequences. The value cached by normal() is part of
    /// that state.
    /// </summary>
    public class NIRandom
    {
        /// <summary>
        /// 2^32, which maps a 32-bit value into the unit range.
        /// </summary>
        private const float F_32_BIT = 4294967296.0f;

        // multiply with carry generator
        private UInt32 m_w;
        private UInt32 m_z;

        // cache for normally distributed random values
        private float myNormalCache;
        private bool myHasNormalCache;

        public NIRandom(bool twoSeeds = true, uint seed0 = 521288629, uint seed1 = 362436069)
        {
            if (twoSeeds)
            {
                this.m_w = seed0;
                this.m_z = seed1;
            }
            else
            {
                // Single-seed mode: the product wraps modulo 2^32 in unchecked arithmetic, and m_w
                // takes its upper 16 bits. Example: seed0 = 1 gives t = 1000000, m_w = 15, m_z =
                // 1000000.
                var t = seed0 * 1000000;
                m_w = t >> 16;
                m_z = t;
            }
        }

        /// <summary>
        /// Returns a random value following the triangular distribution.
        /// </summary>
        /// <param name="lower">The lower range bound.</param>
        /// <param name="mode">The mode bound.</param>
        /// <param name="upper">The upper range bound.</param>
        /// <returns>Distributed float value.</returns>
        public float triangular(float lower, float mode, float upper)
        {
            if (lower >= upper)
            {
                throw new ValidationException("Upper bound must be greater than lower bound.");
            }

            if (mode > upper || mode < lower)
            {
                throw new ValidationException("Mode must lie between the upper and lower limits.");
            }

            float width = upper - lower;
            float u = this.uniform();
            // (mode - lower) / width is the chance of landing below mode. Example: lower 0, mode
            // 2, upper 10, u = 0.1 is under 0.2 and gives sqrt(2) ≈ 1.41.
            if (u < (mode - lower) / width)
            {
                return lower + Mathf.Sqrt(u * width * (mode - lower));
            }
            return upper - Mathf.Sqrt((1 - u) * width * (upper - mode));
        }

        /// <summary>
        /// Returns a pseudo-random uniform float value between two bounds.
        /// </summary>
        /// <param name="lower">The lower bound of the range.</param>
        /// <param name="upper">The upper bound of the range.</param>
        /// <returns>Distributed float value.</returns>
        public float uniform(float lower = 0f, float upper = 1f)
        {
            if (lower >= upper)
            {
                throw new ValidationException("Upper bound must be greater than lower bound.");
            }

            // For every draw below uint.MaxValue, the +1 keeps the result above lower, so
            // Log(uniform()) stays finite.
            return (float)(get_unsigned_int() + 1u) * (upper - lower)
                / F_32_BIT + lower;
        }

        /// <summary>
        /// Returns a pseudo-random unsigned integer from the multiply with carry generator.
        /// </summary>
        /// <returns>Distributed uint value.</returns>
        public uint get_unsigned_int()
        {
            // Two 16-bit multiply-with-carry streams: the low half holds the product, the high
            // half the carry. The output puts m_z's low half on top of m_w's low half.
            m_z = 36969 * (m_z & 65535) + (m_z >> 16);
            m_w = 18000 * (m_w & 65535) + (m_w >> 16);
            return (m_z << 16) + (m_w & 65535);
        }

        /// <summary>
        /// Returns a random value following the gamma distribution according to
        /// Marsaglia and Tsang's 2000 method.
        /// </summary>
        /// <param name="shape">The shape parameter.</param>
        /// <param name="scale">The scale parameter.</param>
        /// <returns>Distributed float value.</returns>
        public float gamma(float shape, float scale)
        {
            if (shape <= 0)
            {
                throw new ValidationException("Shape must be strictly positive.");
            }

            // Shapes below 1 are drawn as gamma(1 + shape) times U^(1/shape), because the loop
            // below needs shape >= 1.
            if (shape < 1)
            {
                return scale * this.gamma(1f + shape, 1) * Mathf.Pow(this.uniform(), 1f / shape);
            }

            // shape >= 1
            float d = shape - (float)(1.0 / 3.0);
            float c = Mathf.Pow(9 * d, -0.5f);
            float v = 0f;
            bool accepted;
            // Rejection loop: each pass consumes a normal and possibly a uniform, so the number of
            // draws per call varies.
            do
            {
                float x = this.normal();
                accepted = false;
                // Keeps 1 + c*x positive so that v and Log(v) are defined; otherwise draw again.
                if (x > -1f / c)
                {
                    float u = this.uniform();
                    v = Mathf.Pow(1 + c * x, 3);
                    accepted = Mathf.Log(u) < 0.5 * Mathf.Pow(x, 2) + d * (1d - v + Mathf.Log(v));
                }
            } while (!accepted);

            return scale * d * v;
        }

        /// <summary>
        /// Returns a random value following the normal distribution according to
        /// the Box-Muller transform.
        /// </summary>
        /// <param name="mean">The mean.</param>
        /// <param name="standard_deviation">The standard deviation.</param>
        /// <returns>Distributed float value.</returns>
        public float normal(
            float mean = 0f,
            float standard_deviation = 1f
        )
        {
            if (standard_deviation <= 0)
            {
                throw new ValidationException("Standard deviation must be strictly positive.");
            }

            /* Can we slam on the brakes? if yes, use cache */
            if (this.myHasNormalCache)
            {
                // The cached value is unscaled and takes this call's mean and deviation, not those
                // of the call that made it.
                this.myHasNormalCache = false;
                return this.myNormalCache * standard_deviation + mean;
            }

            /* Otherwise compute two new values and use one */
            var x = this.uniform(0f, 1f);
            var y = this.uniform(0f, 1f);
            var r = Mathf.Sqrt(-2 * Mathf.Log(x));
            var fi = (float)(2.0 * Math.PI) * y;
            var out1 = r * Mathf.Cos(fi);
            this.myNormalCache = r * Mathf.Sin(fi);
            this.myHasNormalCache = true;

            return (out1) * standard_deviation + mean;
        }

        /// <summary>
        /// Returns a random value following the beta distribution.
        /// </summary>
        /// <param name="a">The alpha shape parameter.</param>
        /// <param name="b">The beta shape parameter.</param>
        /// <returns>Distributed float value.</returns>
        public float beta(float a, float b)
        {
            if (a <= 0 || b <= 0)
            {
                throw new ValidationException("Parameters must be strictly positive.");
            }

            var X = this.gamma(a, 1f);
            var Y = this.gamma(b, 1f);
            return X / (X + Y);
        }

        /// <summary>
        /// Returns a random value following the chi-square distribution.
        /// </summary>
        /// <param name="degrees_of_freedom">The degrees of freedom.</param>
        /// <returns>Distributed float value.</returns>
        public float chi_square(float degrees_of_freedom)
        {
            // The shape check happens in gamma, so degrees_of_freedom <= 0 throws there.
            return this.gamma(.5f * degrees_of_freedom, 2f);
        }

        /// <summary>
        /// Returns a random value following the inverse-gamma distribution.
        /// </summary>
        /// <param name="shape">The shape parameter.</param>
        /// <param name="scale">The scale parameter.</param>
        /// <returns>Distributed float value.</returns>
        public float inverse_gamma(float shape, float scale)
        {
            // The shape check is gamma's; scale enters as its reciprocal.
            return 1f / this.gamma(shape, 1f / scale);
        }

        /// <summary>
        /// Returns a random value following the Weibull distribution.
        /// </summary>
        /// <param name="shape">The shape parameter.</param>
        /// <param name="scale">The scale parameter.</param>
        /// <returns>Distributed float value.</returns>
        public float weibull(float shape, float scale)
        {
            if (shape <= 0 || scale <= 0)
            {
                throw new ValidationException("Shape and scale must be positive.");
            }

            // Inverse CDF: -Log(u) is an exponential draw, and it is zero when u is 1.
            return scale * Mathf.Pow(-Mathf.Log(this.uniform()), 1f / shape);
        }

        /// <summary>
        /// Returns a random value following the Cauchy distribution.
        /// </summary>
        /// <param name="median">The median.</param>
        /// <param name="scale">The scale parameter.</param>
        /// <returns>Distributed float value.</returns>
        public float cauchy(float median, float scale)
        {
            if (scale <= 0)
            {
                throw new ValidationException("Scale must be positive.");
            }

            // The angle spans (-pi/2, pi/2]. Example: u = 0.75 gives tan(pi/4) = 1, so the result
            // is median + scale.
            return median + scale * Mathf.Tan((float)Math.PI * (this.uniform() - .5f));
        }

        /// <summary>
        /// Returns a random value following the Student's t distribution.
        /// </summary>
        /// <param name="degrees_of_freedom">The degrees of freedom.</param>
        /// <returns>Distributed float value.</returns>
        public float student_t(float degrees_of_freedom)
        {
            if (degrees_of_freedom <= 0)
            {
                throw new ValidationException("Degrees of freedom must be positive.");
            }

            // A standard normal divided by the square root of chi-square over its degrees of
            // freedom.
            return this.normal(0, 1) / Mathf.Pow(this.chi_square(degrees_of_freedom) / degrees_of_freedom, .5f);
        }

        /// <summary>
        /// Returns a random value following the Laplace distribution.
        /// </summary>
        /// <param name="mean">The location parameter.</param>
        /// <param name="scale">The scale parameter.</param>
        /// <returns>Distributed float value.</returns>
        public float laplace(float mean, float scale)
        {
            // u supplies only the sign and v the size. Log(1 - v) is never positive, so a negative
            // u yields a value above mean.
            var u = this.uniform(-0.5f, 0.5f);
            var v = this.uniform();
            int sign = u < 0 ? -1 : 1;
            return mean +
                sign * scale * Mathf.Log(1f - v);
        }

        /// <summary>
        /// Returns a random value following the log-normal distribution.
        /// </summary>
        /// <param name="mu">The location parameter.</param>
        /// <param name="sigma">The scale parameter.</param>
        /// <returns>Distributed float value.</returns>
        public float log_normal(float mu, float sigma)
        {
            // mu and sigma belong to the underlying normal, so sigma <= 0 throws there.
            return Mathf.Exp(this.normal(mu, sigma));
        }
    }
}
