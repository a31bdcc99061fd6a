/*
 * A clickable circular marker drawn with a mesh. onCreated builds a five-entry UV table over a
 * spot texture and a tinted material, setup creates the circle mesh and an optional collider, and
 * setType or setFrame paints the whole mesh with one table entry. setCustomColor swaps to a white
 * texture so the tint alone sets the color. Clicks reach myClickDelegate when a left press and
 * release both land on this spot's hover collider with no drag between them.
 */
using Application;
using Callbacks;
using ni.animation;
using ni.events;
using ni.game.based;
using ni.game.logic;
using ni.game.spots;
using ni.utils;
using ni.utils.calc;
using ni.utils.debug;
using ni.utils.material;
using ni.utils.mesh;
using ni.utils.str;
using UnityEngine;
using SpotNode = ni.game.spots.SpotNode;
using Transform = UnityEngine.Transform;


namespace ni.game.based
{
    public class Spot : BaseObject
    {
        private Mesh myMesh;
        private const int TYPES_COUNT = 5;
        private static readonly Str str_Textures_temp_spots = Str.create("Textures/utils/spots");
        private static readonly Str str_Textures_temp_white = Str.create("Textures/utils/WhitePixel");
        private Vector2[] uvPoints;
        public int myType;
        public Callback myClickDelegate;
        public SpotNode mySpotData;

        private bool isCustomColor = false;

        protected override void onCreated()
        {
            // With TYPES_COUNT 5 the step is 0.25, so entries sit at u = 0.02, 0.27, 0.52, 0.77
            // and 1.02, all at v = 0.5.
            float step = 1.0f / (TYPES_COUNT - 1);
            uvPoints = new Vector2[TYPES_COUNT];

            for (int i = 0; i < uvPoints.Length; i++)
            {
                float v = step * i;
                uvPoints[i] = new Vector2(v + 0.02f, 0.5f);
            }

            var myTextureRes = Game2.Profile.get<Texture>(str_Textures_temp_spots);
            
            rendererHolder = new RendererHolder(addComponent<MeshRenderer>()
                                                , TransformDataComponent
                                                , () => true);

            rendererHolder.allocMaterial("spot", MaterialUtils.shaderComplexTint);
            rendererHolder.setTexture(myTextureRes.Asset());
            rendererHolder.setColor(new Color(1,1,1, 0.25f));
            rendererHolder.updateShader();

            rendererHolder.useAlphaWithCollider = true;
        }

        public void setup(float radius, bool createAndRegisterCollider = true)
        {
            // setup must run before setType or setFrame, since both read myMesh.
            myMesh = MeshUtils.createCircleMesh(12, radius);
            addComponent<MeshFilter>().mesh = myMesh;

            if (createAndRegisterCollider)
            {
                addCollider();
            }
        }

        public void addCollider()
        {
            // An existing collider is reused, so repeated calls add no second MeshCollider.
            if (myCollider == null)
            {
                myCollider = addComponent<MeshCollider>();
            }
            
            registerForUpdates();
            registerHoverCollider(myCollider, null);
        }

        public void setCustomColor(string colorCode)
        {
            if (!isCustomColor)
            {
                // Only the first call switches to frame 0 and the white texture; later calls just
                // change the color.
                setFrame(0);
                
                var myTextureRes = Game2.Profile.get<Texture>(str_Textures_temp_white);
                rendererHolder.setTexture(myTextureRes.Asset());
                
                isCustomColor = true;
            }
            
            var color = StringUtils.fromHex(colorCode);
            rendererHolder.setColor(color);
            rendererHolder.updateShader();
        }

        public int getType()
        {
            return myType;
        }

        public void setType(int index)
        {
            myType = index;
            setFrame(index);
        }

        public void setFrame(int index)
        {
            // Every vertex gets the same UV, so the spot shows one uniform sample of the texture;
            // index must be 0 to 4 or the uvPoints lookup throws.
            int vertCount = myMesh.vertices.Length;
            Vector2[] uvs = new Vector2[vertCount];

            for (int i = 0; i < vertCount; i++)
            {
                uvs[i] = uvPoints[index];
            }

            myMesh.uv = uvs;
        }

        private bool myWasDown;
        protected override void onDrag( Vector3 delta, Vector3 mouse)
        {
            // When DDHelper.drag returns true the pending press is cancelled, so releasing after a
            // drag does not click.
            if (DDHelper.drag(transform.position, delta, mouse))
                myWasDown = false;
        }

        protected override void onMouseDown(bool isRButton = false)
        {
            if (isRButton)
                return;

            if (Game2.Windows.getTopCollision().collider != getHoverCollider())
                return;

            myWasDown = true;
        }

        protected override void onMouseUp(bool isRButton = false)
        {
            if (isRButton)
                return;

            // The press flag is cleared before the collider check, so a release off the spot also
            // cancels the pending click.
            bool tmp = myWasDown;
            myWasDown = false;

            if(Game2.Windows.getTopCollision().collider != getHoverCollider())
                return;

            if (tmp && myClickDelegate != null)
            {
                myClickDelegate();
            }
        }

        protected override void onDestroyEvent()
        {
            MeshUtils.freeMesh(myMesh);
            base.onDestroyEvent();
        }

    }
}
