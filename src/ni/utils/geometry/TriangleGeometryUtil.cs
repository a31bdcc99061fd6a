using System;

namespace ni.utils.geometry
{
    public static class TriangleGeometryUtil
    {
        /// <summary>Height of an equilateral triangle with the given side: side * sqrt(3) / 2.</summary>
        public static float calculateEquilateralTriangleHeight(float side)
        {
            return (float)(side * Math.Sqrt(3.0) / 2.0);
        }
    }
}
