/*
 * Holds the resources of a first list minus those in a second, sorted by the first list's
 * comparer. The constructor fills the list from both sources under one lock, then subscribes four
 * handlers so that later additions and removals in either source update the difference.
 * UnsubscribeStoreEvents detaches those handlers and, when disposing, disposes both source lists
 * too.
 */
using System.Text;
using Callbacks;
using Database;
using Resources;

namespace Behaviours
{
    /// <summary>
    /// ResourceList of the resources of a first list that are not in a
    /// second, in the order of the first. It follows both lists as they change.
    /// </summary>
    internal class ExceptResourceList : ResourceList
    {
        private ResourceList first;
        private ResourceList second;

        /// <summary>
        /// The result monitors if either source does.
        /// </summary>
        internal ExceptResourceList(ResourceList first, ResourceList second) : base(first.IsMonitoring() || second.IsMonitoring())
        {
            this.first = first;
            this.second = second;
            // Locking both lists keeps either from changing between reading the first list's ids
            // and checking each one against the second.
            using (new OrderedLock(first, second))
            {
                SortComparer = (ResourceSortComparer)first.GetSortComparer();
                foreach (int id in first.GetIdList())
                {
                    if (!second.ContainsResourceId(id))
                    {
                        Ids.Add(id);
                    }
                }
            }
            first.AddItemAddedHandler(new ResourceItemHandler(HandleFirstAdded));
            first.AddItemRemovedHandler(new ResourceItemHandler(HandleFirstRemoved));
            second.AddItemAddedHandler(new ResourceItemHandler(HandleSecondAdded));
            second.AddItemRemovedHandler(new ResourceItemHandler(HandleSecondRemoved));
        }

        public override void UnsubscribeStoreEvents(bool disposing)
        {
            first.RemoveItemAddedHandler(new ResourceItemHandler(HandleFirstAdded));
            first.RemoveItemRemovedHandler(new ResourceItemHandler(HandleFirstRemoved));
            second.RemoveItemAddedHandler(new ResourceItemHandler(HandleSecondAdded));
            second.RemoveItemRemovedHandler(new ResourceItemHandler(HandleSecondRemoved));
            // When disposing, this list also disposes both sources, so neither may be used
            // elsewhere afterwards.
            if (disposing)
            {
                first.Dispose();
                second.Dispose();
            }
            base.UnsubscribeStoreEvents(disposing);
        }

        private void HandleFirstAdded(object source, PropertyEventArgs args)
        {
            // A resource enters only if the second list lacks it; the ContainsResource check keeps
            // an id that is already here from being added twice.
            if (!second.ContainsResource(args.Resource) && !ContainsResource(args.Resource))
            {
                InsertResource(args.Resource);
            }
        }

        private void HandleFirstRemoved(object source, PropertyEventArgs args)
        {
            RemoveResource(args.Resource);
        }

        private void HandleSecondAdded(object source, PropertyEventArgs args)
        {
            // A resource added to the second list leaves this list even though the first list
            // still holds it.
            RemoveResource(args.Resource);
        }

        /// <summary>
        /// The resource is leaving the second list: it comes back here if the
        /// first list holds it.
        /// </summary>
        private void HandleSecondRemoved(object source, PropertyEventArgs args)
        {
            if (first.ContainsResource(args.Resource) && !ContainsResource(args.Resource))
            {
                InsertResource(args.Resource);
            }
        }

        protected internal override string GetListName()
        {
            return "ExceptResourceList( " + first.GetListName() + " " + second.GetListName() + " )";
        }
    }
}
