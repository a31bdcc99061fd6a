using System;
using System.Collections.Generic;
using UnityEngine;

namespace ni.utils.math
{
    // helper class for check point inside the polygon
    public class Polygon2
    {
        private List<Vector2> myPoints;
        private object myData;
        private float myBoundingBox_xMax;
        private float myBoundingBox_xMin;
        private float myBoundingBox_yMax;
        private float myBoundingBox_yMin;

        public Polygon2()
        {
            myPoints = new List<Vector2>();
        }

        public Polygon2(List<Vector2> points)
        {
            // The caller's list is kept, not copied. Changing it from outside does not update the
            // bounding box.
            myPoints = points;
            if (points.Count > 0)
            {
                myBoundingBox_xMax = points[0].x;
                myBoundingBox_xMin = points[0].x;
                myBoundingBox_yMax = points[0].y;
                myBoundingBox_yMin = points[0].y;
            }
            foreach (var point in points)
            {
                updateBoundingBox(point);
            }
        }

        private void updateBoundingBox(Vector2 point)
        {
            // This seeds the box from the first point. add calls it before inserting, so Count is
            // still 0 at that moment.
            if (myPoints.Count == 0)
            {
                myBoundingBox_xMax = point.x;
                myBoundingBox_xMin = point.x;
                myBoundingBox_yMax = point.y;
                myBoundingBox_yMin = point.y;
                return;
            }

            // An else is enough here: once the box holds a point, max >= min, so one point cannot
            // pass both limits.
            if (point.x > myBoundingBox_xMax)
            {
                myBoundingBox_xMax = point.x;
            }
            else if (point.x < myBoundingBox_xMin)
            {
                myBoundingBox_xMin = point.x;
            }

            if (point.y > myBoundingBox_yMax)
            {
                myBoundingBox_yMax = point.y;
            }
            else if (point.y < myBoundingBox_yMin)
            {
                myBoundingBox_yMin = point.y;
            }
        }

        public object getData()
        {
            return myData;
        }

        public void setData(object data)
        {
            myData = data;
        }

        public int pointsCount()
        {
            return myPoints.Count;
        }

        public void add(Vector2 point)
        {
            updateBoundingBox(point);
            myPoints.Add(point);
        }

        public void add(int index, Vector2 point)
        {
            updateBoundingBox(point);
            myPoints.Insert(index, point);
        }

        public Vector2 get(int index)
        {
            // Indices wrap both ways: with 5 points, get(-1) is point 4 and get(7) is point 2. An
            // empty polygon throws on the modulo.
            var wrapIndex = wrap(index, pointsCount());
            return myPoints[wrapIndex];
        }

        /// <summary>
        /// end is exclusive. Indices go through get, so they may run past either end.
        /// </summary>
        public void addFrom(Polygon2 source, int start, int end)
        {
            for (int i = start; i < end; i++)
            {
                add(source.get(i));
            }
        }

        /// <summary>
        /// Example: slice(3, 7) on 5 points gives points 3, 4, 0, 1.
        /// </summary>
        public Polygon2 slice(int start, int end)
        {
            Polygon2 p = new Polygon2();
            p.addFrom(this, start, end);
            return p;
        }


        private static int wrap(int a, int b)
        {
            return a >= 0 ? a % b : (a % b + b);
        }

        bool inBoundingBox(Vector2 point)
        {
            if (point.x < myBoundingBox_xMin ||
                point.x > myBoundingBox_xMax ||
                point.y < myBoundingBox_yMin ||
                point.y > myBoundingBox_yMax)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True when point is at least distance away from every edge, including the closing edge
        /// from the last point to the first.
        /// </summary>
        public bool distanceMoreThan(Vector2 point, float distance)
        {
            Vector2 oldPoint = myPoints[myPoints.Count - 1];
            for (Int32 i = 0; i < myPoints.Count; i++)
            {
                var vec = myPoints[i];
                if (Segments.shortestDistance(oldPoint, vec, point) < distance)
                {
                    return false;
                }
                oldPoint = vec;
            }
            return true;
        }

        /// <summary>
        /// Even-odd test: counts edges crossed by a segment from point to a spot left of the box,
        /// and an odd count means inside. An edge lying along that segment is not counted.
        /// </summary>
        public bool contains(Vector2 point)
        {
            if (inBoundingBox(point))
            {

                Int32 size = myPoints.Count;
                var deltaX = (myBoundingBox_xMax - myBoundingBox_xMin);
                // This spot lies left of the box whenever the box has width. Example: x from 2 to
                // 6 puts it at x = -2, y = yMin.
                Vector2 maxPoint = new Vector2(myBoundingBox_xMin - deltaX, myBoundingBox_yMin);
                Int32 wnum = 0;
                Vector2 vecOld = myPoints[myPoints.Count - 1];
                for (Int32 i = 0; i < size; i++)
                {
                    var vec = myPoints[i];
                    if (Segments.isIntersected(vecOld, vec, maxPoint, point, false))
                    {
                        wnum++;
                    }

                    vecOld = vec;
                }
                if ((wnum & 0x0001) != 0)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public static class Segments
    {
        // Given three colinear points p, q, r, the function checks if
        // point q lies on line segment 'pr'
        public static bool onSegment(Vector2 p, Vector2 q, Vector2 r)
        {
            if (q.x <= Mathf.Max(p.x, r.x) && q.x >= Mathf.Min(p.x, r.x) &&
                q.y <= Mathf.Max(p.y, r.y) && q.y >= Mathf.Min(p.y, r.y))
                return true;
            return false;
        }
        // To find orientation of ordered triplet (p, q, r).
        // The function returns following values
        // 0 --> p, q and r are colinear
        // 1 --> Clockwise
        // 2 --> Counterclockwise
        public static int orientation(Vector2 p, Vector2 q, Vector2 r)
        {
            // See https://www.geeksforgeeks.org/orientation-3-ordered-points/
            // for details of below formula.
            float val = (q.y - p.y) * (r.x - q.x) -
                      (q.x - p.x) * (r.y - q.y);

            if (val == 0) return 0;  // colinear

            return (val > 0) ? 1 : 2; // clock or counterclock wise
        }

        // The main function that returns true if line segment 'p1q1'
        // and 'p2q2' intersect.
        public static bool isIntersected(Vector2 p1, Vector2 q1,
            Vector2 p2, Vector2 q2, bool useSpecialCases = false)
        {
            // Find the four orientations needed for general and
            // special cases
            int o1 = orientation(p1, q1, p2);
            int o2 = orientation(p1, q1, q2);
            int o3 = orientation(p2, q2, p1);
            int o4 = orientation(p2, q2, q1);

            if (o1 != o2 && o3 != o4)
                return true;

            if (useSpecialCases)
            {
                // Special Cases
                // p1, q1 and p2 are colinear and p2 lies on segment p1q1
                if (o1 == 0 && onSegment(p1, p2, q1)) return true;

                // p1, q1 and q2 are colinear and q2 lies on segment p1q1
                if (o2 == 0 && onSegment(p1, q2, q1)) return true;

                // p2, q2 and p1 are colinear and p1 lies on segment p2q2
                if (o3 == 0 && onSegment(p2, p1, q2)) return true;

                // p2, q2 and q1 are colinear and q1 lies on segment p2q2
                if (o4 == 0 && onSegment(p2, q1, q2)) return true;
            }

            return false; // Doesn't fall in any of the above cases
        }

        public static float shortestDistance(Vector2 p1, Vector2 p2, Vector2 point)
        {
            // Return minimum distance between line segment vw and point p
            float dx = p2.x - p1.x;
            float dy = p2.y - p1.y;
            float d = dx * dx + dy * dy;   // Segment length.
            // t is where point projects onto the line: 0 at p1, 1 at p2. It is clamped so the
            // nearest point stays on the segment. Example: p1 (0,0), p2 (10,0), point (15,3) give
            // t = 1.5 → 1, for a distance of sqrt(34) ≈ 5.83.
            float t = ((point.x - p1.x) * dx + (point.y - p1.y) * dy) / d;
            if (t > 1)
            {
                t = 1;
            }
            else if (t < 0)
            {
                t = 0;
            }

            var xx = p1.x + t * dx;
            var yy = p1.y + t * dy;

            // Distance from the closest point on segement to p.
            float xxx = xx - point.x;
            float yyy = yy - point.y;
            return Mathf.Sqrt(xxx * xxx + yyy * yyy);
        }
    }

}
