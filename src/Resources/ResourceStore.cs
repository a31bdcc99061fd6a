using System;
using Behaviours;
using Callbacks;
using Database;

namespace Resources
{
    /// <summary>
    /// The public face of the resources: opens the store kept in a folder,
    /// registers resource types and properties, creates and finds resources,
    /// builds the live resource lists, and raises the events that keep those
    /// lists current.
    /// Events: ResourceUpdated (a property changed; id -1 when a new resource
    /// was stored), ResourceChanged (the resource is being deleted; sender is
    /// the resource), LinkAdded and LinkRemoved.
    /// Names kept from the callers: GetPropertyID / GetPropertyName work on
    /// resource TYPES; NamePropertyID / PropertyIDName on properties.
    /// </summary>
    public class ResourceStore
    {
        private static ResourceStore instance;

        private StoreChangedHandler resourceUpdated;
        private EventHandler resourceChanged;
        private ResourceLinkHandler linkAdded;
        private ResourceLinkHandler linkRemoved;

        private ResourceStore()
        {
        }

        /// <summary>
        /// Opens the resource store kept in the folder (creating it if needed)
        /// and makes it the one GetResourceManager returns.
        /// </summary>
        public static ResourceStore Open(String directory)
        {
            Toolbox.Instance().Open(directory);
            // This runs on every Open, after Toolbox has opened the folder, so each opened store
            // has the internal _DisplayName property. It is registered as a plain, non-directed
            // String property.
            Toolbox.Instance().RegisterProperty("_DisplayName", PropertyType.String, ResourceFlags.Internal, false);
            // The static is set only after Toolbox has opened and registered successfully. If
            // either call throws, GetResourceManager keeps returning whatever was open before.
            instance = new ResourceStore();
            return instance;
        }

        /// <summary>
        /// The open resource store; throws ResourceException if none is open.
        /// </summary>
        public static ResourceStore GetResourceManager()
        {
            // Throwing here, rather than returning null, makes a call made before Open, or after
            // Close, fail at once.
            if (instance == null)
            {
                throw new ResourceException("The resource store is not open");
            }
            return instance;
        }

        /// <summary>
        /// Writes everything out and closes the store.
        /// </summary>
        public void Close()
        {
            // The static is cleared only when this object is the current store, so closing an
            // older ResourceStore leaves a newer current one in place. Once cleared,
            // GetResourceManager throws until Open is called again.
            if (instance == this)
            {
                instance = null;
            }
            Toolbox.Instance().Close();
        }

#region Registration

        /// <summary>
        /// Registers a resource type; displayName names the properties whose
        /// text makes a resource's DisplayName ("First Last", "Name|Title").
        /// </summary>
        public int RegisterResourceType(String name, String displayName)
        {
            return Toolbox.Instance().RegisterResourceType(name, displayName);
        }

        public int RegisterProperty(String name, PropertyType type)
        {
            // Plain properties are always registered with no resource flags and as not directed.
            return Toolbox.Instance().RegisterProperty(name, type, ResourceFlags.None, false);
        }

        /// <summary>
        /// Registers a link property; with LinkTypeFlags.Directed its links go
        /// from a source to a target (the target sees them as incoming).
        /// </summary>
        public int RegisterLinkType(String name, LinkTypeFlags linkFlags, ResourceFlags flags)
        {
            // Of the link flags, only the Directed bit is passed on, as a bool. For example,
            // Directed combined with any other flag gives true, and flags without Directed give
            // false.
            return Toolbox.Instance().RegisterProperty(name, PropertyType.Link, flags, (linkFlags & LinkTypeFlags.Directed) != 0);
        }

#endregion
#region Resources and names

        /// <summary>
        /// A new resource of the type. It is held in memory while its creator
        /// sets it up, and stored when the creator calls ReleaseReference.
        /// </summary>
        public IStorageRecord CreateResource(String type)
        {
            return Toolbox.Instance().CreateResource(type);
        }

        public IStorageRecord GetResourceFromID(int id)
        {
            return Toolbox.Instance().GetResource(id);
        }

        /// <summary>
        /// The type id of the resource.
        /// </summary>
        public int GetResourceTypeID(int resourceId)
        {
            return Toolbox.Instance().GetResourceType(resourceId);
        }

        /// <summary>
        /// The id of the property.
        /// </summary>
        public int NamePropertyID(String name)
        {
            return Toolbox.Instance().GetPropertyId(name);
        }

        /// <summary>
        /// The name of the property.
        /// </summary>
        public String PropertyIDName(int propId)
        {
            return Toolbox.Instance().GetPropertyName(propId);
        }

        /// <summary>
        /// The id of the resource TYPE of this name.
        /// </summary>
        public int GetPropertyID(String typeName)
        {
            return Toolbox.Instance().GetResourceTypeId(typeName);
        }

        /// <summary>
        /// The name of the resource TYPE of this id.
        /// </summary>
        public String GetPropertyName(int typeId)
        {
            return Toolbox.Instance().GetResourceTypeName(typeId);
        }

        public PropertyType TypeOfProperty(int propId)
        {
            return Toolbox.Instance().GetPropertyType(propId);
        }

        /// <summary>
        /// Whether the property is a directed link.
        /// </summary>
        public bool IsLinkedProperty(int propId)
        {
            return Toolbox.Instance().IsDirectedLink(propId);
        }

#endregion
#region Stored rows

        /// <summary>
        /// The stored rows of the property: (Id, Id2) link rows for a link
        /// property, else (Id, PropValue) rows.
        /// </summary>
        public IStorageCollection GetResourcesWithProperty(int propId)
        {
            return Toolbox.Instance().FindPropertyRows(propId);
        }

        /// <summary>
        /// The same rows as GetResourcesWithProperty(propId).
        /// </summary>
        public IStorageCollection GetResourcesWithNamedProperty(int propId)
        {
            // Despite its name, this runs the same lookup as GetResourcesWithProperty(propId),
            // with no name involved.
            return Toolbox.Instance().FindPropertyRows(propId);
        }

        public IStorageCollection GetResourcesWithProperty(int propId, String value)
        {
            return Toolbox.Instance().FindPropertyRows(propId, value);
        }

        public IStorageCollection GetResourcesWithProperty(int propId, String from, String to)
        {
            return Toolbox.Instance().FindPropertyRows(propId, from, to);
        }

        public IStorageCollection GetResourcesWithProperty(int propId, int value)
        {
            return Toolbox.Instance().FindPropertyRows(propId, value);
        }

        public IStorageCollection GetResourcesWithProperty(int propId, int from, int to)
        {
            return Toolbox.Instance().FindPropertyRows(propId, from, to);
        }

        public IStorageCollection GetResourcesWithProperty(int propId, DateTime value)
        {
            return Toolbox.Instance().FindPropertyRows(propId, value);
        }

        public IStorageCollection GetResourcesWithProperty(int propId, DateTime from, DateTime to)
        {
            return Toolbox.Instance().FindPropertyRows(propId, from, to);
        }

        /// <summary>
        /// The stored (Id, Type) rows of the resources of the type.
        /// </summary>
        public IStorageCollection GetResourcesOfType(String typeName)
        {
            return Toolbox.Instance().FindResourcesOfType(typeName);
        }

#endregion
#region Live lists

        /// <summary>
        /// Every resource of the type, kept current.
        /// </summary>
        public ILinkQuery GetAllResourcesLive(String type)
        {
            return new TypeResourceList(type, true);
        }

        /// <summary>
        /// The resources (of the type, or of any type when null) whose Int,
        /// String or DateTime property equals the value, kept current.
        /// </summary>
        public ILinkQuery FindResourcesLive(String type, int propId, object value)
        {
            // A null upper bound is what selects an equality match here, where the overload below
            // uses a range.
            return new SelectResourceList(this, type, propId, value, null, true, false);
        }

        /// <summary>
        /// The resources whose Int, String or DateTime property lies between
        /// from and to (both included), kept current.
        /// </summary>
        public ILinkQuery FindResourcesLive(String type, int propId, object from, object to)
        {
            // Both bounds are passed as objects, so from and to must suit the property's type
            // (Int, String or DateTime).
            return new SelectResourceList(this, type, propId, from, to, true, false);
        }

        /// <summary>
        /// The resources that have the property (or link), kept current.
        /// </summary>
        public ILinkQuery FindResourcesWithPropLive(String type, int propId)
        {
            // No value is given, so this constructor matches on the property being present at all.
            return new SelectResourceList(this, type, propId, true, false);
        }

#endregion
#region Events

        public void AddResourceUpdatedHandler(StoreChangedHandler handler)
        {
            resourceUpdated += handler;
        }

        public void RemoveResourceUpdatedHandler(StoreChangedHandler handler)
        {
            resourceUpdated -= handler;
        }

        public void AddResourceChangedHandler(EventHandler handler)
        {
            resourceChanged += handler;
        }

        public void RemoveResourceChangedHandler(EventHandler handler)
        {
            resourceChanged -= handler;
        }

        public void AddLinkAddedHandler(ResourceLinkHandler handler)
        {
            linkAdded += handler;
        }

        public void RemoveLinkAddedHandler(ResourceLinkHandler handler)
        {
            linkAdded -= handler;
        }

        public void AddLinkRemovedHandler(ResourceLinkHandler handler)
        {
            linkRemoved += handler;
        }

        public void RemoveLinkRemovedHandler(ResourceLinkHandler handler)
        {
            linkRemoved -= handler;
        }

        internal void FireResourceUpdated(IStorageRecord resource, int propId)
        {
            // The delegate is copied to a local before the null test, so a handler removed on
            // another thread between the test and the call cannot leave a null delegate to invoke.
            // The other Fire methods follow the same pattern.
            StoreChangedHandler handlers = resourceUpdated;
            if (handlers != null)
            {
                // propId is passed as given, so a stored new resource arrives with -1 as described
                // above.
                handlers(this, new ResourceIdEventArgs(resource, propId));
            }
        }

        internal void FireResourceDeleting(IStorageRecord resource)
        {
            EventHandler handlers = resourceChanged;
            if (handlers != null)
            {
                // Unlike the other events, the sender here is the deleted resource, not the store.
                // Handlers must cast sender to IStorageRecord rather than to ResourceStore.
                handlers(resource, EventArgs.Empty);
            }
        }

        internal void FireLinkAdded(IStorageRecord source, IStorageRecord target, int propId)
        {
            ResourceLinkHandler handlers = linkAdded;
            if (handlers != null)
            {
                handlers(this, new LinkChangeEventArgs(source, target, propId));
            }
        }

        internal void FireLinkRemoved(IStorageRecord source, IStorageRecord target, int propId)
        {
            ResourceLinkHandler handlers = linkRemoved;
            if (handlers != null)
            {
                handlers(this, new LinkChangeEventArgs(source, target, propId));
            }
        }

#endregion
    }
}
