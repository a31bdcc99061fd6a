// Stand-in for UnityEngine.Sprite: a rectangle of a texture with a pivot and a pixels-per-unit scale.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        // The pivot in pixels from the rect's lower-left corner.
        public Vector2 pivot { get; private set; }

        public float pixelsPerUnit { get; private set; }

        // Local bounds in world units: the rect scaled by pixelsPerUnit and placed around the pivot (flat in z).
        public Bounds bounds
        {
            get
            {
                Rect r = rect;
                float w = r.width / pixelsPerUnit;
                float h = r.height / pixelsPerUnit;
                float cx = (r.width * 0.5f - pivot.x) / pixelsPerUnit;
                float cy = (r.height * 0.5f - pivot.y) / pixelsPerUnit;
                return new Bounds(new Vector3(cx, cy, 0f), new Vector3(w, h, 0f));
            }
        }

        // pivot is given relative to the rect (0..1), as Unity's Create takes it.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            Sprite sprite = new Sprite();
            sprite.name = texture != null ? texture.name : string.Empty;
            sprite.texture = texture;
            sprite.rect = rect;
            sprite.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite.pixelsPerUnit = pixelsPerUnit;
            return sprite;
        }
    }
}
