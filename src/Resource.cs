/*
 * Resource keeps an in-memory cache of one record's properties and links, loaded lazily from the
 * store one property-type level at a time. Each loaded level is tracked as a bit in _propsLoaded.
 * Links are held in _props as sorted IdCollections keyed by property ID. For directed links the
 * reverse direction is stored under the negated ID. Writes update the cache under lock(this),
 * persist through the Toolbox singleton unless the resource is remote, and raise change
 * notifications. Deleting a resource unlinks both sides, marks the ID as DeletedId, and cascades
 * to targets linked through CascadeDelete properties.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using App.Trees;
using Behaviours;
using Callbacks;
using Database;

namespace Resources
{
	
	public class Resource: IStorageRecord 
	{
		int _id;
		short _type;
		/// <summary>
		/// Bit mask of loaded levels. Bit (1 &lt;&lt; (int)level) is set once that level has been
		/// read from the store, and bit value 8 is set by LoadLinkProps.
		/// </summary>
		byte _propsLoaded;
		PropertyTable _props;
		string _displayName;

		const int PropsCapacity = 11;
		const int DeletedId = -1;
		const byte AllPropsLoaded = 255;
		const byte LinkPropsLoaded = 8;
		
		/// <summary>
		/// Used for a resource that is created fresh. All eight flag bits are set (255), so no
		/// level, links included, is ever fetched from the store for it.
		/// </summary>
		internal Resource(int id, int type)
		{
			_id = id;
			_type = (short)type;
			_props = new PropertyTable(PropsCapacity);
			_propsLoaded = AllPropsLoaded;
		}

		/// <summary>
		/// Used for an existing resource. _props stays null and _propsLoaded stays 0, so the first
		/// access through LoadPropsLevel or LoadLinkProps creates the table and loads that level.
		/// </summary>
		internal Resource(int id)
		{
			_id = id;
			_type = (short)Toolbox.Instance().GetResourceType(_id);
		}
		
		public int Id { get {return _id; } }
		
		public string TypeName { get {return Toolbox.Instance().GetResourceTypeName(_type);} }

		public int TypeId  { get { return _type; } }

		public string DisplayName  { 
			get { 
				if (_displayName == null) {
					GetDisplayName(); 
				}
				return _displayName; 
			} 
			// SetProperty clears the cache at its end, so the assignment must come afterwards.
			// Assigning null does not reach storage: SetProperty returns early on a null value,
			// and the cache is then simply reset, which is how AddLink and RemoveLink invalidate
			// display names.
			set {
				SetProperty("_DisplayName", value);
				_displayName = value;
			}
		}
		
		internal bool IsRemote { get {return Toolbox.Instance().IsRemoteResource(_id); }}
		
		/// <summary>
		/// Uses the explicit _DisplayName property if it is set. Otherwise it falls back to the
		/// type's display spec, where '|' separates alternatives. The first alternative that finds
		/// any of its properties wins. An alternative that fails leaves _displayName empty, because
		/// its literals are only appended after some property text.
		/// </summary>
		private void GetDisplayName()
		{
		
			string name = GetString("_DisplayName");
			if (name != null) {
				_displayName = name;
				return;
			}
			
			string spec = Toolbox.Instance().GetResourceTypeDisplayName(_type);
			_displayName = String.Empty; 
			if (spec != null && spec.Length > 0) {
				if (spec.IndexOf('|') >= 0)  {
					string[] propnames = spec.Split(new char[] {'|'});
					for (int i = 0; i < propnames.Length; i++) {
						if (EvaluateDisplayNameSpec(propnames[i]))
							break;
					}
				} else 
					EvaluateDisplayNameSpec(spec);
			}
		}
		
		/// <summary>
		/// Letter-or-digit runs are property names, spaces request a separator, and any other
		/// character is copied as a literal, but only once some text exists. For example, with spec
		/// "Subject (Size)" and values "Re" and "12", the result is "Re (12)". If Subject is
		/// absent, the '(' is dropped and the result is "12)". The return value reports whether any
		/// named property existed, even if its value was empty.
		/// </summary>
		private bool EvaluateDisplayNameSpec(string spec)
		{
			int idx = 0;
			bool separated = false; // whether or not to add a delimiting space
			bool used = false;  // whether or not any properties have been used
			while (idx < spec.Length) {
			
				// a name alone
				
				if (Char.IsLetterOrDigit(spec, idx)) {
						
					int startIdx = idx;
					idx++;
					while (idx < spec.Length && Char.IsLetterOrDigit(spec, idx))
						idx++;
					string propname = spec.Substring(startIdx, idx - startIdx);
					int propId = Toolbox.Instance().GetPropertyId(propname);
					
					// Passing true means a directed link property counts only through its forward
					// links, not through reverse links stored under the negated ID.
					if (this.HasProperty(propId, true)) {
						used = true;
						string str = GetText(propId); 
						
						// append to the name we build
						// when the property value is empty, no space added
						if (str.Length > 0) {
							if (_displayName != String.Empty && separated)
								_displayName += ' ';
							_displayName += str;
						}
					}
					separated = false;
				
				}
				else if (spec[idx] == ' ') {
				
					separated = true;
					idx++;
				
				} else {
				
					if (_displayName != String.Empty) {
						if (separated)
							_displayName += " ";
						_displayName += spec[idx].ToString();
					}
					idx++;
					separated = false;
				
				}
			}
			return used;
		}
		
		public override string ToString()
		{
			return DisplayName;
		}
		
		
		/// <summary>
		/// Loads every non-link level plus the links first, because LinkCollection and
		/// LinkEnumerator read _owner._props directly without loading anything.
		/// </summary>
		public ILinkCollection Links
		{
			get {
				LoadAllProps();
				if (!IsFlagSet(PropertyType.Link))
					LoadLinkProps();

				return new LinkCollection(this);
			}
		}

		/// <summary>
		/// Example: level 2 tests mask 4. A resource built with the (id, type) constructor has all
		/// bits set, so this always returns true for it.
		/// </summary>
		internal bool IsFlagSet(PropertyType level)
		{
			return (_propsLoaded & (1 << (int) level)) != 0;
		}
		
		/// <summary>
		/// Sets the value of the specified property name.
		/// </summary>
		public void SetProperty(string propName, object propValue)
		{
			int propId = Toolbox.Instance().GetPropertyId(propName);
			SetProperty(propId, propValue);
		}

		/// <summary>
		/// Sets the value of the specified property ID.
		/// </summary>
		public void SetProperty(int propId, object propValue)
		{
			if (propValue != null) {
				VerifyPropertyType(propId, propValue);
			}
			
			PropertyType propType = Toolbox.Instance().GetPropertyType(propId);
			if (propType == PropertyType.Link) {
				// a null property value means to clear the link list
				SetLinkList(propId, (IStorageRecord) propValue);
				return;
			}

			bool newPropertyAdded = false;
			lock(this) {
				
				if (propValue == null)
					return;
				
				if (_id == DeletedId)
					throw new DeletedResourceException();
				
				LoadPropsLevel(propType);
				
				// A null old value means the property is new, so the store gets an insert rather
				// than an update. For a remote resource only the in-memory table changes.
				object oldPropValue = _props.Get(propId);
				if (oldPropValue == null) 
					newPropertyAdded = true;
				else if (oldPropValue.Equals(propValue))
					return;

				_props.Set(propId, propValue);
				if (!IsRemote) {
					if (newPropertyAdded)
						Toolbox.Instance().InsertProperty(this, propId, propValue);
					else {
						// The replaced blob stream is closed here because the table no longer
						// references it.
						if (propType == PropertyType.Blob) { // close the old blob stream
							Stream s = (Stream) oldPropValue;
							if (!IsClosed(s))
								s.Close();
						}
						Toolbox.Instance().UpdateProperty(this, propId, propValue);
					}
				}
			}
			// The notification and the cache reset run outside the lock, after the store has been
			// updated.
			Toolbox.Instance().OnPropertyChanged(this, propId);
			_displayName = null;
		}

		/// <summary>
		/// Also checks values read from the store in LoadProps. Any type not listed, including
		/// unknown ones, throws.
		/// </summary>
		private void VerifyPropertyType(int propId, object propValue)
		{
			PropertyType type = Toolbox.Instance().GetPropertyType(propId);
			switch (type) {
			case PropertyType.Integer: 
				if (!(propValue is Int32))
					throw new ResourceException("Integer properties must have Int32 values");
				break;
			case PropertyType.String2: case PropertyType.Text2:
				if (!(propValue is String))
					throw new ResourceException("String properties must have string values");
				break;
			case PropertyType.DateTime2: 
				if (!(propValue is DateTime))
					throw new ResourceException("Date properties must have DateTime values");
				break;
			case PropertyType.Double: 
				if (!(propValue is Double))
					throw new ResourceException("Double properties must have Double values");
				break;
			case PropertyType.Blob: 
				if (!(propValue is Stream))
					throw new ResourceException("Blob properties must have Stream values");
				break;
			case PropertyType.Link: 
				if (!(propValue is IStorageRecord))
					throw new ResourceException("Link properties must have IResource values");
				break;
			default:
				throw new ResourceException("Invalid property type " + type);

			} 
		}
		
		/// <summary>
		/// Replaces the links of the specified property with a single link
		/// to the specified resource, or removes them all if it is null.
		/// </summary>
		private void SetLinkList(int propId, IStorageRecord propValue)
		{
			bool foundMatch = false;
			
			lock(this) {

				if (_id == DeletedId)
					throw new DeletedResourceException();
				
				if (!IsFlagSet(PropertyType.Link))
					LoadLinkProps();

				// For a directed property, an existing reverse link to the new target is dropped
				// first, so the two resources are not linked in both directions at once.
				if (Toolbox.Instance().IsDirectedLink(propId)) {
					// remove the reverse link to the new target

					IdCollection reverseTarget = GetLinks(-propId);
					if (reverseTarget != null) {
						foreach (int reverseId in reverseTarget) {
							if (propValue != null && reverseId == propValue.Id) {
								RemoveLink(-propId, Toolbox.Instance().GetResource(reverseId));
								break;
							}
						}
					}
				}

				// clear all existing forward links of this property

				IdCollection target = GetLinks(propId);
				if (target != null) {
					// Walks backwards because RemoveLink deletes from this same collection, and
					// backward indices stay valid after each RemoveAt.
					for (int i = target.Count -1; i >= 0; i--) {
						if (propValue != null && target.GetAt(i) == propValue.Id)
							foundMatch = true;
						else {
							RemoveLink(propId, Toolbox.Instance().GetResource(target.GetAt(i)));
						}
					}
				}
				if (!foundMatch && propValue != null)
					AddLink(propId, propValue);
			}
			_displayName = null;
		}

		public void RemoveProperty(string propName)
		{
			RemoveProperty(Toolbox.Instance().GetPropertyId(propName));
		}

		/// <summary>
		/// Loads the type's level first, so the removal acts on a populated table and a later load
		/// will not bring the value back. No change notification is raised.
		/// </summary>
		public void RemoveProperty(int propId)
		{
			lock (this) {
				if (_id == DeletedId)
					throw new DeletedResourceException();

				PropertyType type = Toolbox.Instance().GetPropertyType(propId);
				LoadPropsLevel(type);
				_props.Remove(propId);
				if (!IsRemote)
					Toolbox.Instance().DeleteProperty(this, propId);
			}
		}
		
		/// <summary>
		/// Gets the value of the specified property name.
		/// Returns null if the property value is not set
		/// </summary>
		public object GetProperty (string propName)
		{
			int propId = Toolbox.Instance().GetPropertyId(propName);
			return GetProperty(propId);
		}
		
		// Get the value of the specified property
		public object GetProperty (int propId)
		{
			if (Toolbox.Instance().GetPropertyType(propId) == PropertyType.Link)
				return GetLink(propId);

			lock (this) {

				LoadPropsLevel(Toolbox.Instance().GetPropertyType(propId));
				return _props.Get(propId);
			}
		}
		
		/// <summary>
		/// Gets the string value of the specified property name.
		/// Returns null if the property value is not set
		/// </summary>
		public string GetString (string propName)
		{
			return GetString (Toolbox.Instance().GetPropertyId(propName));
		}
		
		/// <summary>
		/// Gets the string value of the specified property ID.
		/// Returns null if the property value is not set
		/// </summary>
		public string GetString (int propId)
		{
			return (string) GetProperty (propId, PropertyType.String2);
		}
		
		/// <summary>
		/// Gets the value of the specified property name.
		/// Returns 0 if the property value is not set
		/// </summary>
		public int GetInt (string propName)
		{
			return GetInt (Toolbox.Instance().GetPropertyId(propName));
		}
		
		/// <summary>
		/// Gets the value of the specified property ID.
		/// Returns 0 if the property value is not set
		/// </summary>
		public int GetInt (int propId)
		{
			object val =  GetProperty (propId, PropertyType.Integer);
			if (val == null)
				return 0;
			return (int) val;
		}
		
		/// <summary>
		/// Gets the value of the specified property name.
		/// Returns DateTime.MinValue if the property value is not set
		/// </summary>
		public DateTime GetDateTime (string propName)
		{
			return GetDateTime (Toolbox.Instance().GetPropertyId(propName));
		}
		
		/// <summary>
		/// Gets the value of the specified property ID.
		/// Returns DateTime.MinValue if the property value is not set
		/// </summary>
		public DateTime GetDateTime (int propId)
		{
			object val = GetProperty (propId, PropertyType.DateTime2);
			if (val == null)
				return DateTime.MinValue;
			return (DateTime) val;
		}
		
		/// <summary>
		/// Gets the value of the specified property name.
		/// </summary>
		public double GetDouble (string propName)
		{
			return GetDouble (Toolbox.Instance().GetPropertyId(propName));
		}

		/// <summary>
		/// Gets the value of the specified property ID.
		/// Returns 0 if the property value is not set
		/// </summary>
		public double GetDouble (int propId)
		{
			object val = GetProperty (propId, PropertyType.Double);
			if (val == null)
				return 0;
			return (double) val;
		}

		/// <summary>
		/// Gets the value of the specified property name.
		/// Returns null if the property value is not set
		/// </summary>
		public Stream GetStream (string propName)
		{
			return GetStream (Toolbox.Instance().GetPropertyId(propName));
		}
		
		/// <summary>
		/// Gets the property value of the specified property ID.
		/// Returns null if the property value is not set
		/// </summary>
		public Stream GetStream (int propId)
		{
			// A blob whose stream was closed, for example by SetProperty replacing it, is reloaded
			// from the store and cached again, outside the lock.
			Stream s = (Stream) GetProperty (propId, PropertyType.Blob);
			
			// the closed blobs need to be re-opened
			if (s != null && IsClosed(s)) {
				s = Toolbox.Instance().LoadBlobStream(_id, propId);
				_props.Set(propId, s); // cache the result
			}
			return s;
		}
		
		/// <summary>
		/// A stream that reports it is unreadable, or throws because it was disposed, counts as
		/// closed.
		/// </summary>
		private static bool IsClosed(Stream s)
		{
			try {
				return !s.CanRead;
			} catch (ObjectDisposedException) {
				return true;
			}
		}
		
		/// <summary>
		/// Gets the link specified by the property name
		/// </summary>
		/// <returns>IStorageRecord or null</returns>
		public IStorageRecord GetLink (string propName)
		{
			return GetLink (Toolbox.Instance().GetPropertyId(propName));
		}
		
		/// <summary>
		/// Gets the link specified by the property ID
		/// </summary>
		/// <returns>IStorageRecord or null</returns>
		public IStorageRecord GetLink (int propId)
		{
			if (Toolbox.Instance().GetPropertyType(propId) != PropertyType.Link)
				throw new ResourceException(propId + " is not a link property");
			
			lock (this) {
				if (!IsFlagSet(PropertyType.Link))
					LoadLinkProps();
				
				// Link collections are kept sorted, so index 0 is the smallest linked ID.
				IdCollection links = GetLinks(propId);
				if (links != null && links.Count > 0) 
					return Toolbox.Instance().GetResource(links.GetAt(0));
				else
					return null;
			}		
		}


		private IdCollection GetLinks(int propId)
		{
			return (IdCollection) _props.Get(propId);
		}

		// Get the value of the generic property. Throws
		// ResourceException if the property type is not compatible with the specified type,
		// any text property is acceptable if the specified type is string
		
		private object GetProperty (int propId, PropertyType type)
		{
			PropertyType propType = Toolbox.Instance().GetPropertyType(propId);
			if (propType != type) {
				if (propType != PropertyType.Text2 || type != PropertyType.String2) {
					throw new ResourceException (Toolbox.Instance().GetPropertyName(propId) +
						" is not a " + type + " property");
				}
			}
			
			lock(this) {
				LoadPropsLevel(propType);
				return _props.Get(propId);
			}
		}

		public string GetText(string propName)
		{
			return GetText(Toolbox.Instance().GetPropertyId(propName));
		}
		
		/// <summary>
		/// Never returns null. A missing value gives the empty string, a Link property gives the
		/// joined display names, and any other value uses ToString().
		/// </summary>
		public string GetText(int propId)
		{
			PropertyType type = Toolbox.Instance().GetPropertyType(propId);
			if (type == PropertyType.Link)
				return GetStringLinkProperty(propId);
				
			object rc;
			lock(this) {
			
				LoadPropsLevel(type);
				rc = _props.Get(propId);
			}
			if (rc == null)
				return String.Empty;
			return rc.ToString();
		}

		/// <summary>
		/// Converts the link value into the string representation:
		/// the display names of the linked resources, delimited by ", "
		/// </summary>
		/// <returns>string</returns>
		private string GetStringLinkProperty(int propId)
		{
			lock (this) {
				if (!IsFlagSet(PropertyType.Link))
					LoadLinkProps();
				
				// Assumes a non-null collection holds at least one ID. RemoveLinkEntry keeps that
				// true by removing collections that become empty.
				IdCollection links = GetLinks(propId);
				if (links == null)
					return String.Empty;

				string rc = Toolbox.Instance().GetResource(links.GetAt(0)).DisplayName;
				if (links.Count == 1)
					return rc;
				
				StringBuilder buf = new StringBuilder(rc);
				for (int i = 1; i < links.Count; i++) {
					buf.Append(", ");
					buf.Append(Toolbox.Instance().GetResource(links.GetAt(i)).DisplayName);
				}
				return buf.ToString();
			}
		}

		/// <summary>
		/// Tells whether or not certain property has the value set
		/// </summary>
		public bool HasProperty(string propName)
		{
			return HasProperty(Toolbox.Instance().GetPropertyId(propName), false);
		}
		
		/// <summary>
		/// Tells whether or not certain property has the value set
		/// </summary>
		public bool HasProperty(int propId)
		{
			return HasProperty(propId, false);
		}

		/// <summary>
		/// When reverseMatches is false, a directed property also counts as present if only reverse
		/// links (under -propId) exist.
		/// </summary>
		private bool HasProperty(int propId, bool reverseMatches)
		{
			PropertyType type = Toolbox.Instance().GetPropertyType(propId);
			if (type == PropertyType.Link)
				return HasLink(propId, reverseMatches);
				
			lock(this) {
				LoadPropsLevel(type);
				return _props.Contains(propId);
			}
		}

		/// <summary>
		/// Tells whether or not certain link is set
		/// </summary>
		private bool HasLink(int propId, bool reverseMatches)
		{
			lock (this) {

				if (!IsFlagSet(PropertyType.Link))
					LoadLinkProps();
			
				if (GetLinks(propId) != null)
					return true;
				if (!reverseMatches && Toolbox.Instance().IsDirectedLink(propId) && GetLinks(-propId) != null)
					return true;

				return false;
			}
		}

		/// <summary>
		/// Loads the properties so that the specified property level is
		/// guaranteed to be loaded. This guarantees the property access
		/// with the specified property type would not generate the database
		/// IO. 
		/// </summary>
		private void LoadPropsLevel(PropertyType propType)
		{
			if (! IsFlagSet(propType)) {
				if (_props == null)
					_props = new PropertyTable(PropsCapacity);
				LoadGenericProps(propType);
				_propsLoaded |= (byte) (1 << (int) propType);
			}
		}
		
		// This preloads the properties of all levels except links
		private void LoadAllProps()
		{
			// Iterates every level value from Integer up to 6, skipping Link, so each non-link
			// level gets loaded.
			for (PropertyType level = PropertyType.Integer; (int) level < 7; ++level) {
				if (level != PropertyType.Link)
					LoadPropsLevel(level);
			}
		}

		public void AddLink(string propName, IStorageRecord target)
		{
			AddLink(Toolbox.Instance().GetPropertyId(propName), target);
		}

		/// <summary>
		/// Sets both sides: the target gets an entry under -propId for directed properties, or
		/// under propId for undirected ones. The store records one row with this resource as the
		/// source. A duplicate link returns early without notifying. When a local resource links to
		/// a remote one, the call is reversed so that the remote target adds -propId pointing back
		/// here.
		/// </summary>
		public void AddLink(int propId, IStorageRecord target)
		{
			Resource targetResource = (Resource) target;
			if (_id == DeletedId)
				throw new DeletedResourceException("The link source resource has been deleted");
			if (targetResource.Id == DeletedId)
				throw new DeletedResourceException("The link target resource has been deleted");

			if (!IsRemote && Toolbox.Instance().IsRemoteResource(target.Id)) {
				target.AddLink(-propId, this);
				return;
			}

			if (!IsFlagSet(PropertyType.Link))
				LoadLinkProps();
			if (!targetResource.IsFlagSet(PropertyType.Link))
				targetResource.LoadLinkProps();

			if (!AddLinkEntry(this, propId, targetResource))
				return;

			if (!IsRemote) {
				if (Toolbox.Instance().IsDirectedLink(propId))
					AddLinkEntry(targetResource, -propId, this);
				else
					AddLinkEntry(targetResource, propId, this);
				Toolbox.Instance().InsertLink(Id, target.Id, propId);
			}
			_displayName = null;
			targetResource.DisplayName = null;
		}

		/// <summary>
		/// Returns false when the link already exists. Otherwise it inserts into the sorted list
		/// and raises OnLinkAdded outside the lock. Example: with links [3,7] and target 5,
		/// BinarySearch returns ~1, so 5 is inserted at index 1, giving [3,5,7].
		/// </summary>
		private static bool AddLinkEntry(Resource source, int propId, Resource target)
		{
			lock (source) {
				if (!source.IsFlagSet(PropertyType.Link))
					source.LoadLinkProps();

				IdCollection links = source.GetLinks(propId);
				if (links == null) {
					links = new IdCollection();
					source._props.Set(propId, links);
				}
				lock (links) {
					int index = links.BinarySearch(target.Id);
					if (index >= 0)
						return false;
					links.Insert(~index, target.Id);
				}
			}
			Toolbox.Instance().OnLinkAdded(source, target, propId);
			return true;
		}

		public bool HasLink(string propName, IStorageRecord target)
		{
			return HasLink(Toolbox.Instance().GetPropertyId(propName), target);
		}

		/// <summary>
		/// Checks only the exact propId, so reverse links of a directed property are matched only
		/// when -propId is passed.
		/// </summary>
		public bool HasLink(int propId, IStorageRecord target)
		{
			lock (this) {
				if (!IsFlagSet(PropertyType.Link))
					LoadLinkProps();

				IdCollection links = GetLinks(propId);
				if (links == null)
					return false;
				return links.BinarySearch(target.Id) >= 0;
			}
		}

		public void RemoveLink(string propName, IStorageRecord target)
		{
			RemoveLink(Toolbox.Instance().GetPropertyId(propName), target);
		}

		/// <summary>
		/// Mirrors AddLink by removing the entry on both sides. A remote resource only updates its
		/// own side.
		/// </summary>
		public void RemoveLink(int propId, IStorageRecord target)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			Resource targetResource = (Resource) target;
			if (_id == DeletedId)
				throw new DeletedResourceException();

			if (Toolbox.Instance().IsDirectedLink(propId)) {
				RemoveLinkEntry(this, propId, targetResource);
				if (!IsRemote)
					RemoveLinkEntry(targetResource, -propId, this);
			} else {
				RemoveLinkEntry(this, propId, targetResource);
				if (!IsRemote)
					RemoveLinkEntry(targetResource, propId, this);
			}

			_displayName = null;
			targetResource.DisplayName = null;
		}

		/// <summary>
		/// A collection that becomes empty is removed from the table, which keeps the rule that a
		/// present link collection is non-empty. OnLinkRemoved fires only when an ID was actually
		/// removed.
		/// </summary>
		private static void RemoveLinkEntry(Resource source, int propId, Resource target)
		{
			lock (source) {
				if (!source.IsFlagSet(PropertyType.Link))
					source.LoadLinkProps();

				IdCollection links = source.GetLinks(propId);
				if (links != null) {
					bool removed = false;
					bool empty = false;
					lock (links) {
						int index = links.BinarySearch(target.Id);
						if (index >= 0) {
							links.RemoveAt(index);
							removed = true;
							if (links.Count == 0)
								empty = true;
						}
					}
					if (empty)
						source._props.Remove(propId);
					if (removed)
						Toolbox.Instance().OnLinkRemoved(source, target, propId);
				}
			}
		}

		/// <summary>
		/// Every public query overload funnels into the private QueryLinks. The "reverse" overloads
		/// set reverse, the "Directed" overloads first require a directed link property, and the
		/// "Incoming" overloads query the negated ID, where reverse links of a directed property
		/// are stored.
		/// </summary>
		public ILinkQuery QueryLinks(string typeName, string propName)
		{
			return QueryLinks(typeName, Toolbox.Instance().GetPropertyId(propName), false, false);
		}

		public ILinkQuery QueryLinks(string typeName, int propId)
		{
			return QueryLinks(typeName, propId, false, false);
		}

		public ILinkQuery QueryReverseLinks(string typeName, string propName)
		{
			return QueryLinks(typeName, Toolbox.Instance().GetPropertyId(propName), true, false);
		}

		public ILinkQuery QueryReverseLinks(string typeName, int propId)
		{
			return QueryLinks(typeName, propId, true, false);
		}

		public ILinkQuery QueryDirectedLinks(string typeName, string propName)
		{
			int propId = Toolbox.Instance().GetPropertyId(propName);
			VerifyDirectedLink(propId);
			return QueryLinks(typeName, propId, false, true);
		}

		public ILinkQuery QueryDirectedLinks(string typeName, int propId)
		{
			VerifyDirectedLink(propId);
			return QueryLinks(typeName, propId, false, true);
		}

		public ILinkQuery QueryDirectedReverseLinks(string typeName, string propName)
		{
			int propId = Toolbox.Instance().GetPropertyId(propName);
			VerifyDirectedLink(propId);
			return QueryLinks(typeName, propId, true, true);
		}

		public ILinkQuery QueryDirectedReverseLinks(string typeName, int propId)
		{
			VerifyDirectedLink(propId);
			return QueryLinks(typeName, propId, true, true);
		}

		public ILinkQuery QueryIncomingLinks(string typeName, string propName)
		{
			int propId = Toolbox.Instance().GetPropertyId(propName);
			VerifyDirectedLink(propId);
			return QueryLinks(typeName, -propId, false, true);
		}

		public ILinkQuery QueryIncomingLinks(string typeName, int propId)
		{
			VerifyDirectedLink(propId);
			return QueryLinks(typeName, -propId, false, true);
		}

		public ILinkQuery QueryIncomingReverseLinks(string typeName, string propName)
		{
			int propId = Toolbox.Instance().GetPropertyId(propName);
			VerifyDirectedLink(propId);
			return QueryLinks(typeName, -propId, true, true);
		}

		public ILinkQuery QueryIncomingReverseLinks(string typeName, int propId)
		{
			VerifyDirectedLink(propId);
			return QueryLinks(typeName, -propId, true, true);
		}

		private void VerifyDirectedLink(int propId)
		{
			if (Toolbox.Instance().GetPropertyType(propId) != PropertyType.Link)
				throw new ResourceException(propId + " is not a link property");
			if (!Toolbox.Instance().IsDirectedLink(propId))
				throw new ResourceException(propId + " is not a directed link property");
		}

		/// <summary>
		/// For a non-directed query on a directed property, forward and reverse IDs are merged into
		/// one set. A null typeName becomes type ID -1.
		/// </summary>
		private ILinkQuery QueryLinks(string typeName, int propId, bool reverse, bool directed)
		{
			if (!directed && Toolbox.Instance().GetPropertyType(propId) != PropertyType.Link)
				throw new ResourceException(propId + " is not a link property");

			int typeId = typeName == null ? -1 : Toolbox.Instance().GetResourceTypeId(typeName);
			IdCollection ids;
			lock (this) {
				if (!IsFlagSet(PropertyType.Link))
					LoadLinkProps();

				ids = GetLinks(propId);
				if (!directed && Toolbox.Instance().IsDirectedLink(propId)) {
					IdCollection reverseIds = GetLinks(-propId);
					if (ids == null)
						ids = reverseIds;
					else if (reverseIds != null)
						ids = IdCollection.Merge(ids, reverseIds);
				}
			}
			return new LinkedResourceList(this, typeId, propId, reverse, directed, ids);
		}

		public ArrayList GetLinkIds()
		{
			return GetLinkIds(true);
		}

		/// <summary>
		/// Returns distinct link property IDs. Example: entries for 5 and -5 give [5] when absolute
		/// is true, and [5,-5] when it is false.
		/// </summary>
		private ArrayList GetLinkIds(bool absolute)
		{
			lock (this) {
				if (!IsFlagSet(PropertyType.Link))
					LoadLinkProps();

				ArrayList result = new ArrayList();
				foreach (PropertyTable.PropertyEntry entry in _props) {
					int propId = entry.Id;
					if (Toolbox.Instance().GetPropertyType(propId) == PropertyType.Link) {
						if (absolute && propId < 0)
							propId = -propId;
						if (result.IndexOf(propId) < 0)
							result.Add(propId);
					}
				}
				return result;
			}
		}

		/// <summary>
		/// A second call on a deleted resource does nothing. FinishDelete runs in finally, so the
		/// in-memory unlinking and DeletedId marking happen even when the store deletion throws,
		/// and the exception still propagates.
		/// </summary>
		public void Delete()
		{
			if (_id == DeletedId)
				return;

			Toolbox.Instance().OnResourceDeleting(this);
			try {
				Toolbox.Instance().DeleteResource(this);
			} finally {
				FinishDelete();
			}
		}

		private void FinishDelete()
		{
			ArrayList toDelete = new ArrayList();
			lock (this) {
				if (_id == DeletedId)
					return;

				if (!IsRemote)
					UnlinkAll(toDelete);

				Toolbox.Instance().OnResourceDeleted(this);
				// The ID is marked deleted before the cascading deletes. A cascade that leads back
				// to this resource therefore returns at once from Delete.
				_id = DeletedId;
				foreach (IStorageRecord res in toDelete) {
					if (res.Id != DeletedId)
						res.Delete();
				}
			}
		}

		/// <summary>
		/// Clones each collection before iterating, because RemoveLinkEntry mutates it and may
		/// remove it from the table. Targets reached through CascadeDelete properties are collected
		/// for deletion after unlinking.
		/// </summary>
		private void UnlinkAll(ArrayList toDelete)
		{
			ArrayList propIds = GetLinkIds(false);
			for (int i = 0; i < propIds.Count; i++) {
				int propId = (int) propIds[i];
				bool cascade = (Toolbox.Instance().GetPropertyFlags(propId) & ResourceFlags.CascadeDelete) != 0;
				foreach (int targetId in (IdCollection) GetLinks(propId).Clone()) {
					Resource target = (Resource) Toolbox.Instance().GetResource(targetId);
					RemoveLinkEntry(this, propId, target);
					if (Toolbox.Instance().IsDirectedLink(propId))
						RemoveLinkEntry(target, -propId, this);
					else
						RemoveLinkEntry(target, propId, this);
					if (cascade)
						toDelete.Add(target);
				}
			}
		}

		public void Release()
		{
			Toolbox.Instance().ReleaseResource(this);
		}

		/// <summary>
		/// When the reference count drops to zero, a remote resource is first written to the store
		/// and then validated against link restrictions.
		/// </summary>
		public void ReleaseReference()
		{
			if (Toolbox.Instance().DecrementReferenceCount(this) == 0) {
				if (IsRemote)
					SaveToStore();
				LinkRestrictionRegistry.ValidateResource(this);
			}
		}

		public ILinkQuery OutgoingLinks()
		{
			return new InitialResourceList(this, false);
		}

		public ILinkQuery IncomingLinks()
		{
			return new InitialResourceList(this, true);
		}

		/// <summary>
		/// Loads the properties of the specified property type from the database.
		/// </summary>
		private void LoadGenericProps(PropertyType level)
		{
			if (_id == DeletedId)
				throw new DeletedResourceException();

			// The collection is disposed even if loading or type verification throws.
			IStorageCollection td = Toolbox.Instance().LoadResourceProperties (_id, level);
			try {
				LoadProps(td);
			} finally{((IDisposable)td).Dispose();}

		}

		/// <summary>
		/// Loads the property list into the property table.
		/// </summary>
		/// <param name="propList">Refer to Toolbox.LoadResourceProperties</param>
		private void LoadProps(IStorageCollection propList)
		{
			for (int i = 0; i < ((ICollection)propList).Count; ++i) {
				IPropertyRow record = propList.GetRow(i);
				
				int propId = record.GetInt("PropType");
				object val = record.GetValue("PropValue");

				VerifyPropertyType(propId, val);

				_props.Add(propId, val);
			}
		}
		
		/// <summary>
		/// Loads the link properties from the database
		/// and sets the _props table accordingly
		/// </summary>
		private void LoadLinkProps()
		{
			if (_props == null)
				_props = new PropertyTable(PropsCapacity);
			
			IStorageCollection _idrIn = Toolbox.Instance().LoadLinksFrom(_id);
			IStorageCollection _idrOut = Toolbox.Instance().LoadLinksTo(_id);
			int referenceType = -1;
			try {
				int i = 0, j = 0;
				if (((ICollection)_idrIn).Count > 0 && ((ICollection)_idrOut).Count > 0) {
				
					// Both lists come sorted; merge them here to preserve that sort order.
					IPropertyRow recordOut = _idrIn.GetRow(i), recordIn = _idrOut.GetRow(j);

					while (i < ((ICollection)_idrIn).Count && j < ((ICollection)_idrOut).Count) {
						int id2 = recordOut.GetInt("Id2"), id = recordIn.GetInt("Id");
						if (id2 < id) {
							referenceType = LoadLinkRecord(recordOut, "Id2", 1, referenceType);
							if (++i < ((ICollection)_idrIn).Count)
								recordOut = _idrIn.GetRow(i);
						} else {
							referenceType = LoadLinkRecord(recordIn, "Id", -1, referenceType);
							if (++j < ((ICollection)_idrOut).Count)
								recordIn = _idrOut.GetRow(j);
						}
					}
				}
				for (int k = i; k < ((ICollection)_idrIn).Count; ++k) 
					referenceType = LoadLinkRecord (_idrIn.GetRow(k), "Id2", 1, referenceType);
				for (int l = j; l < ((ICollection)_idrOut).Count; ++l) 
					referenceType = LoadLinkRecord (_idrOut.GetRow(l), "Id", -1, referenceType);

			} finally {
				((IDisposable)_idrIn).Dispose();
				((IDisposable)_idrOut).Dispose();
			}
			// Sets bit value 8, which marks the link level as loaded for later checks.
			_propsLoaded |= LinkPropsLoaded;
		}

		/// <summary>
		/// Loads single link record into the _props table
		/// </summary>
		/// <param name="record">link record to process</param>
		/// <param name="column">column name to get resource id from</param>
		/// <param name="direction">1 for outgoing or -1 for incoming</param>
		/// <returns>the linked resource id</returns>
		private int LoadLinkRecord(IPropertyRow record, string column, int direction, int prevReferenceType)
		{
			int referenceType = record.GetInt(column);
			if (referenceType < prevReferenceType) 
				throw new ResourceException ("Link sorting order violation for resource " + _id);
				
			int propId = record.GetInt("PropType");
			if (Toolbox.Instance().IsDirectedLink(propId))
				propId *= direction;

			IdCollection referenceTarget = GetLinks(propId);
			if (referenceTarget == null) {
				referenceTarget = new IdCollection ();
				_props.Set(propId, referenceTarget);
			}
			referenceTarget.Add(referenceType);
			return referenceType;
		}
		
		/// <summary>
		/// Creates the record, then writes every cached entry. For link collections, the mirror
		/// entry is also added on each linked resource. A negative entry ID means this resource is
		/// the link target, so the store row is inserted with the linked ID as the source and the
		/// positive property ID.
		/// </summary>
		private void SaveToStore()
		{
			Toolbox.Instance().CreateResourceRecord(_id);
			lock (this) {
				foreach (PropertyTable.PropertyEntry e in _props) {
					IdCollection s = e.Value as IdCollection;
					if (s != null) {
						for (int i = 0; i < s.Count; i++) {
							int propId = e.Id;
							if (Toolbox.Instance().IsDirectedLink(propId))
								propId = -propId;
							AddLinkEntry((Resource) Toolbox.Instance().GetResource(s.GetAt(i)), propId, this);
							if (e.Id < 0)
								Toolbox.Instance().InsertLink(s.GetAt(i), _id, -e.Id);
							else
								Toolbox.Instance().InsertLink(_id, s.GetAt(i), e.Id);
						}
					} else {
						Toolbox.Instance().InsertProperty (this, 
							e.Id, e.Value);
					}
				}
			}
		}
		
		public class LinkCollection: ILinkCollection
		{
			Resource _owner;
			
			internal LinkCollection(Resource owner)
			{
				_owner = owner;
			}
			
			/// <summary>
			/// Counts every positive-ID entry in the table, ordinary properties as well as forward
			/// links. Negative reverse-link entries are excluded.
			/// </summary>
			public int Count { get{
				int result = 0;
				foreach (PropertyTable.PropertyEntry entry in _owner._props) {
					if (entry.Id > 0)
						result++;
				}
				return result;
			}}
			
			public IEnumerator GetEnumerator()
			{
				return new LinkEnumerator(_owner);
			}
		}
		
		public class LinkEnumerator: System.Collections.IEnumerator
		{
			Resource _owner;
			IEnumerator _tableEnumerator;
			
			internal LinkEnumerator(Resource owner)
			{
				_owner = owner;
				_tableEnumerator = owner._props.GetEnumerator();
			}
			
			
			public void Reset() {
				_tableEnumerator.Reset();
			}
			/// <summary>
			/// Builds a new wrapper on every read. Calling it before MoveNext or after MoveNext
			/// returns false goes straight to the table enumerator.
			/// </summary>
			public object Current { get { 
				int propId = ((PropertyTable.PropertyEntry) _tableEnumerator.Current).Id;
				return new ResourceProperty(_owner, propId);
			}}
			
			/// <summary>
			/// Skips entries with zero or negative IDs, which matches what LinkCollection.Count
			/// counts.
			/// </summary>
			public bool MoveNext() {
			while (true) {
				if (!_tableEnumerator.MoveNext())
					return false;
				if (((PropertyTable.PropertyEntry) _tableEnumerator.Current).Id > 0)
					return true;
			}
			}
		}
		
		public class ResourceProperty: IStorageEntry
		{
			Resource _owner;
			int _propId;
			
			internal ResourceProperty(Resource owner, int propId)
			{
				_owner = owner;
				_propId = propId;
			}
			
			public string Name { get {
				return Toolbox.Instance().GetPropertyName(_propId);
			}}
			
			public int Id { get {
				return _propId;
			}}
			
			public PropertyType Type { get {
				return Toolbox.Instance().GetPropertyType(_propId);
			}}
			
			/// <summary>
			/// For a Link property, returns the first linked record. Otherwise it reads the table
			/// directly, without loading or locking, so it relies on the Links getter having loaded
			/// everything already.
			/// </summary>
			public object Value { get {
				if (Toolbox.Instance().GetPropertyType(_propId) == PropertyType.Link)
					return _owner.GetLink(_propId);

				return _owner._props.Get(_propId);
			}}
			
		}
	}
}
