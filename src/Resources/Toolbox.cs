/*
 * Stores resources in a DataStore and keeps in-memory registries that map resource type and
 * property names to ids, plus one cached Resource object per id. Open creates or loads the store,
 * binds an accessor to each table and rebuilds the registries from the ResourceTypes and PropTypes
 * rows. The storage calls start with GetTable, which throws once Close has run. A new resource is
 * remote (cached, counted in remoteReferences, with no Resources row) until CreateResourceRecord
 * writes it. The On... methods turn changes to stored resources into ResourceStore events and stay
 * silent for remote ones. Methods that write rows or change the registries and cache lock the
 * instance; that lock is reentrant, so UpdateProperty can call InsertProperty while holding it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using App.Trees;
using Callbacks;
using Database;

namespace Resources
{
    /// <summary>
    /// The back end of the resources: the DataStore they are kept in, the
    /// registered resource types and properties, and the Resource objects in
    /// use (one object per id). Resource calls it to load and write its
    /// properties and links and to report its changes, which go out as
    /// ResourceStore events.
    /// A resource made by ResourceStore.CreateResource is "remote" (held only
    /// in memory) until its creator releases it (ReleaseReference); it is then
    /// written to the store.
    /// Tables: ResourceTypes, PropTypes, Resources (Id, Type), one table of
    /// (Id, PropType, PropValue) rows per property type, and Links (Id, Id2, PropType).
    /// </summary>
    internal class Toolbox
    {
        /// <summary>
        /// File name of the store inside the folder, used both to test for existing files and to
        /// build the DataStore.
        /// </summary>
        private const String StoreName = "resources";
        private const String LinksTable = "Links";
        /// <summary>
        /// Value table for each PropertyType, indexed by the enum's integer value. A null entry
        /// means that type has no value table: GetPropertyTable throws for it and
        /// LoadResourceProperties returns no rows.
        /// </summary>
        private static readonly String[] PropertyTables = { "IntProps", "StringProps", "DateProps", null, "BlobProps", "DoubleProps", "LongStringProps" };
        /// <summary>
        /// Column kind of PropValue for the table at the same index of PropertyTables. DefineTables
        /// never reads the entry that sits opposite the null table.
        /// </summary>
        private static readonly ColumnKind[] PropertyColumns = { ColumnKind.Integer, ColumnKind.Text, ColumnKind.DateTime, ColumnKind.Integer, ColumnKind.Blob, ColumnKind.Double, ColumnKind.Text };
        private static readonly Toolbox instance = new Toolbox();

        private IStorage storage;
        private IStorageAccessor resourceTypes;
        private IStorageAccessor propTypes;
        private IStorageAccessor resources;
        private IStorageAccessor links;
        /// <summary>
        /// Parallel to PropertyTables and filled by Open. It keeps a null slot wherever
        /// PropertyTables has no name, so both arrays share the same index.
        /// </summary>
        private IStorageAccessor[] propTables = new IStorageAccessor[PropertyTables.Length];
        private Dictionary<String, int> typeIds = new Dictionary<String, int>();
        /// <summary>
        /// Type id to {name, display name}. RegisterResourceType replaces element 1 in place when
        /// the display name changes.
        /// </summary>
        private Dictionary<int, String[]> types = new Dictionary<int, String[]>();
        private Dictionary<String, int> propIds = new Dictionary<String, int>();
        private Dictionary<int, PropertyInfo> props = new Dictionary<int, PropertyInfo>();
        /// <summary>
        /// One Resource object per id, so every caller asking for an id shares the same object. It
        /// holds remote resources and stored ones loaded by GetResource until ReleaseResource or
        /// OnResourceDeleted drops them.
        /// </summary>
        private Dictionary<int, Resource> cache = new Dictionary<int, Resource>();
        /// <summary>
        /// Being a key here is what makes a resource remote. The value counts its references and
        /// starts at 1 in CreateResource.
        /// </summary>
        private Dictionary<int, int> remoteReferences = new Dictionary<int, int>();
        /// <summary>
        /// Next id CreateResource hands out. It also advances for remote resources that are never
        /// stored, so their ids are not handed out again while the store stays open.
        /// </summary>
        private int nextResourceId;

        /// <summary>
        /// directed is only meaningful together with a Link type; IsDirectedLink checks both.
        /// </summary>
        private class PropertyInfo
        {
            internal String name;
            internal PropertyType type;
            internal ResourceFlags flags;
            internal bool directed;
        }

        private Toolbox()
        {
        }

        public static Toolbox Instance()
        {
            return instance;
        }

#region Opening and closing

        internal bool IsOpen()
        {
            return storage != null;
        }

        /// <summary>
        /// Opens the resource store kept in the folder, creating it if needed.
        /// </summary>
        internal void Open(String directory)
        {
            lock (this)
            {
                // Only one store can be open at a time, so Close must run before another folder is
                // opened.
                if (IsOpen())
                {
                    throw new ResourceException("A resource store is already open");
                }
                Directory.CreateDirectory(directory);
                DataStore newStore = new DataStore(directory, StoreName);
                try
                {
                    // An existing store that does not report itself clean is rebuilt before any
                    // accessor is taken from it.
                    if (DatabaseFiles.Exists(directory, StoreName))
                    {
                        newStore.Open();
                        if (!newStore.IsClean())
                        {
                            newStore.Rebuild();
                        }
                    }
                    else
                    {
                        // A new store gets its schema and is saved at once, so the next Open finds
                        // the files and takes the other branch.
                        DefineTables(newStore);
                        newStore.Save();
                    }
                    // storage is set before the accessors and LoadRegistries run. The catch resets
                    // it to null, so a failure anywhere leaves IsOpen false and a later Open can
                    // try again.
                    storage = newStore.GetPageSource();
                    resourceTypes = storage.GetAccessor("ResourceTypes");
                    propTypes = storage.GetAccessor("PropTypes");
                    resources = storage.GetAccessor("Resources");
                    links = storage.GetAccessor(LinksTable);
                    for (int i = 0; i < PropertyTables.Length; i++)
                    {
                        // Null names keep null slots, which keeps propTables aligned with
                        // PropertyTables.
                        propTables[i] = PropertyTables[i] == null ? null : storage.GetAccessor(PropertyTables[i]);
                    }
                    LoadRegistries();
                }
                catch (Exception)
                {
                    storage = null;
                    newStore.Reset();
                    throw;
                }
            }
        }

        private static void DefineTables(DataStore target)
        {
            // Each table's first column is its Id.
            TableSchema table = target.CreateTable("ResourceTypes");
            table.AddColumn("Id", ColumnKind.Integer, true);
            table.AddColumn("Name", ColumnKind.Text, true);
            table.AddColumn("DisplayName", ColumnKind.Text, false);
            table = target.CreateTable("PropTypes");
            table.AddColumn("Id", ColumnKind.Integer, true);
            table.AddColumn("Name", ColumnKind.Text, true);
            table.AddColumn("DataType", ColumnKind.Integer, false);
            table.AddColumn("Flags", ColumnKind.Integer, false);
            table.AddColumn("LinkFlags", ColumnKind.Integer, false);
            table = target.CreateTable("Resources");
            table.AddColumn("Id", ColumnKind.Integer, true);
            table.AddColumn("Type", ColumnKind.Integer, true);
            for (int i = 0; i < PropertyTables.Length; i++)
            {
                if (PropertyTables[i] != null)
                {
                    table = target.CreateTable(PropertyTables[i]);
                    table.AddColumn("Id", ColumnKind.Integer, true);
                    table.AddColumn("PropType", ColumnKind.Integer, true);
                    table.AddColumn("PropValue", PropertyColumns[i], false);
                    // The (PropType, PropValue) index serves the value and range queries of
                    // FindPropertyRows. Blob and LongString tables get no such index.
                    if (PropertyColumns[i] != ColumnKind.Blob && (PropertyType)i != PropertyType.LongString)
                    {
                        table.AddCompoundIndex("PropType", "PropValue");
                    }
                }
            }
            table = target.CreateTable(LinksTable);
            table.AddColumn("Id", ColumnKind.Integer, false);
            table.AddColumn("Id2", ColumnKind.Integer, false);
            table.AddColumn("PropType", ColumnKind.Integer, true);
            // Links carries both orders so LoadLinksFrom (by Id) and LoadLinksTo (by Id2) each
            // have an index that starts with the id they look up.
            table.AddCompoundIndex("Id", "Id2");
            table.AddCompoundIndex("Id2", "Id");
        }

        private void LoadRegistries()
        {
            // The cache and remote marks are cleared too, so no Resource object from an earlier
            // open survives into this one.
            typeIds.Clear();
            types.Clear();
            propIds.Clear();
            props.Clear();
            cache.Clear();
            remoteReferences.Clear();
            foreach (IPropertyRow row in resourceTypes.Query("Id", QueryMode.Equal))
            {
                AddType(row.GetInt("Id"), row.GetString("Name"), row.GetString("DisplayName"));
            }
            foreach (IPropertyRow row in propTypes.Query("Id", QueryMode.Equal))
            {
                // Only the Directed bit of the stored LinkFlags value is kept.
                AddProperty(row.GetInt("Id"), row.GetString("Name"), (PropertyType)row.GetInt("DataType"),
                    (ResourceFlags)row.GetInt("Flags"), (row.GetInt("LinkFlags") & (int)LinkTypeFlags.Directed) != 0);
            }
            IStorageCollection all = resources.Query("Id", QueryMode.Equal);
            int count = ((ICollection)all).Count;
            // The last row of the Id query gives the highest id. For example, rows ending with id
            // 41 make the next id 42, and an empty table starts ids at 1.
            nextResourceId = count == 0 ? 1 : all.GetRow(count - 1).GetInt("Id") + 1;
        }

        internal void Close()
        {
            lock (this)
            {
                // Closing a store that is not open does nothing.
                if (!IsOpen())
                {
                    return;
                }
                try
                {
                    storage.Close();
                }
                finally
                {
                    storage = null;
                    cache.Clear();
                    remoteReferences.Clear();
                }
            }
        }

        private IStorageAccessor GetTable(IStorageAccessor table)
        {
            // Guard shared by the table methods: it throws when no store is open and otherwise
            // hands back the accessor unchanged.
            if (!IsOpen())
            {
                throw new ResourceException("The resource store is not open");
            }
            return table;
        }

        private IStorageAccessor GetPropertyTable(int propId)
        {
            // The property's type picks the value table. A negative link id resolves through
            // GetProperty to its positive one. A type whose slot is null or out of range throws,
            // naming the property.
            PropertyType type = GetPropertyType(propId);
            IStorageAccessor table = (int)type < propTables.Length ? propTables[(int)type] : null;
            if (table == null)
            {
                throw new ResourceException(GetPropertyName(propId) + " is a " + type + " property, which has no value table");
            }
            return GetTable(table);
        }

#endregion
#region Types and properties

        private void AddType(int id, String name, String displayName)
        {
            // A repeated id or name overwrites the earlier entry.
            typeIds[name] = id;
            types[id] = new String[] { name, displayName };
        }

        private void AddProperty(int id, String name, PropertyType type, ResourceFlags flags, bool directed)
        {
            PropertyInfo info = new PropertyInfo();
            info.name = name;
            info.type = type;
            info.flags = flags;
            info.directed = directed;
            propIds[name] = id;
            props[id] = info;
        }

        /// <summary>
        /// Registers a resource type, or updates the display name of a
        /// registered one; returns its id.
        /// </summary>
        internal int RegisterResourceType(String name, String displayName)
        {
            lock (this)
            {
                // An existing name returns its id. If the display name differs, the change is
                // saved to the type's row and then to the cache; an unchanged name writes nothing.
                if (String.IsNullOrEmpty(name))
                {
                    throw new ResourceException("A resource type needs a name");
                }
                int id;
                if (typeIds.TryGetValue(name, out id))
                {
                    if (types[id][1] != displayName)
                    {
                        IPropertyRow row = GetTable(resourceTypes).FindRow("Id", id);
                        row.SetValue("DisplayName", displayName);
                        row.Save();
                        types[id][1] = displayName;
                    }
                    return id;
                }
                // Ids are dense from 1: with ids 1 to 3 registered, the next type gets 4.
                id = types.Count + 1;
                // The columns of the new row are set on the accessor, then Commit writes it;
                // AddType follows only after the write succeeds.
                GetTable(resourceTypes).SetValue("Id", id);
                resourceTypes.SetValue("Name", name);
                resourceTypes.SetValue("DisplayName", displayName);
                resourceTypes.Commit();
                AddType(id, name, displayName);
                return id;
            }
        }

        /// <summary>
        /// Registers a property (a link property is directed when asked);
        /// returns its id. Registering a name again with the same type returns
        /// the same id.
        /// </summary>
        internal int RegisterProperty(String name, PropertyType type, ResourceFlags flags, bool directed)
        {
            lock (this)
            {
                if (String.IsNullOrEmpty(name))
                {
                    throw new ResourceException("A property needs a name");
                }
                // Bool is refused, as is any integer cast to PropertyType that the enum does not
                // define, such as (PropertyType)99.
                if (type == PropertyType.Bool || !Enum.IsDefined(typeof(PropertyType), type))
                {
                    throw new ResourceException("'" + type + "' properties are not supported");
                }
                int id;
                if (propIds.TryGetValue(name, out id))
                {
                    // Registering a name again must repeat its type and directedness, or it
                    // throws. The flags passed the second time are ignored and the first ones
                    // kept.
                    if (props[id].type != type || props[id].directed != directed)
                    {
                        throw new ResourceException("Property " + name + " is already registered as a " + props[id].type + " property");
                    }
                    return id;
                }
                // Same dense numbering as resource types: the next id is one more than the number
                // of properties registered.
                id = props.Count + 1;
                GetTable(propTypes).SetValue("Id", id);
                propTypes.SetValue("Name", name);
                propTypes.SetValue("DataType", (int)type);
                propTypes.SetValue("Flags", (int)flags);
                // Only the Directed bit or 0 is stored; LoadRegistries reads it back into
                // PropertyInfo.directed.
                propTypes.SetValue("LinkFlags", directed ? (int)LinkTypeFlags.Directed : 0);
                propTypes.Commit();
                AddProperty(id, name, type, flags, directed);
                return id;
            }
        }

        public int GetResourceTypeId(String name)
        {
            int id;
            // The null check turns a null name into the same ResourceException as an unknown name,
            // rather than the dictionary's own exception.
            if (name == null || !typeIds.TryGetValue(name, out id))
            {
                throw new ResourceException("Unknown resource type '" + name + "'");
            }
            return id;
        }

        private String[] GetTypeEntry(int typeId)
        {
            String[] entry;
            if (!types.TryGetValue(typeId, out entry))
            {
                throw new ResourceException("Unknown resource type id " + typeId);
            }
            return entry;
        }

        public String GetResourceTypeName(int typeId)
        {
            return GetTypeEntry(typeId)[0];
        }

        /// <summary>
        /// The display name template of the type: property names, with "|"
        /// between alternatives (see Resource.DisplayName).
        /// </summary>
        public String GetResourceTypeDisplayName(int typeId)
        {
            return GetTypeEntry(typeId)[1];
        }

        public int GetPropertyId(String name)
        {
            int id;
            if (name == null || !propIds.TryGetValue(name, out id))
            {
                throw new ResourceException("Unknown property '" + name + "'");
            }
            return id;
        }

        /// <summary>
        /// The property; a negative id (the reverse side of a directed link)
        /// stands for its positive one.
        /// </summary>
        private PropertyInfo GetProperty(int propId)
        {
            PropertyInfo info;
            // The absolute value makes -5 and 5 resolve to the same property, so name, type and
            // flags are shared by both sides of a link.
            if (!props.TryGetValue(Math.Abs(propId), out info))
            {
                throw new ResourceException("Unknown property id " + propId);
            }
            return info;
        }

        public String GetPropertyName(int propId)
        {
            return GetProperty(propId).name;
        }

        public PropertyType GetPropertyType(int propId)
        {
            return GetProperty(propId).type;
        }

        public ResourceFlags GetPropertyFlags(int propId)
        {
            return GetProperty(propId).flags;
        }

        public bool IsDirectedLink(int propId)
        {
            PropertyInfo info = GetProperty(propId);
            // A property registered as directed still reports false here unless its type is Link.
            return info.type == PropertyType.Link && info.directed;
        }

#endregion
#region Resources

        /// <summary>
        /// A new resource, remote until its creator releases it.
        /// </summary>
        internal Resource CreateResource(String typeName)
        {
            lock (this)
            {
                // An unknown type throws before any id is used.
                int typeId = GetResourceTypeId(typeName);
                // This call only checks that the store is open; its result is not needed.
                GetTable(resources);
                // With nextResourceId at 42 the resource gets id 42 and the counter moves to 43.
                // Nothing is written to the store yet.
                Resource resource = new Resource(nextResourceId++, typeId);
                cache[resource.Id] = resource;
                remoteReferences[resource.Id] = 1;
                return resource;
            }
        }

        /// <summary>
        /// The resource object of the id; throws InvalidResourceIdException if
        /// there is no such resource.
        /// </summary>
        public IStorageRecord GetResource(int id)
        {
            lock (this)
            {
                Resource resource;
                if (cache.TryGetValue(id, out resource))
                {
                    return resource;
                }
                // This is an existence check: it throws InvalidResourceIdException when neither
                // the cache nor the Resources table knows the id, so nothing is cached for a bad
                // id.
                GetResourceType(id);
                resource = new Resource(id);
                cache[id] = resource;
                return resource;
            }
        }

        /// <summary>
        /// The type id of the resource.
        /// </summary>
        public int GetResourceType(int id)
        {
            Resource resource;
            // The cache is checked first because a remote resource has no Resources row; its
            // cached object is the only place its type is kept.
            if (cache.TryGetValue(id, out resource))
            {
                return resource.TypeId;
            }
            IPropertyRow row = GetTable(resources).FindRow("Id", id);
            if (row == null)
            {
                throw new InvalidResourceIdException(id);
            }
            return row.GetInt("Type");
        }

        public bool IsRemoteResource(int id)
        {
            return remoteReferences.ContainsKey(id);
        }

        /// <summary>
        /// Drops one reference to a remote resource; returns how many are left
        /// (0 for a stored resource).
        /// </summary>
        public int DecrementReferenceCount(Resource resource)
        {
            lock (this)
            {
                int count;
                // A stored resource has no entry, so it reports 0 without any change.
                if (!remoteReferences.TryGetValue(resource.Id, out count))
                {
                    return 0;
                }
                // The count does not go below 0. The entry stays even at 0, so the resource
                // remains remote until CreateResourceRecord or DeleteResource removes it.
                if (count > 0)
                {
                    count--;
                }
                remoteReferences[resource.Id] = count;
                return count;
            }
        }

        /// <summary>
        /// Writes the record of a remote resource, which is stored from now on,
        /// and tells the lists it exists.
        /// </summary>
        public void CreateResourceRecord(int id)
        {
            Resource resource;
            lock (this)
            {
                // The object must still be cached; if not, the dictionary indexer throws
                // KeyNotFoundException before anything is written.
                resource = cache[id];
                GetTable(resources).SetValue("Id", id);
                resources.SetValue("Type", resource.TypeId);
                resources.Commit();
                // The remote mark goes before the event, so handlers and later On... calls already
                // treat the resource as stored.
                remoteReferences.Remove(id);
            }
            // NoResource in place of a property id marks a newly stored resource. The event fires
            // outside the lock, so the lock is not held while handlers run.
            ResourceStore.GetResourceManager().FireResourceUpdated(resource, ResourceIdEventArgs.NoResource);
        }

        /// <summary>
        /// Forgets the resource object; the next GetResource loads it again.
        /// </summary>
        public void ReleaseResource(Resource resource)
        {
            lock (this)
            {
                // A remote resource stays cached because that object is its only copy. Dropping it
                // would make GetResource look for a Resources row that does not exist and throw.
                if (!IsRemoteResource(resource.Id))
                {
                    cache.Remove(resource.Id);
                }
            }
        }

        /// <summary>
        /// Deletes the records of the resource: itself, its properties and its links.
        /// </summary>
        public void DeleteResource(Resource resource)
        {
            int id = resource.Id;
            lock (this)
            {
                // A remote resource has no Resources row, so only its remote mark is dropped. Its
                // cached object stays until OnResourceDeleted.
                if (remoteReferences.Remove(id))
                {
                    return;
                }
                IPropertyRow row = GetTable(resources).FindRow("Id", id);
                if (row != null)
                {
                    row.Delete();
                }
                // A resource's values can sit in any value table, so each one is searched by Id.
                foreach (IStorageAccessor table in propTables)
                {
                    if (table != null)
                    {
                        DeleteRows(table.Query("Id", id, QueryMode.Equal, SortOrder.None));
                    }
                }
                // The resource's links are removed whether it is the source or the target.
                DeleteRows(LoadLinksFrom(id));
                DeleteRows(LoadLinksTo(id));
            }
        }

        private static void DeleteRows(IStorageCollection rows)
        {
            foreach (IPropertyRow row in rows)
            {
                row.Delete();
            }
        }

#endregion
#region Properties and links

        private IPropertyRow FindPropertyRow(int id, int propId)
        {
            // A resource has one row per property in the same table, so rows found by Id are
            // filtered by PropType. The first match is returned, or null when there is none.
            foreach (IPropertyRow row in GetPropertyTable(propId).Query("Id", id, QueryMode.Equal, SortOrder.None))
            {
                if (row.GetInt("PropType") == propId)
                {
                    return row;
                }
            }
            return null;
        }

        public void InsertProperty(Resource resource, int propId, object value)
        {
            lock (this)
            {
                // A row is added without looking for an existing one; UpdateProperty is the path
                // that replaces a value.
                IStorageAccessor table = GetPropertyTable(propId);
                table.SetValue("Id", resource.Id);
                table.SetValue("PropType", propId);
                table.SetValue("PropValue", value);
                table.Commit();
            }
        }

        public void UpdateProperty(Resource resource, int propId, object value)
        {
            lock (this)
            {
                // A missing row falls back to an insert, so UpdateProperty also works for a
                // property set for the first time.
                IPropertyRow row = FindPropertyRow(resource.Id, propId);
                if (row == null)
                {
                    InsertProperty(resource, propId, value);
                    return;
                }
                row.SetValue("PropValue", value);
                row.Save();
            }
        }

        /// <summary>
        /// Deletes the stored value of the property (all its links for a link
        /// property) and tells the lists.
        /// </summary>
        public void DeleteProperty(Resource resource, int propId)
        {
            lock (this)
            {
                if (GetPropertyType(propId) == PropertyType.Link)
                {
                    // A positive id removes this resource's outgoing rows of the property.
                    if (propId > 0)
                    {
                        foreach (IPropertyRow row in LoadLinksFrom(resource.Id))
                        {
                            if (row.GetInt("PropType") == Math.Abs(propId))
                            {
                                row.Delete();
                            }
                        }
                    }
                    // Incoming rows go too for the reverse side (negative id) or an undirected
                    // link, which may be stored either way. For example, directed 5 with id 5
                    // removes only outgoing rows, id -5 removes only incoming rows with PropType
                    // 5, and undirected 7 removes both.
                    if (propId < 0 || !IsDirectedLink(propId))
                    {
                        foreach (IPropertyRow row in LoadLinksTo(resource.Id))
                        {
                            if (row.GetInt("PropType") == Math.Abs(propId))
                            {
                                row.Delete();
                            }
                        }
                    }
                }
                else
                {
                    IPropertyRow row = FindPropertyRow(resource.Id, propId);
                    if (row != null)
                    {
                        row.Delete();
                    }
                }
            }
            // The notice goes out after the lock is released and only for stored resources.
            OnPropertyChanged(resource, propId);
        }

        public void InsertLink(int sourceId, int targetId, int propId)
        {
            lock (this)
            {
                // One row is added with the property id as given. No event is raised here;
                // OnLinkAdded is the separate notice.
                GetTable(links).SetValue("Id", sourceId);
                links.SetValue("Id2", targetId);
                links.SetValue("PropType", propId);
                links.Commit();
            }
        }

        /// <summary>
        /// Deletes the stored link rows from source to target of the property.
        /// </summary>
        private void DeleteLinkRows(int sourceId, int targetId, int propId)
        {
            // The (Id, Id2) index finds every link between the pair. PropType then keeps only this
            // property's rows, since two resources can be linked by several properties.
            foreach (IPropertyRow row in GetTable(links).Query("Id", sourceId, "Id2", targetId))
            {
                if (row.GetInt("PropType") == propId)
                {
                    row.Delete();
                }
            }
        }

        /// <summary>
        /// Opens the stored blob of the property, or returns null.
        /// </summary>
        public Stream LoadBlobStream(int id, int propId)
        {
            lock (this)
            {
                IPropertyRow row = FindPropertyRow(id, propId);
                return row == null ? null : row.GetStream("PropValue");
            }
        }

        /// <summary>
        /// The stored (PropType, PropValue) rows of the resource's properties
        /// of the type; none for links, which LoadLinksFrom/To give.
        /// </summary>
        public IStorageCollection LoadResourceProperties(int id, PropertyType type)
        {
            lock (this)
            {
                // A type outside the table or without a value table yields an empty RecordSet
                // instead of the exception GetPropertyTable would throw.
                IStorageAccessor table = (int)type >= 0 && (int)type < propTables.Length ? propTables[(int)type] : null;
                if (table == null)
                {
                    return new RecordSet(null, new IdCollection(), false);
                }
                return GetTable(table).Query("Id", id, QueryMode.Equal, SortOrder.None);
            }
        }

        /// <summary>
        /// The stored links from the resource, as (Id2, PropType) rows sorted by Id2.
        /// </summary>
        public IStorageCollection LoadLinksFrom(int id)
        {
            // The full Int32 range on Id2 selects every target linked from this source.
            return GetTable(links).Query("Id", id, "Id2", Int32.MinValue, Int32.MaxValue);
        }

        /// <summary>
        /// The stored links to the resource, as (Id, PropType) rows sorted by Id.
        /// </summary>
        public IStorageCollection LoadLinksTo(int id)
        {
            return GetTable(links).Query("Id2", id, "Id", Int32.MinValue, Int32.MaxValue);
        }

        internal IStorageCollection FindPropertyRows(int propId)
        {
            // Link properties keep no value rows, so their rows come from Links, selected by
            // PropType.
            if (GetPropertyType(propId) == PropertyType.Link)
            {
                return GetTable(links).Query("PropType", propId, QueryMode.Equal, SortOrder.None);
            }
            return GetPropertyTable(propId).Query("PropType", propId, QueryMode.Equal, SortOrder.None);
        }

        internal IStorageCollection FindPropertyRows(int propId, object value)
        {
            return GetPropertyTable(propId).Query("PropType", propId, "PropValue", value);
        }

        internal IStorageCollection FindPropertyRows(int propId, object from, object to)
        {
            return GetPropertyTable(propId).Query("PropType", propId, "PropValue", from, to);
        }

        internal IStorageCollection FindResourcesOfType(String typeName)
        {
            // An unknown type name throws through GetResourceTypeId.
            return GetTable(resources).Query("Type", GetResourceTypeId(typeName), QueryMode.Equal, SortOrder.None);
        }

#endregion
#region Notifications

        public void OnPropertyChanged(Resource resource, int propId)
        {
            // Changes to a remote resource raise nothing; the lists learn of it only through the
            // event from CreateResourceRecord.
            if (!IsRemoteResource(resource.Id))
            {
                ResourceStore.GetResourceManager().FireResourceUpdated(resource, propId);
            }
        }

        public void OnLinkAdded(Resource source, Resource target, int propId)
        {
            // A link is announced only when both ends are stored.
            if (!IsRemoteResource(source.Id) && !IsRemoteResource(target.Id))
            {
                ResourceStore.GetResourceManager().FireLinkAdded(source, target, propId);
            }
        }

        /// <summary>
        /// Deletes the stored link (the reverse side of a directed link has a
        /// negative id; an undirected link may be stored either way) and tells
        /// the lists.
        /// </summary>
        public void OnLinkRemoved(Resource source, Resource target, int propId)
        {
            // If either end is remote, nothing is deleted and no event is sent.
            if (IsRemoteResource(source.Id) || IsRemoteResource(target.Id))
            {
                return;
            }
            lock (this)
            {
                if (propId < 0)
                {
                    // The reverse side is stored as a row from target to source with the positive
                    // id. Removing -5 from A to B deletes the rows Id=B, Id2=A, PropType=5.
                    DeleteLinkRows(target.Id, source.Id, -propId);
                }
                else
                {
                    DeleteLinkRows(source.Id, target.Id, propId);
                    if (!IsDirectedLink(propId))
                    {
                        // An undirected link may have been stored from either end, so both
                        // directions are cleared.
                        DeleteLinkRows(target.Id, source.Id, propId);
                    }
                }
            }
            // The event carries the property id as given, negative for the reverse side.
            ResourceStore.GetResourceManager().FireLinkRemoved(source, target, propId);
        }

        public void OnResourceDeleting(Resource resource)
        {
            if (!IsRemoteResource(resource.Id))
            {
                // Only stored resources raise this notice.
                ResourceStore.GetResourceManager().FireResourceDeleting(resource);
            }
        }

        public void OnResourceDeleted(Resource resource)
        {
            lock (this)
            {
                // The object is dropped for remote and stored resources alike, so a later
                // GetResource for this id has to find a Resources row or throw.
                cache.Remove(resource.Id);
            }
        }

#endregion
    }
}
