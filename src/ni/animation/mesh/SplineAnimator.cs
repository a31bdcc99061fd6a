/*
 * Plays a cutout animation built from JSON: each entry of "images", including nested "images"
 * arrays, becomes a SplineFrame child with its own quad mesh, renderer and key points. update
 * advances a clock and hands every frame a phase from 0 up to 1, which each frame uses to lerp
 * position, alpha, scale and rotation between the two key points around it. The animator's own
 * mesh is only a combination of the frame meshes, rebuilt for the collider and bounds.
 * onBaseObjectConstructed creates the renderer holder that unSerialize then configures and copies
 * into each frame, and unSerialize must run before update or getCollider.
 */
using App.Events;
using App.Trees;
using Application;
using EditorEvents;
using Game;
using Gameplay;
using ni.game.based;
using ni.game.logic;
using ni.serialization;
using ni.utils.material;
using ni.utils.mesh;
using ni.utils.str;
using UnityEngine;

namespace ni.animation.mesh {

public class SplineRendererHolder : RendererHolder {
    private readonly SplineAnimator mySplineAnimator;

    public SplineRendererHolder(MeshRenderer renderer, SplineAnimator splineAnimator)
        : base(renderer, splineAnimator.TransformDataComponent, () => true) {
        mySplineAnimator = splineAnimator;
    }

    /// <summary>
    /// SplineAnimator.updateShader first pushes the animator's shader, texture and colors onto
    /// every frame; only then is the animator's own MeshRenderer holder disabled, leaving drawing
    /// to the frame renderers.
    /// </summary>
    public override void updateShader() {
        mySplineAnimator.updateShader();
        mySplineAnimator.rendererHolder.Enabled = false;
    }
}

public class SplineAnimator : BaseObject, ISpotUpdater {
    private float myTotalTime;
    private float myCurrentTime;

    /// <summary>
    /// Every frame at any nesting depth, kept flat; processFrames appends a frame after its own
    /// children, so nested frames come before their parent.
    /// </summary>
    private readonly IndexedList<SplineFrame> myFrames = new IndexedList<SplineFrame>(8);

    public SplineAnimator() {
        myNeedInternalLayout = false;
    }

    /// <summary>
    /// Combined mesh of all frames for the collider; taken from MeshUtils.getMesh in unSerialize
    /// and handed back with freeMesh on destroy.
    /// </summary>
    private Mesh myMesh;

    private AnimationComponent myDeltaTimeUpdaterComponent;
    public AnimationComponent DeltaTimeUpdaterComponent {
        get {
            return myDeltaTimeUpdaterComponent;
        }
    }
    public AnimationComponent Animation { get { return myDeltaTimeUpdaterComponent; } }

    protected override void onBaseObjectConstructed(GameEntity thisEntity) {
        thisEntity.GetComponent<SplineAnimatorComponent>(Game2.Tweener.GetComponentKey<SplineAnimatorComponent>()).Animator = this;
        myDeltaTimeUpdaterComponent = thisEntity.GetComponent<AnimationComponent>(Game2.Tweener.GetComponentKey<AnimationComponent>());
        myDeltaTimeUpdaterComponent.Initialize(this, true);

        // Created here because unSerialize configures this holder and each frame copies its
        // material from it.
        rendererHolder = new SplineRendererHolder(TransformUtils.MyAddComponent<MeshRenderer>(this), this);
        thisEntity.GetComponent<RendererColorSettings>(RendererColorSettings.TypeKey).Renderer = rendererHolder;
    }

    /// <summary>
    /// The animator's enabled and visibility state drives every frame renderer; both must be true
    /// for a frame to show.
    /// </summary>
    protected override void _sys_setEnabled() {
        for (int i = 0; i < myFrames.Count(); i++) {
            myFrames.Get(i).rendererHolder.Enabled = isEnabled() && Visible;
        }
    }

    public override Str getAnimatorType() {
        return SystemStrings.str_splineAnimator;
    }

    public override void unSerialize(JsonSerializer serializer) {
        setName(serializer.getStr("name"));
        // Total loop length; key point times are compared with the phase (current time modulo this
        // value, divided by it), so they sit on a 0..1 scale.
        myTotalTime = serializer.getFloat("t", 0.0f);

        myMesh = MeshUtils.getMesh();
        myMesh.name = myName.String;

        name = "SA: " + myName;

        Str atlas = serializer.getStr("atlas");
        ResourceHandle<Texture> textureOptional = Game2.Profile.Load<Texture>(atlas);
        // Material and texture must be set before processFrames, since each frame copies this
        // holder when created; the final updateShader then pushes shader and colors to the frames
        // and disables this holder.
        rendererHolder.allocMaterial("splineAnimator", MaterialUtils.shaderHSBA);
        rendererHolder.setTexture(textureOptional.Asset());

        processFrames(this, serializer);
        rendererHolder.updateShader();
    }

    public override Collider getCollider() {
        // Rebuilds myMesh from the frames' current geometry on every call; the collider and a
        // MeshFilter showing myMesh are added only the first time.
        calculateFrameAABB();
        if (myCollider == null) {
            myCollider = TransformUtils.MyAddComponent<MeshCollider>(this);
            ((MeshCollider) myCollider).cookingOptions = MeshColliderCookingOptions.None;

            MeshFilter meshFilter = this.addComponent<MeshFilter>();
            meshFilter.mesh = myMesh;
            ((MeshCollider) myCollider).sharedMesh = myMesh;
        }
        return myCollider;
    }

    public override bool testAlphaForHit(RaycastHit hit) {
        for (int i = 0; i < myFrames.Count(); i++) {
            if (myFrames.Get(i).rendererHolder.testAlphaForHit(hit)) {
                return true;
            }
        }
        return false;
    }

    public override void updateCollider() {
        // Composite objects are skipped; getCollider has just rebuilt myMesh, and clearing then
        // reassigning sharedMesh makes the MeshCollider take up the new geometry.
        if (getCollider() != null && !isComposite()) {
            // flush
            ((MeshCollider) myCollider).sharedMesh = null;
            ((MeshCollider) myCollider).sharedMesh = myMesh;
        }
    }

    private void processFrames(BaseObject parent, JsonSerializer serializer) {
        // A missing array ends the recursion; each image's own "images" array yields frames
        // parented to that image's frame.
        JsonSerializer.Array images = serializer.getArray("images");
        if (images == null) {
            return;
        }

        for (int i = 0; i < images.size(); i++) {
            JsonSerializer image = images.getItem(i);

            SplineFrame frame = createObject<SplineFrame>(null, true);
            parent.addChild(frame, default(Vector3), false);

            // The frame copies its material from rendererHolder and takes its z relative to this
            // animator's position.
            frame.createFrame(image, rendererHolder, this);
            processFrames(frame, image);

            myFrames.Insert(myFrames.Count(), frame);
        }
    }

    public override Bounds calculateFrameAABB() {
        // The animator sits at the world origin while combining so its translation is not baked
        // into the combined vertices; the position is restored afterwards.
        Vector3 originCachePosition = _sys_transform.position;
        _sys_transform.position = Vector3.zero;
        CombineInstance[] combine = new CombineInstance[myFrames.Count()];

        // Starts as a zero-size box at the origin, so the result always contains the origin; e.g.
        // frame bounds with x from 2 to 5 give x from 0 to 5. Each frame adds its mesh's own
        // bounds, not transformed ones.
        Bounds framesBounds = new Bounds(Vector3.zero, Vector3.zero);
        for (int i = 0; i < myFrames.Count(); i++) {
            framesBounds.Encapsulate(myFrames.Get(i).recalculateBounds());
            combine[i].mesh = myFrames.Get(i).getMesh();
            combine[i].transform = myFrames.Get(i).transform.localToWorldMatrix;
        }

        myMesh.Clear();
        myMesh.CombineMeshes(combine);

        _sys_transform.position = originCachePosition;

        return framesBounds;
    }

    /// <summary>
    /// Copies shader, texture, HSBA and RGBT from the animator's holder; the alpha a frame sets
    /// later in update overwrites this HSBA's w.
    /// </summary>
    public void updateShader() {
        for (int i = 0; i < myFrames.Count(); i++) {
            myFrames.Get(i).rendererHolder.Shader = MaterialUtils.shaderHSBA;
            myFrames.Get(i).rendererHolder.setTexture(rendererHolder.getTexture());
            myFrames.Get(i).rendererHolder.setHSBA(rendererHolder.getHSBA());
            myFrames.Get(i).rendererHolder.setRGBT(rendererHolder.getRGBT());
            myFrames.Get(i).rendererHolder.updateShader();
        }
    }

    public override void update(float deltaTime, float gameplayDeltaTime) {
        if (!DeltaTimeUpdaterComponent.IsActiveAndReady()) {
            return;
        }
        if (DeltaTimeUpdaterComponent.IsSuspended()) {
            myCurrentTime += gameplayDeltaTime;
        } else {
            myCurrentTime += deltaTime;
        }
        for (int i = 0; i < myFrames.Count(); i++) {
            // Phase is time modulo total, divided by total; e.g. total 2 and time 5 give 1 / 2 =
            // 0.5. myTotalTime must be nonzero, since 0 makes the phase NaN.
            myFrames.Get(i).update((myCurrentTime % myTotalTime) / myTotalTime, rendererHolder.getHSBA());
        }
    }

    protected override void onDestroyEvent() {
        MeshUtils.freeMesh(myMesh);
        base.onDestroyEvent();
    }

    /// <summary>
    /// One sample of a frame's path: time on the 0..1 phase scale, position, rotation in degrees,
    /// alpha and scale.
    /// </summary>
    private class KeyPoint {
        public float time;
        public float x;
        public float y;
        public float angle;
        public float alpha;
        public float scaleX;
        public float scaleY;
        public Transform myTransform;
    }

    public class SplineFrame : BaseObject {
        private KeyPoint[] myKeyPoints;
        private Mesh myMesh;
        private Frame myFrame;

        public Frame getFrame() {
            return myFrame;
        }

        protected override void onDestroyEvent() {
            MeshUtils.freeMesh(myMesh);
        }

        public void createFrame(JsonSerializer frameData, RendererHolder material, SplineAnimator splineAnimator) {

            // points must be present and non-empty, since the first key point gives the frame's
            // starting position.
            JsonSerializer.Array points = frameData.getArray("points");

            myKeyPoints = new KeyPoint[points.size()];

            for (int i = 0; i < points.size(); i++) {

                JsonSerializer point = points.getItem(i);

                KeyPoint keyPoint = new KeyPoint();
                keyPoint.time = point.getFloat("t", 0.0f);
                keyPoint.x = point.getFloat("x", 0.0f);
                keyPoint.y = point.getFloat("y", 0.0f);
                keyPoint.angle = point.getFloat("r", 0.0f);
                keyPoint.alpha = point.getFloat("a", 1.0f);
                keyPoint.scaleX = point.getFloat("sX", 1.0f);
                keyPoint.scaleY = point.getFloat("sY", 1.0f);
                keyPoint.myTransform = transform;

                myKeyPoints[i] = keyPoint;
            }

            float x = myKeyPoints[0].x;
            float y = myKeyPoints[0].y;

            int quadCount = 1;
            int triangleIndiciesCount = quadCount * 3 * 2;
            int verticesCount = quadCount * 4;
            Vector3[] vertices = new Vector3[verticesCount];
            Vector3[] normals = new Vector3[verticesCount];
            Vector2[] uv = new Vector2[verticesCount];
            int[] triangles = new int[triangleIndiciesCount];

            // One quad: triangles 0-1-2 and 0-2-3 over the corners that _prepareFrameData lays out
            // as lower-left, upper-left, upper-right, lower-right.
            triangles[0] = 0;
            triangles[1] = 1;
            triangles[2] = 2;
            triangles[3] = 0;
            triangles[4] = 2;
            triangles[5] = 3;

            myMesh = MeshUtils.getMesh();
            myMesh.name = "SplineFrame: " + splineAnimator.getName().String;
            myMesh.Clear();
            myMesh.vertices = vertices;
            myMesh.triangles = triangles;
            myMesh.normals = normals;
            myMesh.uv = uv;

            MeshFilter mf = this.addComponent<MeshFilter>();
            mf.mesh = myMesh;

            // Per-frame holder copying the animator's material, so each frame can carry its own
            // alpha while sharing texture and shader.
            rendererHolder = new RendererHolder(this.addComponent<MeshRenderer>(), TransformDataComponent, () => true);
            rendererHolder._sys_copyFrom(material);

            myFrame = new Frame();
            myFrame.myPivot = new Vector2(frameData.getFloat("px", 0.0f), frameData.getFloat("py", 0.0f));
            myFrame.mySize = new Vector2(frameData.getFloat("w", 0.0f), frameData.getFloat("h", 0.0f));
            myFrame.myUV = new Vector2(frameData.getFloat("u", 0.0f), frameData.getFloat("v", 0.0f));
            myFrame.myUVSize = new Vector2(frameData.getFloat("cu", 0.0f), frameData.getFloat("cv", 0.0f));

            // Replaces the zero-filled placeholder vertices and uv with the real quad; Frame's
            // vertices and uv arrays must hold at least four entries.
            _prepareFrameData(myFrame);
            myMesh.vertices = myFrame.vertices;
            myMesh.uv = myFrame.uv;

            // Each order step moves the frame 0.0001 toward negative z from the animator's z; e.g.
            // order 3 with animator z 0 gives -0.0003.
            float zOrderValue = (frameData.getFloat("order", 0.0f) * -0.0001f) + splineAnimator._sys_transform.position.z;
            _sys_transform.localPosition = new Vector3(x, y, 0);
            TransformUtils.setPositionZ(_sys_transform, zOrderValue);

            TransformDataComponent.setLocalPosition(_sys_transform.localPosition);
        }

        /// <summary>
        /// Quad anchored at the pivot; e.g. pivot (16, 8) and size (32, 16) span x from -16 to 16
        /// and y from -8 to 8. The UV rectangle starts at (u, v) with size (cu, cv) in the same
        /// corner order.
        /// </summary>
        private void _prepareFrameData(Frame frame) {
            float x = -frame.myPivot.x;
            float y = -frame.myPivot.y;
            float width = frame.mySize.x;
            float height = frame.mySize.y;

            frame.vertices[0] = new Vector3(x, y, 0);
            frame.vertices[1] = new Vector3(x, y + height, 0.0f);
            frame.vertices[2] = new Vector3(x + width, y + height, 0.0f);
            frame.vertices[3] = new Vector3(x + width, y, 0);

            frame.uv[0] = new Vector2(frame.myUV.x, frame.myUV.y);
            frame.uv[1] = new Vector2(frame.myUV.x, frame.myUV.y + frame.myUVSize.y);
            frame.uv[2] = new Vector2(frame.myUV.x + frame.myUVSize.x, frame.myUV.y + frame.myUVSize.y);
            frame.uv[3] = new Vector2(frame.myUV.x + frame.myUVSize.x, frame.myUV.y);
        }

        public Mesh getMesh() {
            return myMesh;
        }

        public Bounds recalculateBounds() {
            myMesh.RecalculateBounds();
            return myMesh.bounds;
        }

        public void update(float splineTime, Vector4 currentHSBA) {
            if (myKeyPoints.Length < 2) {
                return;
            }
            // Takes the first key point after the phase, or the last one if none is later, and
            // interpolates from its predecessor; e.g. times 0, 0.5, 1 and phase 0.7 pick the 0.5
            // to 1 segment with t = 0.4.
            int i = myKeyPoints.Length - 1;
            for (int j = 1; j < myKeyPoints.Length; j++) {
                if (myKeyPoints[j].time > splineTime) {
                    i = j;
                    break;
                }
            }

            KeyPoint current = myKeyPoints[i - 1];
            KeyPoint next = myKeyPoints[i];

            // Mathf.Lerp clamps t to 0..1, so a phase before the first key point or after the last
            // holds that point's values.
            float time = (splineTime - current.time) / (next.time - current.time);

            // Each channel is written only when it differs between the two key points, so a
            // channel constant on this segment keeps whatever value it already has.
            bool positionHasChanged = false;
            float x = current.x;
            if (current.x != next.x) {
                x = Mathf.Lerp(current.x, next.x, time);
                positionHasChanged = true;
            }

            bool positionHasChanged1 = false;
            float y = current.y;
            if (current.y != next.y) {
                y = Mathf.Lerp(current.y, next.y, time);
                positionHasChanged1 = true;
            }
            if (positionHasChanged || positionHasChanged1) {
                transform.localPosition = new Vector3(x, y, transform.localPosition.z);
            }

            // Alpha is scaled by the animator's current alpha and written into this frame's HSBA,
            // which needs updateShader to take effect.
            if (current.alpha != next.alpha) {
                float alpha = Mathf.Lerp(current.alpha, next.alpha, time);
                Vector4 tempHSBA = rendererHolder.getHSBA();
                tempHSBA.w = alpha * currentHSBA.w;
                rendererHolder.setHSBA(tempHSBA);
                rendererHolder.updateShader();
            }

            bool scaleHasChanged = false;
            float scaleX = current.scaleX;
            if (current.scaleX != next.scaleX) {
                scaleX = Mathf.Lerp(current.scaleX, next.scaleX, time);
                scaleHasChanged = true;
            }

            bool scaleHasChanged1 = false;
            float scaleY = current.scaleY;
            if (current.scaleY != next.scaleY) {
                scaleY = Mathf.Lerp(current.scaleY, next.scaleY, time);
                scaleHasChanged1 = true;
            }
            if (scaleHasChanged || scaleHasChanged1) {
                transform.localScale = new Vector3(scaleX, scaleY, transform.localScale.z);
            }

            // Only the z Euler angle changes, lerped linearly rather than along the shorter arc,
            // so 350 to 10 passes through 180.
            if (current.angle != next.angle) {
                float angle = Mathf.Lerp(current.angle, next.angle, time);
                Vector3 rotation = transform.localEulerAngles;
                transform.localEulerAngles = new Vector3(rotation.x, rotation.y, angle);
            }
        }
    }
}

}
