/*
 * BaseObjectFabric specialised for MeshAnimatorEditorWindow, passing true for both constructor
 * flags.
 */
using UnityEngine;

namespace Game
{
    public class EditorObjectFabric : ni.game.based.BaseObjectFabric<global::EditorWindows.MeshAnimatorEditorWindow>
    {
        public EditorObjectFabric() : base(true, true) { }
    }
}
