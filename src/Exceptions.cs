/*
 * Exception types for resource operations. Both resource-specific exceptions derive from
 * ResourceException, and each keeps the offending resource ID next to the message so handlers can
 * read it back through ResourceId.
 */
using System;
using Callbacks;

namespace Callbacks {
	public class ResourceException : Exception {
		public ResourceException(string message) : base(message) {
		}
	}
}

namespace Resources {
	/// <summary>
	/// The exception that is thrown when a certain operation is performed
	/// on the resource that has already been deleted
	/// </summary>
	public class DeletedResourceException : ResourceException {
		/// <summary>
		/// This is -1 whenever the exception was built without an ID, meaning the parameterless
		/// constructor or the message-only constructor.
		/// </summary>
		private int _id;
		
		public DeletedResourceException() : 
			base("Attempt to perform an operation on a deleted resource") 
		{ _id = -1; }
		
		public DeletedResourceException(int invalidId) : 
			base("The resource with ID=" + invalidId + " has been deleted") 
		{ _id = invalidId; }
		
		public DeletedResourceException(string message) : base(message) 
		{ _id = -1;}
		
		public int ResourceId { get { return _id; } 
		}
	
	}
	/// <summary>
	/// Unlike DeletedResourceException, both constructors require the ID, so ResourceId always
	/// reflects the value the thrower passed.
	/// </summary>
	public class InvalidResourceIdException : ResourceException {
		private int _id;
		
		public InvalidResourceIdException(int invalidId) : 
			base("Invalid resource ID " + invalidId) 
		{ _id = invalidId; }
		
		public InvalidResourceIdException(int invalidId, string message) : 
			base(message) 
		{ _id = invalidId; }
		
		public int ResourceId { get { return _id; } 
		}
	
	}
}
