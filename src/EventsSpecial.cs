/*
 * Immutable event payloads: each constructor copies its arguments into private fields, and each
 * property returns them unchanged. Nothing is validated, so a null record or any integer ID passes
 * straight through to event handlers.
 */
using System;
using Database;

namespace Database {
	/// <summary>
	/// Provides data about events concerning a resource and an ID.
	/// </summary>
	public class ResourceIdEventArgs : EventArgs {
		IStorageRecord _resource;
		int _id;
		
		/// <summary>
		/// Public sentinel values that a caller can put in the id slot. Nothing in this class
		/// checks or interprets them.
		/// </summary>
		public const int NoResource = -1;
		public const int AllResources = -2;
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="resource"> The resource associated with the event.</param>
		public ResourceIdEventArgs(IStorageRecord resource, int id) {
			_resource = resource;
			_id = id;
		}
		
		public IStorageRecord Resource {
			get {return _resource;}
		}
		public int Id
		{
			get { return _id; }
		}
	}
	
	/// <summary>
	/// Provides data about link events
	/// </summary>
	public class LinkEventArgs: EventArgs {
		IStorageRecord _resource;
		int _sourceId;
		int _targetId;
		
		public LinkEventArgs (IStorageRecord resource, int sourceId, int targetId)
		{
			_resource = resource;
			_sourceId = sourceId;
			_targetId = targetId;
		}
		
		public IStorageRecord Resource {
			get {return _resource;}
		}
		
		public int SourceId {
			get { return _sourceId; }
		}

		public int TargetId {
			get { return _targetId; }
		}
	}
}

namespace Callbacks {
	/// <summary>
	/// Wraps a link query together with a name and an array of values for a query-related callback.
	/// </summary>
	public class LinkQueryEventArgs : EventArgs {
		ILinkQuery _query;
		string _name;
		string[] _values;

		public LinkQueryEventArgs(ILinkQuery query, string name, string[] values) {
			_query = query;
			_name = name;
			_values = values;
		}

		public ILinkQuery Query {
			get {return _query;}
		}
		public string Name {
			get {return _name;}
		}
		/// <summary>
		/// Returns the same array reference that was passed to the constructor, so handlers and the
		/// event raiser share and can mutate one array.
		/// </summary>
		public string[] Values {
			get {return _values;}
		}
	}

	public class LinkChangeEventArgs : EventArgs {
		IStorageRecord _source;
		IStorageRecord _target;
		int _linkId;

		/// <summary>
		/// The record references and the link ID are stored as given and exposed read-only.
		/// </summary>
		public LinkChangeEventArgs(IStorageRecord source, IStorageRecord target, int linkId) {
			_source = source;
			_target = target;
			_linkId = linkId;
		}
		
		public IStorageRecord Source {
			get {return _source;}
		}
		public IStorageRecord Target {
			get {return _target;}
		}
		public int LinkId
		{
			get {return _linkId;}
		}
	}
}
