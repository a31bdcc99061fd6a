/*
 * A node of the space-partition tree. Each node owns a rectangle; leaves get a room inside it, and
 * inner nodes hold the corridors that join a room from each child. TrySplit turns a leaf into two
 * children. BuildRooms then walks the tree children-first, so that when ConnectRooms runs at a
 * node both subtrees already have rooms. GetRoom finds a representative room in a subtree.
 */
using System.Collections.Generic;
using ni.utils.math;
using UnityEngine;

namespace Game {

    public class Partition {

        /// <summary>
        /// Shared across all instances and never reset, so ids keep rising across separate
        /// generations.
        /// </summary>
        private static int nextId;

        private Partition left;

        private Partition right;

        /// <summary>
        /// An x of -1 marks a room not yet built; GetRoom uses this to skip a subtree.
        /// </summary>
        private Rect room = new Rect(-1, -1, 0, 0);

        private readonly Rect area;

        private readonly int id;

        /// <summary>
        /// Corridor rectangles of this node's own connection only; those of descendants stay on the
        /// descendants.
        /// </summary>
        private readonly List<Rect> corridors = new List<Rect>();

        private FastRandom random;

        public Partition(FastRandom random, Rect area) {
            this.area = area;
            id = nextId;
            nextId++;
            this.random = random;
        }

        public List<Rect> Corridors() {
            return corridors;
        }

        public Partition Left() {
            return left;
        }

        public Partition Right() {
            return right;
        }

        public Rect Area() {
            return area;
        }

        public Rect Room() {
            return room;
        }

        public int Id() {
            return id;
        }

        public bool IsLeaf() {
            return left == null && right == null;
        }

        public bool TrySplit(int minRoomSize, int maxRoomSize) {
            if (!IsLeaf()) {
                return false;
            }

            bool splitHorizontally;
            float widthRatio = area.width / area.height;
            float heightRatio = area.height / area.width;
            // An area at least 1.25 times wider than tall is cut with a vertical line (split along
            // x), and the reverse for tall areas. For 40x20, widthRatio is 2, so it is cut along
            // x; near-square areas pick an orientation at random.
            if (widthRatio > heightRatio && widthRatio >= 1.25) {
                splitHorizontally = false;
            } else if (widthRatio < heightRatio && heightRatio >= 1.25) {
                splitHorizontally = true;
            } else {
                splitHorizontally = random.randomNormal(0, 100) > 50;
            }

            // Refuses if either half could fall below minRoomSize. The orientation draw above has
            // already been taken even when the split is then refused.
            if (Mathf.Min(area.height, area.width) / 2 < minRoomSize) {
                return false;
            }

            if (splitHorizontally) {
                // The cut keeps at least minRoomSize on each side. For height 20 and minRoomSize
                // 5, splitY is drawn from 5 to 15.
                int splitY = random.randomNormal(minRoomSize, (int)(area.height - minRoomSize));
                left = new Partition(random, new Rect(area.x, area.y, area.width, splitY));
                right = new Partition(random, new Rect(area.x, area.y + splitY, area.width, area.height - splitY));
            } else {
                int splitX = random.randomNormal(minRoomSize, (int)(area.width - minRoomSize));
                left = new Partition(random, new Rect(area.x, area.y, splitX, area.height));
                right = new Partition(random, new Rect(area.x + splitX, area.y, area.width - splitX, area.height));
            }

            return true;
        }

        /// <summary>
        /// Post-order walk: both children are finished before this node connects them, so GetRoom
        /// on a child already finds a built room.
        /// </summary>
        public void BuildRooms() {
            if (left != null) {
                left.BuildRooms();
            }

            if (right != null) {
                right.BuildRooms();
            }

            if (left != null && right != null) {
                ConnectRooms(left, right);
            }

            if (IsLeaf()) {
                // The room is between half the area and the area minus 2 in each axis. The offset
                // range starts at 1 and ends at area minus room minus 1, so for width 10 and
                // roomWidth 8 the offset can only be 1, leaving a one-cell margin on both sides.
                int roomWidth = random.randomNormal((int)area.width / 2, (int)area.width - 2);
                int roomHeight = random.randomNormal((int)area.height / 2, (int)area.height - 2);
                int offsetX = random.randomNormal(1, (int)area.width - roomWidth - 1);
                int offsetY = random.randomNormal(1, (int)area.height - roomHeight - 1);
                room = new Rect(area.x + offsetX, area.y + offsetY, roomWidth, roomHeight);
            }
        }

        /// <summary>
        /// Chooses a point inside a representative room of each subtree and joins the two points
        /// with an L-shaped pair of one-cell-wide rectangles, stored on this node.
        /// </summary>
        public void ConnectRooms(Partition first, Partition second) {
            Rect firstRoom = first.GetRoom();
            Rect secondRoom = second.GetRoom();
            Vector2 start = new Vector2(random.randomNormal((int)firstRoom.x + 1, (int)firstRoom.xMax - 1),
                random.randomNormal((int)firstRoom.y + 1, (int)firstRoom.yMax - 1));
            Vector2 end = new Vector2(random.randomNormal((int)secondRoom.x + 1, (int)secondRoom.xMax - 1),
                random.randomNormal((int)secondRoom.y + 1, (int)secondRoom.yMax - 1));
            // Ordering by x makes dx zero or negative, so Abs(dx) is the width of a horizontal run
            // starting at start.x.
            if (start.x > end.x) {
                Vector2 swap = start;
                start = end;
                end = swap;
            }

            int dx = (int)(start.x - end.x);
            int dy = (int)(start.y - end.y);
            // Example: start (2,8) and end (6,3) give dx = -4 and dy = 5. The first branch lays x
            // 2..6 at y 8, then x 6 over y 3..7, and both meet at (6,8).
            if (dx != 0) {
                if (random.randomNormal(0, 100) > 50) {
                    corridors.Add(new Rect(start.x, start.y, Mathf.Abs(dx) + 1, 1));
                    if (dy < 0) {
                        corridors.Add(new Rect(end.x, start.y, 1, Mathf.Abs(dy)));
                    } else {
                        corridors.Add(new Rect(end.x, end.y, 1, Mathf.Abs(dy)));
                    }
                } else {
                    if (dy < 0) {
                        // The vertical run is at start.x, and the horizontal run at end.y then
                        // reaches end.x.
                        corridors.Add(new Rect(start.x, start.y, 1, Mathf.Abs(dy)));
                    } else {
                        corridors.Add(new Rect(start.x, end.y, 1, Mathf.Abs(dy)));
                    }

                    corridors.Add(new Rect(start.x, end.y, Mathf.Abs(dx) + 1, 1));
                }
            } else {
                // Points in the same column need only a vertical run; dy's sign picks the lower y
                // as its origin.
                if (dy < 0) {
                    corridors.Add(new Rect((int)start.x, (int)start.y, 1, Mathf.Abs(dy)));
                } else {
                    corridors.Add(new Rect((int)end.x, (int)end.y, 1, Mathf.Abs(dy)));
                }
            }
        }

        /// <summary>
        /// Searches left before right and returns the first room that has been built, so an inner
        /// node represents its leftmost built room.
        /// </summary>
        public Rect GetRoom() {
            if (IsLeaf()) {
                return room;
            }

            if (left != null) {
                Rect leftRoom = left.GetRoom();
                if (leftRoom.x != -1) {
                    return leftRoom;
                }
            }

            if (right != null) {
                Rect rightRoom = right.GetRoom();
                if (rightRoom.x != -1) {
                    return rightRoom;
                }
            }

            // With no built room below, a zero-sized rectangle at the origin is returned.
            return default;
        }

    }
}
