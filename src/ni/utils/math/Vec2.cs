/*
 * Provides mutable double-precision 2D and 3D vector classes and a static VectorMath helper that
 * does arithmetic on them. Each vector lazily caches its length and squared length, using -1 as a
 * not-yet-computed marker that every setter restores, so coordinate changes must go through setX,
 * setY, setZ or set to keep the caches right. Most VectorMath operations take an optional result
 * vector: null allocates a new one, while an existing vector is overwritten and returned. Inputs
 * are read into locals before the result is written, so the result may be the same object as an
 * input.
 */
using System;
using UnityEngine;

namespace ni.utils.math
{
    #region classes

    public class Vec2: ICloneable
    {
        private double myX;
        private double myY;
        /// <summary>
        /// -1 means not yet computed; real lengths are never negative, so the marker cannot clash
        /// with a cached value.
        /// </summary>
        private double myLength;
        private double mySqrLength;
        /// <summary>
        /// Set by normalize() and cleared by every setter, including the ones normalize() itself
        /// calls before it sets the flag.
        /// </summary>
        private bool myNormalised;


        /// <summary>
        /// Coordinates and both caches start at 0, which is already correct for the zero vector, so
        /// no -1 marker is needed.
        /// </summary>
        public Vec2()
        { }

        public Vec2(double x, double y)
        {
            setX(x);
            setY(y);
        }

        /// <summary>
        /// Copies only the coordinates; the caches and the normalized flag start fresh.
        /// </summary>
        public Vec2(Vec2 p)
        {
            setX(p.myX);
            setY(p.myY);
        }

        public double getX()
        {
            return myX;
        }

        public void setX(double x)
        {
            myX = x;
            // Resetting the caches here is what keeps length() and lengthSqr() correct after a
            // coordinate changes.
            myLength = -1;
            mySqrLength = -1;
            myNormalised = false;
        }

        public double getY()
        {
            return myY;
        }

        public void setY(double y)
        {
            myY = y;
            myLength = -1;
            mySqrLength = -1;
            myNormalised = false;
        }

        public bool isNormalized()
        {
            return myNormalised;
        }

        /// <summary>
        /// Divides each coordinate by the length, e.g. (3, 4) has length 5 and becomes (0.6, 0.8);
        /// it mutates this vector and returns it for chaining.
        /// </summary>
        public Vec2 normalize()
        {
            var sqr = length();
            // A zero vector stays at zero, which avoids dividing by zero, yet it is still flagged
            // as normalized below.
            if (sqr != 0)
            {
                set(myX / sqr, myY / sqr);
            }
            // Must come after set(), which clears the flag; set() also clears the caches, so the
            // next length() recomputes a value of roughly 1.
            myNormalised = true;
            return this;
        }

        public void setAs(Vec2 point)
        {
            setX(point.getX());
            setY(point.getY());
        }

        public void set(double dx, double dy)
        {
            setX(dx);
            setY(dy);
        }

        public double length()
        {
            // Computed from lengthSqr() on first use and reused until a setter resets it.
            if (myLength < 0)
            {
                myLength = Math.Sqrt(lengthSqr());
            }

            return myLength;
        }

        public double lengthSqr()
        {
            if (mySqrLength < 0)
            {
                // For (3, 4) this caches 25.
                mySqrLength = myX * myX + myY * myY;
            }
            return mySqrLength;
        }

        /// <summary>
        /// The copy never carries the normalized flag, because the constructor goes through the
        /// setters.
        /// </summary>
        public object Clone()
        {
            return new Vec2(myX, myY);
        }
    }

    /// <summary>
    /// Uses the same caching scheme as Vec2 with a third coordinate; every setter clears both
    /// caches and the flag.
    /// </summary>
    public class Vec3 : ICloneable
    {
        private double myX;
        private double myY;
        private double myZ;
        private double myLength;
        private double mySqrLength;
        private bool myNormalised;


        public Vec3()
        {}

        public Vec3(double x, double y, double z)
        {
            setX(x);
            setY(y);
            setZ(z);
        }

        public double getX()
        {
            return myX;
        }

        public void setX(double x)
        {
            myX = x;
            mySqrLength = -1;
            myLength = -1;
            myNormalised = false;
        }

        public double getY()
        {
            return myY;
        }

        public void setY(double y)
        {
            myY = y;
            mySqrLength = -1;
            myLength = -1;
            myNormalised = false;
        }

        public double getZ()
        {
            return myZ;
        }

        public void setZ(double z)
        {
            myZ = z;
            mySqrLength = -1;
            myLength = -1;
            myNormalised = false;
        }

        public bool isNormalized()
        {
            return myNormalised;
        }

        /// <summary>
        /// Behaves like Vec2.normalize(): zero stays zero but is flagged, and the flag is set only
        /// after set() has cleared it.
        /// </summary>
        public Vec3 normalize()
        {
            var sqr = length();
            if (sqr != 0)
            {
                set(myX / sqr, myY / sqr, myZ / sqr);
            }
            myNormalised = true;
            return this;
        }

        public void setAs(Vec3 point)
        {
            setX(point.getX());
            setY(point.getY());
            setZ(point.getZ());
        }

        public void set(double dx, double dy, double dz)
        {
            setX(dx);
            setY(dy);
            setZ(dz);
        }

        public double length()
        {
            if (myLength < 0)
            {
                myLength = Math.Sqrt(lengthSqr());
            }

            return myLength;
        }

        public double lengthSqr()
        {
            if (mySqrLength < 0)
            {
                mySqrLength = myX * myX + myY * myY + myZ * myZ;
            }
            return mySqrLength;
        }

        public object Clone()
        {
            return new Vec3(myX, myY, myZ);
        }
    }

    #endregion

    #region class VectorMath

    /// <summary>
    /// Holds only static members; the optional result parameter of each operation decides between
    /// allocating and overwriting.
    /// </summary>
    public abstract class VectorMath
    {
        #region 3d

        /// <summary>
        /// Shared by add and sub: the flag selects a + b or a − b. All six components are read
        /// before result is written, so result may be a or b.
        /// </summary>
        private static Vec3 _add(Vec3 a, Vec3 b, Vec3 result, bool addition)
        {
            double ax = a.getX();
            double ay = a.getY();
            double az = a.getZ();
            double bx = b.getX();
            double by = b.getY();
            double bz = b.getZ();
            if (result == null)
            {
                result = new Vec3();
            }

            if (addition)
            {
                result.set(ax + bx, ay + by, az + bz);
            }
            else
            {
                result.set(ax - bx, ay - by, az - bz);
            }

            return result;
        }

        public static Vec3 add(Vec3 a, Vec3 b, Vec3 result)
        {
            return _add(a, b, result, true);
        }

        public static Vec3 add(Vec3 a, Vec3 b)
        {
            return _add(a, b, null, true);
        }

        public static Vec3 sub(Vec3 a, Vec3 b, Vec3 result)
        {
            return _add(a, b, result, false);
        }

        public static Vec3 sub(Vec3 a, Vec3 b)
        {
            return _add(a, b, null, false);
        }

        public static Vec3 mul(Vec3 a, double M, Vec3 result)
        {
            double ax = a.getX();
            double ay = a.getY();
            double az = a.getZ();
            if (result == null)
            {
                result = new Vec3();
            }
            result.set(ax * M, ay * M, az * M);
            return result;
        }

        public static Vec3 mul(Vec3 a, double M)
        {
            return mul(a, M, null);
        }

        /// <summary>
        /// Leaves a unchanged unless result is a itself, in which case a is normalized in place.
        /// </summary>
        public static Vec3 normalize(Vec3 a, Vec3 result)
        {
            if (a == result)
            {
                result.normalize();
                return result;
            }
            else
            {
                double ax = a.getX();
                double ay = a.getY();
                double az = a.getZ();
                if (result == null)
                {
                    // With no result, a clone of a is normalized, e.g. (0, 3, 4) yields a new (0,
                    // 0.6, 0.8).
                    result = (Vec3)a.Clone();
                }
                else
                {
                    result.set(ax, ay, az);
                }
                result.normalize();
                return result;
            }
        }

        public static Vec3 normalize(Vec3 a)
        {
            return normalize(a, null);
        }

        /// <summary>
        /// Skips the square root, so it suits comparing distances.
        /// </summary>
        public static double distanceSqr(Vec3 a, Vec3 b)
        {
            var dx = a.getX() - b.getX();
            var dy = a.getY() - b.getY();
            var dz = a.getZ() - b.getZ();

            return dx * dx + dy * dy + dz * dz;
        }

        public static double distance(Vec3 a, Vec3 b)
        {
            var dx = a.getX() - b.getX();
            var dy = a.getY() - b.getY();
            var dz = a.getZ() - b.getZ();
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public static double distance(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            var dx = x1 - x2;
            var dy = y1 - y2;
            var dz = z1 - z2;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public static double dot(Vec3 a, Vec3 b)
        {
            return a.getX() * b.getX() + a.getY() * b.getY() + a.getZ() * b.getZ();
        }

        /// <summary>
        /// Returns the multiple of b that equals a's projection onto b: a = (2, 2, 0) and b = (1,
        /// 0, 0) give 2. A zero b gives 0 / 0, which is NaN in double arithmetic.
        /// </summary>
        public static double projection(Vec3 a, Vec3 b)
        {
            return dot(a, b) / dot(b, b);
        }

        public static double angleRad(Vec3 a, Vec3 b)
        {
            // The cosine is clamped to [-1, 1] because rounding can push it slightly outside,
            // where Math.Acos returns NaN; two equal vectors give about 1 and so an angle of 0.
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, dot(a, b) / (a.length() * b.length()))));
        }

        public static double angleDeg(Vec3 a, Vec3 b)
        {
            return angleRad(a, b) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Components are copied into locals first because result is written one coordinate at a
        /// time and may be a or b.
        /// </summary>
        public static Vec3 cross(Vec3 a, Vec3 b, Vec3 result)
        {
            double ax = a.getX();
            double ay = a.getY();
            double az = a.getZ();
            double bx = b.getX();
            double by = b.getY();
            double bz = b.getZ();
            if (result == null)
            {
                result = new Vec3();
            }

            result.setX((ay * bz) - (az * by));
            result.setY((az * bx) - (ax * bz));
            result.setZ((ax * by) - (ay * bx));
            return result;
        }

        public static Vec3 cross(Vec3 a, Vec3 b)
        {
            return cross(a, b, null);
        }

        /// <summary>
        /// Returns the unnormalized cross product of b − a and c − a; its length is twice the
        /// triangle's area, and swapping b and c flips its direction.
        /// </summary>
        public static Vec3 getTriangleNormal(Vec3 a, Vec3 b, Vec3 c, Vec3 result)
        {
            Vec3 vecAB = sub(b, a);
            Vec3 vecBC = sub(c, a);
            return cross(vecAB, vecBC, result);
        }

        public static Vec3 getTriangleNormal(Vec3 a, Vec3 b, Vec3 c)
        {
            Vec3 vecAB = sub(b, a);
            Vec3 vecBC = sub(c, a);
            // Writes into the temporary vecAB to avoid a third allocation; cross reads both inputs
            // before writing, so vecAB can also be the output.
            return cross(vecAB, vecBC, vecAB);
        }

        public static Vec3 negate(Vec3 a)
        {
            return negate(a, null);
        }

        public static Vec3 negate(Vec3 a, Vec3 result)
        {
            var ax = a.getX();
            var ay = a.getY();
            var az = a.getZ();
            if (result == null)
            {
                result = new Vec3(-ax, -ay, -az);
            }
            else
            {
                result.set(-ax, -ay, -az);
            }
            return result;
        }

        #endregion

        #region 2d

        /// <summary>
        /// The 2D counterpart of the 3D _add: both inputs are read before writing, so result may be
        /// either of them.
        /// </summary>
        private static Vec2 _add(Vec2 a, Vec2 b, Vec2 result, bool addition)
        {
            double ax = a.getX();
            double ay = a.getY();
            double bx = b.getX();
            double by = b.getY();
            if (result == null)
            {
                result = new Vec2();
            }

            if (addition)
            {
                result.set(ax + bx, ay + by);
            }
            else
            {
                result.set(ax - bx, ay - by);
            }

            return result;
        }

        public static Vec2 add(Vec2 a, Vec2 b, Vec2 result)
        {
            return _add(a, b, result, true);
        }

        public static Vec2 add(Vec2 a, Vec2 b)
        {
            return _add(a, b, null, true);
        }

        public static Vec2 sub(Vec2 a, Vec2 b, Vec2 result)
        {
            return _add(a, b, result, false);
        }

        public static Vec2 sub(Vec2 a, Vec2 b)
        {
            return _add(a, b, null, false);
        }

        public static Vec2 mul(Vec2 a, double M, Vec2 result)
        {
            double ax = a.getX();
            double ay = a.getY();
            if (result == null)
            {
                result = new Vec2();
            }
            result.set(ax * M, ay * M);
            return result;
        }

        public static Vec2 mul(Vec2 a, double M)
        {
            return mul(a, M, null);
        }

        /// <summary>
        /// Follows the same aliasing rules as the 3D normalize: it works in place when result is a,
        /// and otherwise a stays untouched.
        /// </summary>
        public static Vec2 normalize(Vec2 a, Vec2 result)
        {
            if (a == result)
            {
                result.normalize();
                return result;
            }
            else
            {
                double ax = a.getX();
                double ay = a.getY();
                if (result == null)
                {
                    result = (Vec2)a.Clone();
                }
                else
                {
                    result.set(ax, ay);
                }
                result.normalize();
                return result;
            }
        }

        public static Vec2 normalize(Vec2 a)
        {
            return normalize(a, null);
        }

        public static double distance(Vec2 a, Vec2 b)
        {
            var dx = a.getX() - b.getX();
            var dy = a.getY() - b.getY();
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static double distance(double x1, double y1, double x2, double y2)
        {
            var dx = x1 - x2;
            var dy = y1 - y2;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static double distanceSqr(double x1, double y1, double x2, double y2)
        {
            var dx = x1 - x2;
            var dy = y1 - y2;
            return dx * dx + dy * dy;
        }

        public static double dot(Vec2 a, Vec2 b)
        {
            return a.getX() * b.getX() + a.getY() * b.getY();
        }

        /// <summary>
        /// As in 3D: a = (3, 1) and b = (2, 0) give 6 / 4 = 1.5.
        /// </summary>
        public static double projection(Vec2 a, Vec2 b)
        {
            return dot(a, b) / dot(b, b);
        }

        /// <summary>
        /// Rotates a quarter turn counterclockwise in a y-up frame: (1, 0) becomes (0, 1), and (0,
        /// 1) becomes (-1, 0).
        /// </summary>
        public static Vec2 perpendicular(Vec2 a, Vec2 result)
        {
            double ax = a.getX();
            double ay = a.getY();
            if (result == null)
            {
                result = new Vec2(-ay, ax);
            }
            else
            {
                result.set(-ay, ax);
            }
            return result;
        }

        public static double angeRad(Vec2 a, Vec2 b)
        {
            // Clamped like the 3D angleRad for the same rounding reason; the result lies in [0,
            // π], so it gives no turn direction.
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, dot(a, b) / (a.length() * b.length()))));
        }

        public static double angleDeg(Vec2 a, Vec2 b)
        {
            return angeRad(a, b) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Gives the z component of the 3D cross product: it is positive when b lies
        /// counterclockwise of a, e.g. (1, 0) and (0, 1) give 1.
        /// </summary>
        public static double cross(Vec2 a, Vec2 b)
        {
            return a.getX() * b.getY() - b.getX() * a.getY();
        }

        public static Vec2 cross(Vec2 a, double scalar)
        {
            return cross(a, scalar, null);
        }

        /// <summary>
        /// The plane form of a × (0, 0, s): a = (1, 0) and s = 2 give (0, -2).
        /// </summary>
        public static Vec2 cross(Vec2 a, double scalar, Vec2 result)
        {
            double ax = a.getX();
            double ay = a.getY();
            if (result == null)
            {
                // When result is null, a clone of a is made only to be overwritten on the next
                // line.
                result = (Vec2)a.Clone();
            }

            result.set(scalar * ay, -scalar * ax);
            return result;
        }

        public static Vec2 cross(double scalar, Vec2 a)
        {
            return cross(scalar, a, null);
        }

        /// <summary>
        /// The plane form of (0, 0, s) × a, with the opposite sign of the overload above: a = (1,
        /// 0) and s = 2 give (0, 2).
        /// </summary>
        public static Vec2 cross(double scalar, Vec2 a, Vec2 result)
        {
            double x = a.getX();
            double y = a.getY();
            if (result == null)
            {
                result = (Vec2)a.Clone();
            }
            result.set(-scalar * y, scalar * x);
            return result;
        }

        /// <summary>
        /// Signed area of the triangle spanned by a and b from a shared origin: (2, 0) and (0, 2)
        /// give 2, and swapping them gives -2.
        /// </summary>
        public static double areaTriangle(Vec2 a, Vec2 b)
        {
            return cross(a, b) / 2;
        }

        public static Vec2 negate(Vec2 a)
        {
            return negate(a, null);
        }

        /// <summary>
        /// Reads a before writing, so result may be a itself for in-place negation.
        /// </summary>
        public static Vec2 negate(Vec2 a, Vec2 result)
        {
            var ax = a.getX();
            var ay = a.getY();
            if (result == null)
            {
                result = new Vec2(-ax, -ay);
            }
            else
            {
                result.set(-ax, -ay);
            }
            return result;
        }

        #endregion
    }

    #endregion
}
