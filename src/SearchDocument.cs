using System;
using System.Collections.Generic;

namespace Welririx.Core.IndexSearch {
	/// <summary>
	/// Equality compares entry values only. IsFuzzyResult is ignored, so an exact hit and a fuzzy
	/// hit for the same record count as duplicates.
	/// </summary>
	public class SearchDocument : IEquatable<SearchDocument> {
		/// <summary>
		/// Gets or sets a value indicating whether this instance is fuzzy result.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is fuzzy result; otherwise, <c>false</c>.
		/// </value>
		public bool IsFuzzyResult {
			get; set;
		}

		private IDictionary<string, string> _entries = new Dictionary<string, string>();
		/// <summary>
		/// Gets the entries.
		/// </summary>
		/// <value>The entries.</value>
		public IDictionary<string, string> Entries {
			get {
				return _entries;
			}
		}
		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <param name="other">An object to compare with this object.</param>
		/// <returns>
		/// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
		/// </returns>
		public bool Equals(SearchDocument other) {
			if (ReferenceEquals(other, null))
				return false;
			if (ReferenceEquals(this, other))
				return true;
			// With as many entries on each side, this instance's keys cover both.
			if (other.Entries.Count != _entries.Count)
				return false;
			bool isEqual = true;
			foreach (var item in _entries) {
				if (other.Entries.ContainsKey(item.Key)) {
					if (other.Entries[item.Key] != item.Value) {
						isEqual = false;
						break;
					}
					continue;
				}
				isEqual = false;
				break;
			}
			return isEqual;
		}
		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		public override int GetHashCode() {
			int hash = 1;
			foreach (var item in _entries) {
				// XOR makes the hash independent of entry order, matching the order-free Equals. A
				// null entry value throws here.
				hash = hash ^ item.Key.GetHashCode() ^ item.Value.GetHashCode();
			}
			return hash;
		}
	}
}
