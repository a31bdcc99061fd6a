/*
 * Declares the storage layer's contracts. The public interfaces cover stores, accessors, row
 * collections, records, link queries and schema settings, and the internal ones cover tables,
 * databases and hosts, along with the enums their methods take. Accessors run column queries that
 * yield IStorageCollection row sets. IStorageSettings registers properties and link types and
 * answers lookups with ILinkQuery sets of IStorageRecord objects. Several enums give one number
 * more than one name, so a switch or a ToString call cannot tell those aliases apart.
 */
namespace Database {
    /// <summary>
    /// Deferred and Normal share the value 1, so there are only two distinct modes, and a switch
    /// may list only one of those two names.
    /// </summary>
    public enum SyncMode {
        Immediate = 0,
        Deferred = 1,
        Normal = 1
    }

    /// <summary>
    /// Equal is 0, so a default QueryMode is Equal.
    /// </summary>
    public enum QueryMode {
        Equal = 0,
        Prefix = 1
    }

    /// <summary>
    /// Has the same Name, Path, Version, Flush and Close members as IDatabase. It differs in that
    /// it opens accessors by name, while IDatabase opens hosts with options.
    /// </summary>
    public interface IStorage {
        IStorageAccessor GetAccessor(string name);

        string Name { get; }

        string Path { get; }

        int Version { get; }

        void Flush();

        void Close();
    }

    /// <summary>
    /// Most Query arguments are typed object, so the overload is chosen by the static types of the
    /// column, mode and order arguments. Passing a string in third place selects one of the two
    /// secondColumn overloads.
    /// </summary>
    public interface IStorageAccessor {
        void SetValue(string name, object value);

        IStorageCollection Query(string column, object value, QueryMode mode, SortOrder order);

        IStorageCollection Query(string column, object from, object to, QueryMode mode);

        IStorageCollection Query(string column, object value, string secondColumn, object from, object to);

        /// <summary>
        /// This overload takes only a column and a mode, with no value to match.
        /// </summary>
        IStorageCollection Query(string column, QueryMode mode);

        IStorageCollection Query(string column, object value, string secondColumn, object secondValue);

        /// <summary>
        /// Returns a non-generic ArrayList, so each element has to be cast by the caller.
        /// </summary>
        System.Collections.ArrayList GetColumns();

        int Count { get; }

        void Commit();

        int PurgeDeleted();

        IPropertyRow FindRow(string column, object value);

        void Rollback();

        bool IsDirty { get; }

        SyncMode SyncMode { get; }
    }

    /// <summary>
    /// A row set is IDisposable as well as an ICollection, so whoever obtains one should dispose
    /// it. The indexer and GetRow both take an int position and return an IPropertyRow.
    /// </summary>
    public interface IStorageCollection : System.Collections.ICollection, System.Collections.IEnumerable, System.IDisposable {
        IPropertyRow this[int index] { get; }

        IPropertyRow GetRow(int index);
    }

    /// <summary>
    /// Internal factory that builds a Resources.Value either from an arbitrary object or as an
    /// empty value.
    /// </summary>
    internal interface FieldFactory {
        global::Resources.Value CreateFrom(object value);

        global::Resources.Value CreateEmpty();
    }

    /// <summary>
    /// The values are distinct powers of two and can be ORed together. Without a [Flags] attribute,
    /// ToString prints a combination as a number; for example, Indexed | Unique prints 6.
    /// </summary>
    public enum ResourceFlags {
        None = 0,
        Internal = 1,
        Indexed = 2,
        Unique = 4,
        Required = 8,
        Transient = 16,
        CascadeDelete = 32
    }

    /// <summary>
    /// Almost every lookup comes in a pair, one keyed by an int property id and one by a string
    /// name. The plain, Live and Cached variants share the same parameter lists and differ only in
    /// name.
    /// </summary>
    public interface IStorageSettings {
        int RegisterProperty(string name, PropertyType type);

        int RegisterProperty(string name, PropertyType type, ResourceFlags flags);

        void RegisterProperties(string[] names, PropertyType type);

        int RegisterLinkType(string name, string displayName);

        int RegisterLinkType(string name, string displayName, LinkTypeFlags flags);

        void SetLinkDisplayName(string name, string displayName);

        string GetLinkDisplayName(string name);

        LinkTypeFlags GetLinkTypeFlags(string name);

        void DeleteProperty(int propertyId);

        IStorageRecord GetResource(string type);

        IStorageRecord NewResource(string type);

        IStorageRecord NewResourceTransient(string type);

        IStorageRecord LoadResource(int id);

        ILinkQuery FindResources(string type, int propertyId, object value);

        ILinkQuery FindResources(string type, string propertyName, object value);

        ILinkQuery FindResourcesLive(string type, int propertyId, object value);

        ILinkQuery FindResourcesLive(string type, string propertyName, object value);

        ILinkQuery FindResourcesCached(string type, int propertyId, object value);

        ILinkQuery FindResourcesCached(string type, string propertyName, object value);

        /// <summary>
        /// The from and to bounds are typed object, so whether they match the property's type is
        /// checked at run time, if at all, not at compile time.
        /// </summary>
        ILinkQuery FindResources(string type, int propertyId, object from, object to);

        ILinkQuery FindResources(string type, string propertyName, object from, object to);

        ILinkQuery FindResourcesLive(string type, int propertyId, object from, object to);

        ILinkQuery FindResourcesLive(string type, string propertyName, object from, object to);

        ILinkQuery FindResourcesCached(string type, int propertyId, object from, object to);

        ILinkQuery FindResourcesCached(string type, string propertyName, object from, object to);

        ILinkQuery FindResourcesWithProp(string type, int propertyId);

        ILinkQuery FindResourcesWithProp(string type, string propertyName);

        ILinkQuery FindResourcesWithPropLive(string type, int propertyId);

        ILinkQuery FindResourcesWithPropLive(string type, string propertyName);

        ILinkQuery FindResourcesWithPropCached(string type, int propertyId);

        ILinkQuery FindResourcesWithPropCached(string type, string propertyName);

        ILinkQuery GetAllResources(string type);

        ILinkQuery GetAllResourcesLive(string type);

        ILinkQuery EmptyResourceList { get; }

        IStorageRecord FindUniqueResource(string type, int propertyId, object value);

        IStorageRecord FindUniqueResource(string type, string propertyName, object value);

        int GetPropId(string name);

        string GetPropName(int propertyId);

        ResourceFlags GetPropFlags(int propertyId);

        PropertyType GetPropType(int propertyId);

        PropertyType GetPropType(string name);

        /// <summary>
        /// Binds another name to an existing property id; UnregisterPropAlias takes the same alias
        /// and id pair.
        /// </summary>
        void RegisterPropAlias(string alias, int propertyId);

        void UnregisterPropAlias(string alias, int propertyId);

        bool IsReadOnly();

        bool HasResourceTypes(string[] types);

        bool HasProperties(string[] names);

        void AddRestriction(string type, int propertyId, string targetType, int minCount, int maxCount);

        void RenameProperty(int propertyId, string name);

        void RenameLinkType(int linkTypeId, string name, string displayName);

        string GetDisplayName(int id);

        /// <summary>
        /// These are standard .NET events typed ResourceLinkHandler, carrying LinkChangeEventArgs.
        /// A subscriber stays referenced until it is removed with -=.
        /// </summary>
        event global::Callbacks.ResourceLinkHandler LinkAdded;

        event global::Callbacks.ResourceLinkHandler LinkDeleted;
    }

    /// <summary>
    /// Most operations exist twice, once by name and once by numeric id. Typed getters such as
    /// GetInt or GetDateTime read a single property. The QueryLinks family returns ILinkQuery sets,
    /// split into plain, reverse, directed and incoming variants.
    /// </summary>
    public interface IStorageRecord {
        int Id { get; }

        string TypeName { get; }

        int TypeId { get; }

        string DisplayName { get; set; }

        ILinkCollection Links { get; }

        void SetProperty(string name, object value);

        void SetProperty(int propertyId, object value);

        void RemoveProperty(string name);

        void RemoveProperty(int propertyId);

        void AddLink(string linkType, IStorageRecord target);

        void AddLink(int linkTypeId, IStorageRecord target);

        void RemoveLink(string linkType, IStorageRecord target);

        void RemoveLink(int linkTypeId, IStorageRecord target);

        object GetProperty(int propertyId);

        object GetProperty(string name);

        string GetString(string name);

        string GetString(int propertyId);

        int GetInt(string name);

        int GetInt(int propertyId);

        System.DateTime GetDateTime(string name);

        System.DateTime GetDateTime(int propertyId);

        double GetDouble(string name);

        double GetDouble(int propertyId);

        System.IO.Stream GetStream(string name);

        System.IO.Stream GetStream(int propertyId);

        IStorageRecord GetLink(string linkType);

        IStorageRecord GetLink(int linkTypeId);

        string GetText(string name);

        string GetText(int propertyId);

        ILinkQuery QueryLinks(string resourceType, string linkType);

        ILinkQuery QueryLinks(string resourceType, int linkTypeId);

        ILinkQuery QueryReverseLinks(string resourceType, string linkType);

        ILinkQuery QueryReverseLinks(string resourceType, int linkTypeId);

        ILinkQuery QueryDirectedLinks(string resourceType, string linkType);

        ILinkQuery QueryDirectedLinks(string resourceType, int linkTypeId);

        ILinkQuery QueryDirectedReverseLinks(string resourceType, string linkType);

        ILinkQuery QueryDirectedReverseLinks(string resourceType, int linkTypeId);

        ILinkQuery QueryIncomingLinks(string resourceType, string linkType);

        ILinkQuery QueryIncomingLinks(string resourceType, int linkTypeId);

        ILinkQuery QueryIncomingReverseLinks(string resourceType, string linkType);

        ILinkQuery QueryIncomingReverseLinks(string resourceType, int linkTypeId);

        System.Collections.ArrayList GetLinkIds();

        bool HasProperty(string name);

        bool HasProperty(int propertyId);

        bool HasLink(string linkType, IStorageRecord target);

        bool HasLink(int linkTypeId, IStorageRecord target);

        void Delete();

        void Release();

        void ReleaseReference();

        ILinkQuery OutgoingLinks();

        ILinkQuery IncomingLinks();
    }

    /// <summary>
    /// Value is typed object, so a caller must cast it, with Type reported alongside it.
    /// </summary>
    public interface IStorageEntry {
        string Name { get; }

        int Id { get; }

        PropertyType Type { get; }

        object Value { get; }
    }

    /// <summary>
    /// Internal per-column table with Save and Load, Commit and Rollback, and range and equality
    /// lookups. The Collect methods fill an IdCollection the caller passes in instead of returning
    /// one, so a single collector can gather results from several calls.
    /// </summary>
    internal interface ITable {
        void Save();

        void Load();

        void Commit();

        void Rollback();

        global::Resources.Value GetKeyProbe();

        global::Resources.Value GetLowerValue();

        global::Resources.Value GetUpperValue();

        /// <summary>
        /// GetLowerValue and GetUpperValue return Resources.Value, the same type as the from and to
        /// bounds taken here.
        /// </summary>
        void CollectRange(global::App.Trees.IdCollection collector, global::Resources.Value from, global::Resources.Value to);

        /// <summary>
        /// The IComparer is passed with each call, so the caller decides how key equality is
        /// judged.
        /// </summary>
        void CollectEqual(global::App.Trees.IdCollection collector, global::Resources.Value key, System.Collections.IComparer comparer);

        void CollectAll(global::App.Trees.IdCollection collector);

        global::Resources.Value Find(global::Resources.Value key);

        int GetRowCount();

        int GetCount();

        /// <summary>
        /// AddRow takes the raw object value and a row id and returns an int, whereas RemoveRow
        /// takes an already built Resources.Value key.
        /// </summary>
        int AddRow(object value, int rowId);

        void RemoveRow(global::Resources.Value key, int rowId);

        void Reset();

        string GetFileName();

        string GetTableName();

        string GetColumnName();

        void Compact();

        int GetVersion();
    }

    /// <summary>
    /// Int32 and Integer share 0, String and Text share 3, and DateTime and a share 4. Int64 is 1,
    /// Double is 2 and Blob is 5.
    /// </summary>
    public enum ColumnKind {
        Int32 = 0,
        Integer = 0,
        Int64 = 1,
        Double = 2,
        String = 3,
        Text = 3,
        DateTime = 4,
        a = 4,
        Blob = 5
    }

    /// <summary>
    /// None is 0, so a default SortOrder is None.
    /// </summary>
    public enum SortOrder {
        None = 0,
        Ascending = 1,
        Descending = 2
    }

    /// <summary>
    /// Internal counterpart of IStorage: OpenHost takes a name and StorageOptions and returns an
    /// IDatabaseHost.
    /// </summary>
    internal interface IDatabase {
        IDatabaseHost OpenHost(string name, StorageOptions options);

        string Name { get; }

        string Path { get; }

        int Version { get; }

        void Flush();

        void Close();
    }

    /// <summary>
    /// Exposes serialized fields and named table registrations, and points back to its IDatabase
    /// through Owner. It also reports a version, a SyncMode and a DataStore.
    /// </summary>
    internal interface IDatabaseHost {
        void AddField(SerializedField field);

        SerializedField GetField(string name);

        void RegisterTable(string name, ITable table);

        void UnregisterTable(string name, ITable table);

        System.Collections.ArrayList GetFields();

        string GetTableName();

        IDatabase Owner { get; }

        int GetVersion();

        SyncMode GetMode();

        DataStore GetStore();
    }

    /// <summary>
    /// Values are read and written by column name. GetInt and GetPropertyInt both take a column
    /// name and return an int.
    /// </summary>
    public interface IPropertyRow {
        object GetValue(string column);

        void SetValue(string column, object value);

        string GetString(string column);

        int GetInt(string column);

        int GetPropertyInt(string column);

        System.IO.Stream GetStream(string column);

        double GetDouble(string column);

        System.DateTime GetDateTime(string column);

        void Save();

        void Delete();
    }

    /// <summary>
    /// Several names share each number: Int, Integer and INT are 0, and Link and REFERENCE are 3.
    /// The numbers do not follow declaration order, since Link is 3, Stream and Blob are 4, and
    /// Double is 5. Every member has an explicit number, so reordering the lines changes nothing,
    /// but changing a number changes what any stored integer maps to.
    /// </summary>
    public enum PropertyType {
        Int = 0,
        Integer = 0,
        INT = 0,
        String = 1,
        String2 = 1,
        STRING = 1,
        DateTime = 2,
        DateTime2 = 2,
        DATE_TIME = 2,
        Double = 5,
        Stream = 4,
        Blob = 4,
        Link = 3,
        REFERENCE = 3,
        LongString = 6,
        Text2 = 6,
        Bool = 7
    }

    /// <summary>
    /// Powers of two like ResourceFlags, and likewise declared without [Flags].
    /// </summary>
    public enum LinkTypeFlags {
        None = 0,
        Directed = 1,
        Aggregation = 2,
        Counted = 4
    }

    public interface ILinkCollection {
        int Count { get; }

        System.Collections.IEnumerator GetEnumerator();
    }

    /// <summary>
    /// The three values are int.MaxValue minus 1, 2 and 3, so no two of them are equal. They must
    /// be cast to int before they can be compared with int ids.
    /// </summary>
    public enum ReservedIds {
        Any = 2147483646,
        None = 2147483645,
        Deleted = 2147483644
    }

    /// <summary>
    /// A link query is both IDisposable and IEnumerable. UnionWith, IntersectWith and ExceptWith
    /// each return an ILinkQuery, and the handler methods come in matching Add and Remove pairs.
    /// </summary>
    public interface ILinkQuery : System.IDisposable, System.Collections.IEnumerable {
        void UnsubscribeStoreEvents(bool dispose);

        int GetResourceCount();

        IStorageRecord this[int index] { get; }

        System.Collections.ICollection GetIdCollection();

        int IndexOf(IStorageRecord record);

        int IndexOfId(int id);

        string GetSortDescription();

        int[] GetSortPropertyIds();

        int[] GetSortDirections();

        bool IsSortAscending();

        ILinkQuery UnionWith(ILinkQuery other);

        ILinkQuery IntersectWith(ILinkQuery other);

        ILinkQuery ExceptWith(ILinkQuery other);

        bool AnyHasProperty(string name);

        bool AnyHasPropertyId(int propertyId);

        bool AllHaveProperty(string name);

        bool AllHavePropertyId(int propertyId);

        bool AllValuesEqual(string name);

        /// <summary>
        /// Per-item accessors take an index into the query plus a property name or id.
        /// </summary>
        string GetPropertyTextByName(int index, string name);

        string GetPropertyText(int index, int propertyId);

        bool HasPropertyValueByName(int index, string name);

        bool HasPropertyValue(int index, int propertyId);

        void SortAscendingBy(string name);

        void SortBy(string name, bool ascending);

        /// <summary>
        /// This overload applies one bool to all the given property ids, while the next one takes
        /// an array of bools instead.
        /// </summary>
        void SortBy(int[] propertyIds, bool ascending);

        void SortBy(int[] propertyIds, bool[] ascending);

        void DeleteResources();

        void AddItemAddedHandler(global::Callbacks.ResourceItemHandler handler);

        void RemoveItemAddedHandler(global::Callbacks.ResourceItemHandler handler);

        void AddItemRemovedHandler(global::Callbacks.ResourceItemHandler handler);

        void RemoveItemRemovedHandler(global::Callbacks.ResourceItemHandler handler);

        void AddItemMovedHandler(global::Callbacks.ResourceMovedHandler handler);

        void RemoveItemMovedHandler(global::Callbacks.ResourceMovedHandler handler);
    }
}
