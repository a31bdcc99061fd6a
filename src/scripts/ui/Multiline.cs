/*
 * Builds a stretchable textured grid mesh of size_x by size_y quads: on resize the first and last
 * column and row keep their size while the inner ones absorb the change. myWidths and myHeights
 * hold one entry per vertex column or row, with entry 0 kept at zero, and each vertex sits at the
 * running sum of entries. buildMesh creates the arrays, triangles and mesh, and updateMesh
 * rewrites vertices and UVs from the current sizes. onApplyModifications runs updateMesh and then
 * moves each child so it keeps its relative spot inside the cell it started in.
 */
using System.Collections.Generic;
using ni.game;
using ni.game.based;
using ni.utils;
using UnityEngine;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.logic;
using ni.utils.str;
using ni.serialization;
using ni.utils.math;
using ni.utils.material;
using ni.utils.mesh;
using ni.utils.calc;
using Application;
using Game;
using Database;
using Gameplay;

namespace ni.ui
{
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshCollider))]
    [RequireComponent(typeof(MeshFilter))]
    public class Multiline : BaseObject
    {
        public NullRecord MULTILINE_APPLIER;
        /// <summary>
        /// Quad counts; buildMesh makes size_x+1 vertex columns and size_y+1 vertex rows.
        /// </summary>
        public int size_x = 3;
        public int size_y = 3;

        /// <summary>
        /// Entry 0 is forced to zero; entry i (i &gt;= 1) is the width of quad column i-1. Entries
        /// 1 and last stay fixed on resize, and entries 2 to Length-2 stretch.
        /// </summary>
        public float[] myWidths;
        public float[] myHeights;
        /// <summary>
        /// Working UVs per vertex column or row, read by updateMesh; copied from the Original
        /// arrays on load or remapped into an atlas frame by setTextureFromFrame.
        /// </summary>
        public float[] myUVX;
        public float[] myUVY;
        /// <summary>
        /// UVs as loaded, before any frame remapping; serialize writes these rather than the
        /// working ones.
        /// </summary>
        public float[] myUVXOriginal;
        public float[] myUVYOriginal;

        private Mesh myMesh;
        private Vector3[] myVertices;

        /// <summary>
        /// Each child's local position when first seen after the last storeOriginalSizes; children
        /// are always repositioned from this record, never from their current spot.
        /// </summary>
        private readonly Dictionary<object, PosAndSize> myChildrenOriginalPositions = new Dictionary<object, PosAndSize>();

        private Vector2[] myUV;
		public Str myTexturePath;
        private Str myResName;
        private Str mySequenceName;
        private Texture myTexture;
        private float myWidth = 1.0f;
        private float myHeight = 1.0f;
        private float myMinWidth;
        private float myMinHeight;

        /// <summary>
        /// Cumulative edges of each quad column or row at the last storeOriginalSizes;
        /// calculateCoord maps child positions out of this reference grid.
        /// </summary>
        private float[] myOriginalXs;
        private float[] myOriginalYs;
        /// <summary>
        /// Set from the atlas frame; makes updateMesh write each row's UVs onto the vertically
        /// mirrored row.
        /// </summary>
        private bool myRotated;

        /// <summary>
        /// The destroy handler reads myMesh when it runs, so it frees whichever mesh buildMesh
        /// created last; the collider leaves the ignore list at the same time.
        /// </summary>
        protected override void onCreated()
        {
            MeshCollider collider = GetComponent<MeshCollider>();
            Game2.Windows.addColliderToIgnoreList(collider);
            addDestroyHandler(new HookHandler(()=>
            {
                Game2.Windows.removeColliderFromIgnoreList(collider);
                myMesh.freeMesh();
            }));
        }

        public Texture getTexture()
        {
            return myTexture;
        }

        /// <summary>
        /// Textures the grid with one frame of an animation: it sets the animation's atlas texture,
        /// then maps each original UV fraction into the frame's atlas rectangle. For example, 0.5
        /// with a frame width of 0.25 at u 0.5 gives 0.625. If the animation is unknown, it logs
        /// and leaves texture and UVs unchanged.
        /// </summary>
        public void setTextureFromFrame(Str maName, Str maSequence, int frameIndex)
        {
            JsonSerializer maConfig = AnimatorRegistry.getJson(maName);
            if (maConfig == null)
            {
                Debug.LogError("Cannot find MA: " + maName);
                return;
            }
            Str atlasName = maConfig.getStr("atlas");
            setTexture(atlasName);
            Frame frame = AnimatorRegistry.readFrame(AnimatorRegistry.getSequenceSerializer(maConfig, maSequence).getArray("frames"), frameIndex);
            myUVX = new float[myUVXOriginal.Length];
            myUVY = new float[myUVYOriginal.Length];
            for (int i = 0; i < myUVXOriginal.Length; i++)
            {
                myUVX[i] = myUVXOriginal[i] * frame.myUVSize.x + frame.myUV.x;
            }

            // V values are written in reverse order and turned into 1 - v, so the last original
            // row lands first; updateMesh applies 1 - myUVY again.
            for (int i = 0; i < myUVYOriginal.Length; i++)
            {
                myUVY[myUVYOriginal.Length - 1 - i] = 1.0f - (myUVYOriginal[i] * frame.myUVSize.y + frame.myUV.y);
            }
            myRotated = frame.myRotated;
            buildMesh();
        }

        /// <summary>
        /// Throws StateException when the profile has no texture under that path; myTexturePath is
        /// already overwritten by then.
        /// </summary>
        public void setTexture(Str texturePath)
        {
			myTexturePath = texturePath;
            var textureHolder = Game2.Profile.get<Texture> (texturePath);
			if (textureHolder == null)
			{
				throw new StateException ("Cannot find texture: " + texturePath);
			}
            setTexture(textureHolder.Asset());
        }

        /// <summary>
        /// The renderer holder is created once, with its own HSBA material, and registered as the
        /// renderer of the entity's color settings; later calls only swap the texture and refresh
        /// the shader.
        /// </summary>
        public void setTexture(Texture texture)
        {
            myTexture = texture;
            if (rendererHolder == null)
            {
                var renderer = GetComponent<MeshRenderer>();
                var entity = getEntity();
                rendererHolder = new RendererHolder(renderer, TransformDataComponent, () => true);
                rendererHolder.allocMaterial("Multiline: "+ name, MaterialUtils.shaderHSBA);
                entity.get<RendererColorSettings>(RendererColorSettings.ID).Renderer = rendererHolder;
            }
            rendererHolder.setTexture(myTexture);
            rendererHolder.updateShader();
        }

        /// <summary>
        /// The position is written to both the transform and TransformDataComponent so they stay in
        /// step; the getters below read the transform.
        /// </summary>
        public override void setWindowX(float x)
        {
            transform.setWindowX(x);
            TransformDataComponent.PosX = x;
        }

        public override void setWindowY(float y)
        {
            transform.setWindowY(y);
            TransformDataComponent.PosY = y;
        }

        public override float getWindowX()
        {
            return transform.localPosition.x;
        }

        public override float getWindowY()
        {
            return transform.localPosition.y;
        }

        public float getMinWidth()
        {
            return myMinWidth;
        }

        public void setMinHeight(float value)
        {
            myMinHeight = value;
        }

        public float getMinHeight()
        {
            return myMinHeight;
        }

        public void setMinWidth(float value)
        {
            myMinWidth = value;
        }

        public void setPartWidth(int index, float width)
        {
            myWidths[index] = width;
        }

        public void setPartHeight(int index, float height)
        {
            myHeights[index] = height;
        }

        public float getPartWidth(int index)
        {
            return myWidths[index];
        }

        public float getPartHeight(int index)
        {
            return myHeights[index];
        }

        public int getPartWidthCount()
        {
            return myWidths.Length;
        }

        public int getPartHeightCount()
        {
            return myHeights.Length;
        }

        /// <summary>
        /// Resizes by scaling only the inner columns in proportion while keeping entries 1 and
        /// last. value is the old inner span over the new one: widths [0, 0.5, 2, 0.5] at width 3
        /// resized to 5 give fixed 1, inner 4, value 0.5, so the middle entry becomes 2 / 0.5 = 4.
        /// When value is zero, as when the old inner span was zero or the new one isn't positive,
        /// the new inner span is split evenly instead. Ignored when unchanged or below the minimum;
        /// vertices move only on the next updateMesh.
        /// </summary>
        public override void setWindowWidth(float width)
        {
            if (myWidth.equal(width) || myMinWidth > width)
            {
                return;
            }
            var fixSize = myWidths[1] + myWidths[myWidths.Length - 1];
            var elasticSize = width - fixSize;
            float value = 0;
            if (elasticSize > 0)
            {
                value = (myWidth - fixSize) / elasticSize;
            }
            myWidth = width;
            if (value.zero())
            {
                value = elasticSize / (myWidths.Length - 3);
                for (int i = 2; i < myWidths.Length-1; i++)
                {
                    myWidths[i] = value;
                }
            }
            else
            {
                for (int i = 2; i < myWidths.Length - 1; i++)
                {
                    myWidths[i] /= value;
                }
            }
            getAlignmentHolder().getWidthCalcVar().setValue(width);
        }

        /// <summary>
        /// Same scheme as setWindowWidth applied to rows: entries 1 and last keep their height, and
        /// the inner rows scale by old inner span over new.
        /// </summary>
        public override void setWindowHeight(float height)
        {
            if (myHeight.equal(height) || myMinHeight > height)
            {
                return;
            }
            var fixSize = myHeights[1] + myHeights[myHeights.Length - 1];
            var elasticSize = height - fixSize;
            float value = 0;
            if (elasticSize > 0)
            {
                value = (myHeight - fixSize) / elasticSize;
            }
            myHeight = height;
            if (value.zero())
            {
                value = elasticSize / (myHeights.Length - 3);
                for (int i = 2; i < myHeights.Length - 1; i++)
                {
                    myHeights[i] = value;
                }
            }
            else
            {
                for (int i = 2; i < myHeights.Length - 1; i++)
                {
                    myHeights[i] = myHeights[i] / value;
                }
            }
            getAlignmentHolder().getHeightCalcVar().setValue(height);
        }

        public override float getWindowWidth()
        {
            return myWidth;
        }

        public override float getWindowHeight()
        {
            return myHeight;
        }

        /// <summary>
        /// Rewrites the mesh, then moves every direct child from its recorded position into the
        /// stretched grid. A child seen for the first time records its current position with zero
        /// size.
        /// </summary>
        protected override void onApplyModifications()
        {
            updateMesh();
            for (int i = 0; i < transform.childCount; i++)
			{
                Transform child = transform.GetChild(i);
                PosAndSize posAndSize;
                myChildrenOriginalPositions.TryGetValue(child, out posAndSize);
                if (posAndSize == null)
                {
                    posAndSize = new PosAndSize(child.localPosition, 0.0f, 0.0f);
                    myChildrenOriginalPositions.Add(child, posAndSize);
                }
                updateChildPosition(child, posAndSize);
            }
        }

        /// <summary>
        /// Maps a coordinate from the reference grid into the current grid. It finds the last edge
        /// at or before coord, sums the current sizes of the cells fully passed, and adds the same
        /// fraction of the next cell's current size; past the last edge, the overflow is added
        /// unscaled. Example: edges [0.5, 2.5, 3], sizes [0, 0.5, 4, 0.5], coord 1.5 gives index 0
        /// and sum 0.5, then (1.5-0.5)/2 = 0.5 of 4 adds 2, for 2.5. Coords at or below zero stay
        /// put. Returns whether the value changed.
        /// </summary>
        private bool calculateCoord(float[] originalCoords, float[] sizes, float coord, out float newCoord)
        {
            newCoord = coord;
            if (coord <= 0)
            {
                return false;
            }
            int xIndex = -1;
            int xMaxIndex = originalCoords.Length - 1;
            // Edges ascend, so xIndex ends at the last edge not past coord, or stays -1 inside the
            // first cell.
            for (int i = 0; i < originalCoords.Length; i++)
            {
                if (coord >= originalCoords[i])
                {
                    xIndex = i;
                }
            }

            float fixedWidthSum = 0;
            // sizes is one entry ahead of originalCoords because of its zero entry, so the cells
            // up to edge xIndex are sizes[1..xIndex+1].
            for (int i = 1; i < xIndex + 2; i++)
            {
                fixedWidthSum += sizes[i];
            }
            if (xIndex == xMaxIndex)
            {
                fixedWidthSum += coord - originalCoords[xMaxIndex];
            }
            else
            {
                float minX = 0;
                if (xIndex != -1)
                {
                    minX = originalCoords[xIndex];
                }
                float spaceWidth = originalCoords[xIndex + 1] - minX;
                float partRelative = (coord - minX) / spaceWidth;

                fixedWidthSum += sizes[xIndex + 2] * partRelative;
            }
            if (newCoord != fixedWidthSum)
            {
                newCoord = fixedWidthSum;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The grid's y grows downward as negative local y, so y is negated into a positive
        /// distance and back. The transform, and the child's BaseObject transform data if it has
        /// one, change only when a coordinate changed.
        /// </summary>
        private void updateChildPosition(object control, PosAndSize originalPosSize)
        {
            Transform transform = (Transform) control;
            float x = originalPosSize.pos.x;
            float y = -originalPosSize.pos.y;
            bool changedX = calculateCoord(myOriginalXs, myWidths, x, out x);
            bool changedY = calculateCoord(myOriginalYs, myHeights, y, out y);
            if (changedX || changedY)
            { 
                transform.localPosition = new Vector3(x, -y, transform.localPosition.z);
                var controlBaseObj = transform.GetComponent<BaseObject>();
                if (controlBaseObj != null)
                {
                    controlBaseObj.TransformDataComponent.SetPositionXYZ(x, -y, transform.localPosition.z);
                }
            }
        }

        /// <summary>
        /// Window-control variant: it maps both the top-left corner and the bottom-right corner
        /// (position plus recorded size), so the size scales with the cells the control spans. Each
        /// changed value is applied, then applyModifications runs once.
        /// </summary>
        private void updateChildPosition(IWindowControl windowControl, PosAndSize originalPosSize)
        {
            float x = originalPosSize.pos.x;
            float y = -originalPosSize.pos.y;
            float xx = originalPosSize.width + x;
            float yy = originalPosSize.height + y;
            bool changedX = calculateCoord(myOriginalXs, myWidths, x, out x);
            bool changedY = calculateCoord(myOriginalYs, myHeights, y, out y);
            bool changedWidth = calculateCoord(myOriginalXs, myWidths, xx, out xx);
            bool changedHeight = calculateCoord(myOriginalYs, myHeights, yy, out yy);
            if (changedX)
            {
                windowControl.setWindowX(x);
            }
            if (changedY)
            { 
                windowControl.setWindowY(-y);
            }
            if (changedWidth)
            {
                windowControl.setWindowWidth(xx - x);
            }
            if (changedHeight)
            {
                windowControl.setWindowHeight(yy - y);
            }
            if (changedX || changedY || changedWidth || changedHeight)
            {
                windowControl.applyModifications();
            }
        }

        /// <summary>
        /// Places vertices row-major (index y*x_count + x) at the running sums of widths and
        /// heights, with y negative downward, and pairs each with its column and row UV. The width
        /// and height are then taken from the summed totals, so they always match the mesh.
        /// </summary>
        public void updateMesh()
        {
            myWidths[0] = 0;
            myHeights[0] = 0;
            int x_count = myWidths.Length;
            int y_count = myHeights.Length;
            float step_x = 0;
            float step_y = 0.0f;
            for (int y = 0; y < y_count; y++)
            {
                step_x = 0;
                step_y += myHeights[y];
                for (int x = 0; x < x_count; x++)
                {
                    step_x += myWidths[x];
                    int index = y * x_count + x;
                    myVertices[index] = new Vector3(step_x, -step_y, 0);
                    if (myRotated)
                    {
                        index = ((y_count - y - 1)) * x_count + x;    
                    }
                    myUV[index] = new Vector2(myUVX[x], 1.0f - myUVY[y]);
                }
            }
            myMesh.vertices = myVertices;
            myMesh.uv = myUV;
            myWidth = step_x;
            myHeight = step_y;
        }

        /// <summary>
        /// Size arrays missing or of the wrong length are rebuilt as equal shares of the current
        /// width or height with evenly spaced UVs: size_x 3 and width 3 give [0, 1, 1, 1] and UVs
        /// [0, 1/3, 2/3, 1]. The reference grid for child positioning is then stored.
        /// </summary>
        public void buildMesh()
        {
            int quadSize = size_x * size_y;
            int x_count = size_x + 1;
            int y_count = size_y + 1;

            if (myWidths == null || myWidths.Length != x_count)
            {
                myWidths = new float[x_count];
                myUVX = new float[x_count];
                myWidths[0] = 0;
                for (int i = 1; i < x_count; i++)
                {
                    myWidths[i] = 1.0f / size_x * myWidth;
                    myUVX[i] = (float) i / size_x;
                }
            }
            if (myHeights == null || myHeights.Length != y_count)
            {
                myHeights = new float[y_count];
                myUVY = new float[y_count];
                myHeights[0] = 0;
                for (int i = 1; i < y_count; i++)
                {
                    myHeights[i] = 1.0f / size_y * myHeight;
                    myUVY[i] = (float) i / size_y;
                }
            }
            storeOriginalSizes();
            int triCount = quadSize * 2;
            int vertCount = x_count * y_count;

            myVertices = new Vector3[vertCount];
            myUV = new Vector2[vertCount];
            int[] tri = new int[triCount * 3];
            // Two triangles per quad, top-left, bottom-right, bottom-left and top-left, top-right,
            // bottom-right, where the next row down is x_count indices further.
            for (int y = 0; y < size_y; y++)
            {
                for (int x = 0; x < size_x; x++)
                {
                    int index = (y * size_x + x) * 6;
                    tri[index + 0] = y * x_count + x;
                    tri[index + 2] = y * x_count + x + x_count;
                    tri[index + 1] = y * x_count + x + x_count + 1;

                    tri[index + 3] = y * x_count + x;
                    tri[index + 5] = y * x_count + x + x_count + 1;
                    tri[index + 4] = y * x_count + x + 1;
                }
            }
            myMesh = MeshUtils.getMesh();
            myMesh.name = "multiline: " + name;
            myMesh.Clear();
            // Triangles are set only after this call: Unity rejects triangle indices past the
            // vertex count, and the vertices are written by updateMesh, which onApplyModifications
            // calls.
            applyModifications();
            myMesh.triangles = tri;
            myMesh.uv = myUV;

            MeshFilter meshFilter = GetComponent<MeshFilter>();
            MeshCollider meshCollider = GetComponent<MeshCollider>();
            // Rendering and collision share this one mesh instance.
            meshFilter.mesh = myMesh;
            meshCollider.sharedMesh = myMesh;
        }

        /// <summary>
        /// The UVs are written from the Original arrays, so an atlas frame remapping is not stored;
        /// loading redoes it from resName and sequenceName.
        /// </summary>
        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
            serializer.add("size_x", size_x);
            serializer.add("size_y", size_y);
            serializer.add("Width", myWidth);
            serializer.add("Height", myHeight);
            serializer.add("minWidth", myMinWidth);
            serializer.add("minHeight", myMinHeight);
            if (!Str.isNullOrEmpty(myTexturePath))
            {
				serializer.add("myTexturePath", myTexturePath);
            }
            if (!Str.isNullOrEmpty(myResName))
            {
                serializer.add("resName", myResName);
            }
            if (!Str.isNullOrEmpty(mySequenceName))
            {
                serializer.add("sequenceName", mySequenceName);
            }
            string xWeights = SerializerHelper.stringFromArray(myWidths);
            serializer.add("myWidths", xWeights);

            string yWeights = SerializerHelper.stringFromArray(myHeights);
            serializer.add("myHeights", yWeights);

            string uvX = SerializerHelper.stringFromArray(myUVXOriginal);
            serializer.add("myUVX", uvX);

            string uvY = SerializerHelper.stringFromArray(myUVYOriginal);
            serializer.add("myUVY", uvY);
        }

        /// <summary>
        /// Snapshots the current grid as the reference as cumulative edges per cell, so widths [0,
        /// 0.5, 2, 0.5] give [0.5, 2.5, 3]. Recorded child positions are dropped, so each child
        /// re-records where it is on the next onApplyModifications.
        /// </summary>
        public void storeOriginalSizes()
        {
            myChildrenOriginalPositions.Clear();
            myOriginalXs = new float[myWidths.Length - 1];
            myOriginalXs[0] = myWidths[1];
            for (int i = 1; i < myWidths.Length - 1; i++)
            {
                myOriginalXs[i] = myWidths[i + 1] + myOriginalXs[i - 1];
            }
            myOriginalYs = new float[myHeights.Length - 1];
            myOriginalYs[0] = myHeights[1];
            for (int i = 1; i < myHeights.Length - 1; i++)
            {
                myOriginalYs[i] = myHeights[i + 1] + myOriginalYs[i - 1];
            }
        }

        /// <summary>
        /// Base loading runs without onCreated, which runs last, once the mesh exists. Missing keys
        /// default to a 3 by 3 grid of width and height 3. A texture path takes precedence over an
        /// animation frame, and with a frame, frame 0 of the sequence is used.
        /// </summary>
        protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
        {
            base._unSerializeImpl(serializer, false);
            size_x = serializer.getInt("size_x", 3);
            size_y = serializer.getInt("size_y", 3);
            myWidth = serializer.getFloat("Width", 3);
            myHeight = serializer.getFloat("Height", 3);
            myMinWidth = serializer.getFloat("minWidth", 0.0f);
            myMinHeight = serializer.getFloat("minHeight", 0.0f);
			myTexturePath = serializer.getStr("myTexturePath", Str.Empty);
            myResName = serializer.getStr("resName", Str.Empty);
            mySequenceName = serializer.getStr("sequenceName", Str.Empty);
            myWidths = SerializerHelper.floatArrayFromString(serializer.getString("myWidths"));
            myHeights = SerializerHelper.floatArrayFromString(serializer.getString("myHeights"));
            myUVXOriginal = SerializerHelper.floatArrayFromString(serializer.getString("myUVX"));
            myUVYOriginal = SerializerHelper.floatArrayFromString(serializer.getString("myUVY"));
            myUVX = new float[myUVXOriginal.Length];
            myUVY = new float[myUVYOriginal.Length];
            for (int i = 0; i < myUVXOriginal.Length; i++)
            {
                myUVX[i] = myUVXOriginal[i];
            }
            for (int i = 0; i < myUVYOriginal.Length; i++)
            {
                myUVY[i] = myUVYOriginal[i];
            }
            buildMesh();

			if (!Str.isNullOrEmpty(myTexturePath))
			{
				setTexture(myTexturePath);
            }
            else if (!Str.isNullOrEmpty(myResName))
            {
                setTextureFromFrame(myResName, mySequenceName, 0);
            }

            storeOriginalSizes();
            if (callOnCreate)
            {
                onCreated();
            }
        }

        /// <summary>
        /// The returned box mirrors the mesh bounds in y, so min and max swap, and its depth is
        /// zero.
        /// </summary>
        public override Bounds calculateMaxAABB()
        {
            Bounds modifiedBounds = myMesh.bounds;
            Bounds aabb = new Bounds();
            
            aabb.min = new Vector3(modifiedBounds.min.x, -modifiedBounds.max.y, 0);
            aabb.max = new Vector3(modifiedBounds.max.x, -modifiedBounds.min.y, 0);
            setMaxAABB(modifiedBounds);
            return aabb;
        }


        /// <summary>
        /// Resizes to the new absolute width and reapplies, so the mesh and children follow.
        /// </summary>
        protected override void absoluteWListener(CalcVarBase calcVar, float oldValue, float newValue)
        {
            setWindowWidth((float) newValue);
            applyModifications();
        }

        protected override void absoluteHListener(CalcVarBase calcVar, float oldValue, float newValue)
        {
            setWindowHeight((float)newValue);
            applyModifications();
        }
    }

    /// <summary>
    /// A child's recorded position and size inside a Multiline; onApplyModifications records
    /// children with zero size.
    /// </summary>
    public class PosAndSize
    {
        public Vector3 pos;
        public readonly float width;
        public readonly float height;

        public PosAndSize(Vector3 pos, float width, float height)
        {
            this.pos = pos;
            this.width = width;
            this.height = height;
        }
    }
}
