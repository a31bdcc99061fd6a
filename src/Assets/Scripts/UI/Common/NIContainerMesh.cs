/*
 * A mesh container that registers for updates on creation and registers its collider for hover
 * each time a mesh is set. When it is loaded from JSON, collider size comes from
 * myWindowWidth/Height, falling back to myColliderWidth/Height and then to 1.
 */
using ni.game.based;
using ni.serialization;
using ni.utils.str;

namespace ni.ui
{
	public class NIContainerMesh : MeshAnimatorObject
	{
		protected override void onCreated()
		{
			base.onCreated();
			this.registerForUpdates();
		}

		public override void setMesh(Str resName)
		{
			base.setMesh(resName);
			this.registerHoverCollider(this.getCollider(), null);
		}

		protected override void _unSerializeImpl(JsonSerializer serializer, bool callOnCreate)
		{
			// The base call gets false so that onCreated runs only once, below, after the sizes
			// are read.
			base._unSerializeImpl(serializer, false);
			float colliderWidth = serializer.getFloat("myColliderWidth", 1f);
			this.myColliderWidth = serializer.getFloat("myWindowWidth", colliderWidth);
			float colliderHeight = serializer.getFloat("myColliderHeight", 1f);
			this.myColliderHeight = serializer.getFloat("myWindowHeight", colliderHeight);
			if (callOnCreate)
			{
				this.onCreated();
			}
		}

		protected override void onApplyModifications()
		{
		}

		public void _editor_initialize_NIMeshContainer()
		{
			this.explicitOnCreated();
		}

		public float myColliderWidth = 1f;

		public float myColliderHeight = 1f;
	}
}
