using System;

namespace Welririx.Core.IndexSearch {
	/// <summary>
	/// An exception that will record when the IndexManager could not be locked
	/// </summary>
	public class ManagerLockedException : Exception {
		/// <summary>
		/// This is thrown when the manager dictionary is busy, and SearchService turns it into an
		/// empty result.
		/// </summary>
		public ManagerLockedException() : base() { }
	}
}
