/*
 * Renders a chosen layer through an orthographic camera into a RenderTexture and shows that
 * texture on a quad attached to this object. onCreated only makes sure a renderer and mesh filter
 * exist and registers a destroy handler that frees the mesh, material and texture. _onCreated does
 * the real setup and runs from unSerialize and onApplyModifications. Each run rebuilds the quad,
 * but the camera and texture are created only when missing. The size fields are half-extents:
 * mySizeX 12.8 gives a quad 25.6 units wide and, times myTextureSizeX 100, a texture 1280 pixels
 * wide.
 */
using Database;
using ni.camera;
using ni.events;
using ni.serialization;
using ni.utils.material;
using ni.utils.mesh;
using ni.utils.str;
using UnityEngine;

namespace ni.game.based {
    public class OffscreenCameraTexture : BaseObject {
        public PlaceholderRecord offscreenCameraApplier;

        public string layerName = "Offscreen";
        public float mySizeX = 12.8f;
        public float mySizeY = 5.4f;
        public float myTextureSizeX = 100;
        public float myTextureSizeY = 100;

        private const float sizeX = 12.8f;
        private const float sizeY = 5.4f;

        private Camera myCamera;
        private RenderTexture myTex;
        private Mesh myMesh;

        /// <summary>
        /// Protected, so instances come through derived types or engine creation rather than direct
        /// construction.
        /// </summary>
        protected OffscreenCameraTexture() {
        }

        protected override void onCreated() {
            MeshRenderer renderer = GetComponent<MeshRenderer>();
            if (renderer == null) {
                renderer = this.addComponent<MeshRenderer>();
            }

            if (GetComponent<MeshFilter>() == null) {
                this.addComponent<MeshFilter>();
            }

            // The renderer captured here is the one whose shared material is freed on destroy; the
            // camera's target is detached before the texture is destroyed.
            addDestroyHandler(
                new HookHandler(
                    () => {
                        if (myMesh != null) {
                            MeshUtils.freeMesh(myMesh);
                        }

                        MaterialUtils.freeMaterial(renderer.sharedMaterial);
                        myCamera.targetTexture = null;

                        if (myTex != null) {
                            destroy(myTex);
                        }
                    }
                )
            );
        }

        public Camera getCamera() {
            return myCamera;
        }

        public void _onCreated() {
            MeshRenderer renderer = GetComponent<MeshRenderer>();
            if (renderer == null) {
                renderer = this.addComponent<MeshRenderer>();
            }

            MeshFilter meshFilter = GetComponent<MeshFilter>();
            if (meshFilter == null) {
                meshFilter = this.addComponent<MeshFilter>();
            }

            // The previous mesh is returned to MeshUtils before a new one is taken, so repeated
            // rebuilds do not pile up meshes.
            if (myMesh != null) {
                MeshUtils.freeMesh(myMesh);
            }

            myMesh = MeshUtils.getMesh();
            myMesh.name = "OffscreenCameraTexture";

            // Vertices go counter-clockwise from bottom-left: 0 bottom-left, 1 bottom-right, 2
            // top-right, 3 top-left. uv maps each corner to the matching texture corner.
            Vector3[] vertices = new Vector3[] {
                new Vector3(-mySizeX, -mySizeY, 0.01f),
                new Vector3(mySizeX, -mySizeY, 0.01f),
                new Vector3(mySizeX, mySizeY, 0.01f),
                new Vector3(-mySizeX, mySizeY, 0.01f)
            };

            myMesh.vertices = vertices;
            Vector2[] uv = new Vector2[] {
                new Vector2(0, 0),
                new Vector2(1, 0),
                new Vector2(1, 1),
                new Vector2(0, 1)
            };

            myMesh.uv = uv;

            // Two triangles, 0-2-1 and 0-3-2, cover the quad by sharing the 0-2 diagonal.
            int[] quads = new int[] { 0, 2, 1, 0, 3, 2 };
            myMesh.triangles = quads;
            myMesh.RecalculateNormals();
            meshFilter.mesh = myMesh;

            if (myCamera == null) {
                myCamera = this.AddComponent<Camera>();
                myCamera.orthographic = true;
                // The orthographic half-height equals the quad's half-height. With equal texture
                // densities the aspect matches too: 12.8 by 5.4 gives 1280 by 540 pixels, a ratio
                // of about 2.37 on both.
                myCamera.orthographicSize = mySizeY;
                // Starts from an empty mask before includeLayer adds layerName.
                myCamera.cullingMask = 0;
                myCamera.backgroundColor = Color.black;
                CameraUtils.includeLayer(myCamera, layerName);
            }

            // The texture, and the material that shows it, are made only once, so later size
            // changes rebuild the quad but keep the existing texture.
            if (myTex == null) {
                myTex = new RenderTexture((int)(mySizeX * myTextureSizeX), (int)(mySizeY * myTextureSizeY), 16);
                myTex.name = "tex.OffscreenCameraTexture";
                myCamera.targetTexture = myTex;
                renderer.sharedMaterial = MaterialUtils.allocMaterialComplexTint("offscreen: " + getName());
                renderer.sharedMaterial.mainTexture = myTex;
            }
        }

        protected override void onApplyModifications() {
            base.onApplyModifications();
            _onCreated();
        }

        public override void serialize(JsonSerializer serializer) {
            serializer.add("class", GetType().ToString());
            serializer.add("layerName", layerName);
            serializer.add("mySizeX", mySizeX);
            serializer.add("mySizeY", mySizeY);
            serializer.add("myTextureSizeX", myTextureSizeX);
            serializer.add("myTextureSizeY", myTextureSizeY);
            serializeTransformData(serializer);
        }

        public override void unSerialize(JsonSerializer serializer) {
            layerName = serializer.getString("layerName", "Offscreen");
            // Missing sizes keep their current values; missing texture densities fall back to 100
            // and a missing layer name to "Offscreen".
            mySizeX = serializer.getFloat("mySizeX", mySizeX);
            mySizeY = serializer.getFloat("mySizeY", mySizeY);
            myTextureSizeX = serializer.getFloat("myTextureSizeX", 100f);
            myTextureSizeY = serializer.getFloat("myTextureSizeY", 100f);
            unSerializeTransformData(serializer);
            _onCreated();
        }
    }
}
