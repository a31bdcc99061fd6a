/*
 * Keeps a pool of Bits objects; the class passes itself to the pool as the creator, which makes
 * new Bits, and as the allocator, whose allocate clears the given Bits.
 */
namespace EditorEvents {
	using ni.algo.cache;
	using ni.utils.bits;

	public class BitsPool : ObjectsPool, ICreator, IAllocator {
		public BitsPool() {
			_init(string.Empty, 2048, this, this, null);
		}

		public object create(string allocator) {
			return new Bits();
		}

		public object create() {
			return new Bits();
		}

		public string getAllocatorName() {
			return string.Empty;
		}

		public void allocate(object obj) {
			((Bits) obj).clear();
		}
	}
}
