/*
 * Event payload pairing a record with the ID of a property that changed on it.
 */
using System;

namespace Database {
	public class PropertyEventArgs: EventArgs {
		IStorageRecord _resource;
		int _propId;

		public PropertyEventArgs (IStorageRecord resource, int propId)
		{
			_resource = resource;
			_propId = propId;
		}
		
		public IStorageRecord Resource {
			get {return _resource;}
		}
		
		public int PropertyId {
			get { return _propId; }
		}
		
	}
}
