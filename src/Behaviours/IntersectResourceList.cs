/*
 * Keeps a ResourceList of only the resources that every member list holds, in the order of the
 * first member. The constructor intersects two lists under an OrderedLock and then subscribes to
 * each member's item-added and item-removed events. From then on the handlers keep Ids in step: an
 * added resource joins once all members hold it, and a resource removed from any member leaves.
 * AddList takes in a further member, drops the resources it lacks and subscribes to it.
 * UnsubscribeStoreEvents unhooks from every member and, when disposing, disposes them too.
 */
using System.Text;
using Callbacks;
using Database;
using Resources;

namespace Behaviours
{
    /// <summary>
    /// ResourceList of the resources present in every one of its member
    /// lists, in the order of the first. It follows the members as they change.
    /// </summary>
    internal class IntersectResourceList : ResourceList
    {
        /// <summary>
        /// The member lists. AddList replaces this array with a longer one instead of growing it in
        /// place, and the handlers and GetListName loop over whichever array is current.
        /// </summary>
        private ResourceList[] lists;

        /// <summary>
        /// The intersection is monitoring when either member is.
        /// </summary>
        internal IntersectResourceList(ResourceList first, ResourceList second) : base(first.IsMonitoring() || second.IsMonitoring())
        {
            lists = new ResourceList[] { first, second };
            using (new OrderedLock(first, second))
            {
                // The first member's sort comparer is shared only when both members sort alike;
                // otherwise none is set here.
                if (ResourceList.HaveSameSortOrder(first, second))
                {
                    SortComparer = (ResourceSortComparer)first.GetSortComparer();
                }
                // Keeps the order of the first member: first [3, 1, 7] and second {7, 3} give [3,
                // 7].
                foreach (int id in first.GetIdList())
                {
                    if (second.ContainsResourceId(id))
                    {
                        Ids.Add(id);
                    }
                }
            }
            // Subscribes after the lock is released, so the member events only start once the
            // initial intersection is built.
            foreach (ResourceList list in lists)
            {
                list.AddItemAddedHandler(new ResourceItemHandler(HandleMemberAdded));
                list.AddItemRemovedHandler(new ResourceItemHandler(HandleMemberRemoved));
            }
        }

        public override void UnsubscribeStoreEvents(bool disposing)
        {
            foreach (ResourceList list in lists)
            {
                list.RemoveItemAddedHandler(new ResourceItemHandler(HandleMemberAdded));
                list.RemoveItemRemovedHandler(new ResourceItemHandler(HandleMemberRemoved));
                // When disposing, the members are disposed along with this list, so they belong to
                // it.
                if (disposing)
                {
                    list.Dispose();
                }
            }
            base.UnsubscribeStoreEvents(disposing);
        }

        /// <summary>
        /// Adds a member list: the resources it lacks leave this list.
        /// </summary>
        internal void AddList(ResourceList list)
        {
            ResourceList[] newLists = new ResourceList[lists.Length + 1];
            System.Array.Copy(lists, 0, newLists, 0, lists.Length);
            newLists[lists.Length] = list;
            lists = newLists;
            using (new OrderedLock(this, list))
            {
                // Walks backwards so that RemoveResourceAt at index i cannot shift the entries
                // still to be checked.
                for (int i = Ids.Count - 1; i >= 0; i--)
                {
                    if (!list.ContainsResourceId(Ids.Get(i)))
                    {
                        RemoveResourceAt(ResourceStore.GetResourceManager().GetResourceFromID(Ids.Get(i)), i);
                    }
                }
                list.AddItemAddedHandler(new ResourceItemHandler(HandleMemberAdded));
                list.AddItemRemovedHandler(new ResourceItemHandler(HandleMemberRemoved));
                // A monitoring member turns this list into a monitoring one.
                if (list.IsMonitoring() && !IsMonitoring())
                {
                    SubscribeStoreEvents();
                }
            }
        }

        private void HandleMemberAdded(object source, PropertyEventArgs args)
        {
            // Ignores a resource that is already present, so the same add reported by several
            // members inserts it only once.
            if (ContainsResource(args.Resource))
            {
                return;
            }
            // The resource must be in every member, including the one that raised the event,
            // before it is inserted.
            foreach (ResourceList list in lists)
            {
                if (!list.ContainsResource(args.Resource))
                {
                    return;
                }
            }
            InsertResource(args.Resource);
        }

        private void HandleMemberRemoved(object source, PropertyEventArgs args)
        {
            // A resource that leaves any member cannot stay in the intersection.
            RemoveResource(args.Resource);
        }

        protected internal override string GetListName()
        {
            // Lists the members' names, for example "IntersectResourceList( A B )".
            StringBuilder builder = new StringBuilder("IntersectResourceList( ");
            foreach (ResourceList list in lists)
            {
                builder.Append(list.GetListName());
                builder.Append(" ");
            }
            builder.Append(")");
            return builder.ToString();
        }
    }
}
