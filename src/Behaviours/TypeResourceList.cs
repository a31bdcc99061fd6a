using System;
using System.Collections;
using Database;
using Resources;

namespace Behaviours
{
	/// <summary>
	/// ResourceList for a type
	/// </summary>
	internal class TypeResourceList: ResourceList
	{
		private int typeID;

		/// <summary>
		/// Construct a ResourceList of all Resources of a particular type.
		/// </summary>
		/// <param name="typeName"></param>
		/// <param name="register"></param>
		internal TypeResourceList(string typeName, bool register): base(register)
		{
			// The type is looked up by GetPropertyID and compared with each resource's TypeId.
			this.typeID = ResourceStore.GetResourceManager().GetPropertyID(typeName);
			IStorageCollection resources = ResourceStore.GetResourceManager().GetResourcesOfType(typeName);
			try
			{
				// The store result is disposed even if an insert throws.
				for (int i = 0; i < ((ICollection)resources).Count; i++)
				{
					InsertResourceId(resources[i].GetPropertyInt("Id"));
				}
			}
			finally
			{
				((IDisposable)resources).Dispose();
			}
		}

		/// <summary>
		/// Handle an update of a resource of this list's type, adding it if it is new.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="args"></param>
		protected override void OnResourceUpdated(object source, ResourceIdEventArgs args)
		{
			if (args.Resource.TypeId == typeID)
			{
				base.OnResourceUpdated(source, args);
				// After the base handling, an update with Id -1 or -2 also adds the resource if it
				// is missing.
				if (args.Id == -2 || args.Id == -1)
				{
					if (!ContainsResource(args.Resource))
					{
						InsertResource(args.Resource);
					}
				}
			}
		}

		/// <summary>
		/// Resources of another type don't belong to this list.
		/// </summary>
		/// <param name="resource"></param>
		/// <returns></returns>
		protected internal override int MatchIndex(IStorageRecord resource)
		{
			if (resource.TypeId != typeID)
			{
				return -1;
			}

			return base.MatchIndex(resource);
		}


		protected internal override bool IsDynamic()
		{
			// Always dynamic, so a UnionResourceList always asks this list's MatchIndex about a
			// resource.
			return true;
		}

        protected internal override string GetListName()
        {
            return "TypeResourceList(" + typeID+ ")";
        }
	}
}
