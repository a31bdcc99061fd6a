using UnityEngine;

namespace ni.game.based
{
    /// <summary>
    /// A plain display node: the "gridground" layer of windows and levels, the base of SpriteObject,
    /// and the only child type BaseObject.serializeChildren writes out.
    /// </summary>
    public class DisplayObject : BaseObject
    {
        /// <summary>The material of the node's own renderer (null when it has no renderer).</summary>
        public Material getMaterial()
        {
            Renderer renderer = GetComponent<Renderer>();
            return renderer != null ? renderer.sharedMaterial : null;
        }
    }
}
