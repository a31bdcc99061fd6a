using System;
using System.Text;
using App.Trees;
using Callbacks;
using Database;
using Resources;

namespace Behaviours
{
	/// <summary>
	/// ResourceList holding every resource of any of its member lists.
	/// </summary>
	internal class UnionResourceList: ResourceList
	{
		private ResourceList[] lists;

		/// <summary>
		/// The union monitors when either member does.
		/// </summary>
		internal UnionResourceList(ResourceList first, ResourceList second): base(first.IsMonitoring() || second.IsMonitoring())
		{
			lists = new ResourceList[] {first, second};
			// Both members are held by OrderedLock while their ids are copied.
			using (new OrderedLock(first, second))
			{
				if (ResourceList.HaveSameSortOrder(first, second))
				{
					// Merge the sorted lists if they are sorted the same way.
					Ids = IdCollection.Merge(first.GetIdList(), second.GetIdList(), first.GetSortComparer());
					SortComparer = (ResourceSortComparer)first.GetSortComparer();
				}
				else
				{
					// Do the ordinary append method. Ignore sorting order issues.
					base.AddIds(first.GetIdCollection());
					AddEntries(second);
				}
			}
			// Member handlers keep this union in step with later adds and removes.
			foreach (ResourceList list in lists)
			{
				list.AddItemAddedHandler(new ResourceItemHandler(HandleResourceListChanged));
				list.AddItemRemovedHandler(new ResourceItemHandler(HandleResourceListWillChange));
			}			
		}

		public override void UnsubscribeStoreEvents(bool disposing)
		{
			// The union owns its members: disposing it disposes each of them.
			if (disposing)
			{
				foreach (ResourceList list in lists)
				{
					list.Dispose();
				}
			}
			base.UnsubscribeStoreEvents(disposing);
		}
		#region public functions

		internal void AddList(ResourceList list)
		{
			// The member array grows by one full copy per added list.
			ResourceList[] newLists = new ResourceList[lists.Length + 1];
			System.Array.Copy(lists, 0, newLists, 0, lists.Length);
			newLists[lists.Length] = list;
			lists = newLists;
			using (new OrderedLock(this, list))
			{
				if (ResourceList.HaveSameSortOrder(this, list))
				{
					//use the faster algorithm if the two lists are ordered so.
					Ids = IdCollection.Merge(Ids, list.GetIdList(), GetSortComparer());
				}
				else
				{
					AddEntries(list);
				}
				list.AddItemAddedHandler(new ResourceItemHandler(HandleResourceListChanged));
				list.AddItemRemovedHandler(new ResourceItemHandler(HandleResourceListWillChange));
				// Store events are subscribed the first time a monitoring member joins.
				if (list.IsMonitoring() && !IsMonitoring())
				{
					SubscribeStoreEvents();
				}
			}
		}
		#endregion
		#region Helper Functions

		/// <summary>
		/// Add the resources of a list that are not yet in this list.
		/// </summary>
		/// <param name="list"></param>
		private void AddEntries(ResourceList list)
		{
			for (int i = 0; i < list.GetResourceCount(); i++)
			{
				if (!this.ContainsResourceId(list.GetIdList().Get(i)))
				{
					InsertResourceId(list.GetIdList().Get(i));
				}
			}
		}


		#endregion
		#region Event Handlers
		/// <summary>
		/// Add a resource that was added to one of the member lists, unless it is already here.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="args"></param>
		private void HandleResourceListChanged(Object source, PropertyEventArgs args)
		{
			if (!ContainsResource(args.Resource))
			{
				InsertResource(args.Resource);
			}
		}

		/// <summary>
		/// Remove a resource that was removed from a member list unless another member list still holds it.
		/// </summary>
		private void HandleResourceListWillChange(Object source, PropertyEventArgs args)
		{
			ILinkQuery list = (ILinkQuery)source;
			for (int i = 0; i < lists.Length; i++)
			{
				ResourceList l = lists[i];
				// If another member still holds the resource, it stays here. Members are compared
				// by reference.
				if ((object)l != (object)list && l.ContainsResource(args.Resource))
				{
					return;
				}
			}
			RemoveResource(args.Resource);
		}

		protected internal override int MatchIndex(IStorageRecord resource)
		{
			int nUpdateLists = 0;
			for (int i = 0; i < lists.Length; i++)
			{
				ResourceList l = lists[i];
				if (l.IsDynamic() && l.MatchIndex(resource) == -1)
				{
					nUpdateLists++;
				}
			}
			// Only when every member is dynamic and reports no match does the union report none.
			// For example, with two members of which one is static, the count stops at 1 and the
			// base answer stands.
			if (nUpdateLists == lists.Length)
			{
				return -1;
			}
			return base.MatchIndex(resource);
		}

		protected internal override bool IsDynamic()
		{
			for (int i = 0; i < lists.Length; i++)
			{
				// One non-dynamic member makes the union non-dynamic.
				if (!lists[i].IsDynamic())
				{
					return false;
				}
			}
			return true;
		}

		protected internal override string GetListName()
		{
			StringBuilder builder = new StringBuilder("UnionResourceList( ");
			foreach (ResourceList r in lists)
			{
				builder.Append(r.GetListName());
				builder.Append(" ");
			}
			builder.Append(")");
			return builder.ToString();
		}

		#endregion
	}
}
