using System.Text;
using App.Trees;
using Callbacks;
using Database;
using Resources;

namespace Behaviours
{
    /// <summary>
    /// ResourceList of the resources linked to an owner through a link
    /// property (of one type, or any when typeId is -1). Resource.QueryLinks
    /// builds it: propId is negative for the incoming side of a directed link;
    /// when not directed and the property is a directed link, links of both
    /// directions count. A live list follows the owner's links as they are
    /// added and removed; otherwise it keeps the links it started with.
    /// </summary>
    internal class LinkedResourceList : ResourceList
    {
        private Resource owner;
        private int typeId;
        private int propId;
        private bool directed;

        internal LinkedResourceList(Resource owner, int typeId, int propId, bool live, bool directed, IdCollection ids) : base(live)
        {
            this.owner = owner;
            this.typeId = typeId;
            this.propId = propId;
            this.directed = directed;
            if (ids != null)
            {
                foreach (int id in ids)
                {
                    if (IsWantedType(id))
                    {
                        Ids.Add(id);
                    }
                }
            }
            if (live)
            {
                ResourceStore.GetResourceManager().AddLinkAddedHandler(new ResourceLinkHandler(HandleLinkAdded));
                ResourceStore.GetResourceManager().AddLinkRemovedHandler(new ResourceLinkHandler(HandleLinkRemoved));
            }
        }

        public override void UnsubscribeStoreEvents(bool disposing)
        {
            if (IsMonitoring())
            {
                ResourceStore.GetResourceManager().RemoveLinkAddedHandler(new ResourceLinkHandler(HandleLinkAdded));
                ResourceStore.GetResourceManager().RemoveLinkRemovedHandler(new ResourceLinkHandler(HandleLinkRemoved));
            }
            base.UnsubscribeStoreEvents(disposing);
        }

        private bool IsWantedType(int id)
        {
            return typeId == -1 || ResourceStore.GetResourceManager().GetResourceTypeID(id) == typeId;
        }

        /// <summary>
        /// Whether a link event of the source through the property concerns this list.
        /// </summary>
        private bool IsOwnLink(IStorageRecord source, int linkId)
        {
            if (source.Id != owner.Id)
            {
                return false;
            }
            if (linkId == propId)
            {
                return true;
            }
            return !directed && linkId == -propId && ResourceStore.GetResourceManager().IsLinkedProperty(propId);
        }

        private void HandleLinkAdded(object sender, LinkChangeEventArgs args)
        {
            if (IsOwnLink(args.Source, args.LinkId) && IsWantedType(args.Target.Id) && !ContainsResource(args.Target))
            {
                InsertResource(args.Target);
            }
        }

        private void HandleLinkRemoved(object sender, LinkChangeEventArgs args)
        {
            if (!IsOwnLink(args.Source, args.LinkId) || !ContainsResource(args.Target))
            {
                return;
            }
            if (!directed && ResourceStore.GetResourceManager().IsLinkedProperty(propId) &&
                (owner.HasLink(propId, args.Target) || owner.HasLink(-propId, args.Target)))
            {
                return;
            }
            RemoveResource(args.Target);
        }

        protected internal override string GetListName()
        {
            StringBuilder builder = new StringBuilder("LinkedResourceList");
            if (IsMonitoring())
            {
                builder.Append("L");
            }
            builder.Append("(");
            builder.Append(owner.Id);
            builder.Append(":");
            builder.Append(propId);
            builder.Append(")");
            return builder.ToString();
        }
    }
}
