/*
 * Builds a dungeon layout by binary space partitioning. The constructor checks that all sizes are
 * positive and that minRoomSize does not exceed maxRoomSize, then seeds one FastRandom. Generate
 * covers the whole width by height area with a root Partition, splits it recursively and then asks
 * the tree to build rooms and corridors. Every partition draws from the same random instance, so
 * the layout depends on the seed and on the exact order of draws.
 */
using ni.utils.math;
using UnityEngine;

namespace Game {
    public class LevelGenerator {

        private readonly int width;

        private readonly int height;

        private readonly int minRoomSize;

        private readonly int maxRoomSize;

        private Partition root;

        private readonly FastRandom random;

        public LevelGenerator(int seed, int width, int height, int minRoomSize, int maxRoomSize) {
            if (width <= 0) {
                throw new ValidationException("width must be positive");
            }

            if (height <= 0) {
                throw new ValidationException("height must be positive");
            }

            if (minRoomSize <= 0) {
                throw new ValidationException("minRoomSize must be positive");
            }

            if (maxRoomSize <= 0) {
                throw new ValidationException("maxRoomSize must be positive");
            }

            if (minRoomSize > maxRoomSize) {
                throw new ValidationException("minRoomSize must be less or equal to maxRoomSize");
            }

            this.width = width;
            this.height = height;
            this.minRoomSize = minRoomSize;
            this.maxRoomSize = maxRoomSize;
            random = new FastRandom();
            // The generator is seeded only here, so a second Generate call on the same instance
            // continues the same sequence instead of repeating the first layout.
            random.setSeed(seed);
        }

        public Partition Generate() {
            // Each call replaces the previous tree.
            root = new Partition(random, new Rect(0f, 0f, width, height));
            Split(root);
            root.BuildRooms();
            return root;
        }

        private void Split(Partition partition) {
            if (partition.IsLeaf()) {
                // A leaf wider or taller than maxRoomSize is always offered a split; a smaller one
                // is offered one only when a random draw exceeds 25.
                if (partition.Area().width > maxRoomSize || partition.Area().height > maxRoomSize ||
                    random.randomNormal(0, 100) > 25) {
                    // Recursion goes only into children that TrySplit has just created; a refused
                    // split ends that branch as a leaf.
                    if (partition.TrySplit(minRoomSize, maxRoomSize)) {
                        Split(partition.Left());
                        Split(partition.Right());
                    }
                }
            }
        }

    }
}
