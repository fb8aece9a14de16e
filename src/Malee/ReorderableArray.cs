using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Malee {

	/// <summary>
	/// This class allows you to serialize an Array and display it in the Unity inspector as a ReorderableList. The data is backed by a
	/// List<> and then converted to an array before the serializer processes it. This is because Unity does not currently serialize
	/// List instances.
	/// </summary>
	[Serializable]
	public abstract class ReorderableArray<T> : System.ICloneable, IList<T> {

		public ReorderableArray() : this(0) { }

		/// <summary>
		/// Never null; the default constructor replaces it with an empty list.
		/// </summary>
		[SerializeField]
		private List<T> array = new List<T>();

		public ReorderableArray(int length) {
			array = new List<T>(new T[length]);
		}
		
		/// <summary>Gets the element at the specified index.</summary>
		public T this[int index] {
			get { return array[index]; }
			set { array[index] = value; }
		}

		/// <summary>Gets the number of elements in the collection.</summary>
		public int Length {
			get { return array.Count; }
		}

		public bool IsReadOnly { get { return false; } }

		/// <summary>
		/// Count and Length both report the backing array's size.
		/// </summary>
		public int Count { get { return array.Count; } }

		/// <summary>Creates a shallow copy of the Array.</summary>
		public object Clone() {
			// Returns a plain T[] copy, not a ReorderableArray; reference-type elements are shared
			// with the original.
			return array.ToArray();
		}

		/// <summary>Determines whether an element is in the Array.</summary>
		public bool Contains(T value) {
			// Uses the default equality for T, so reference types are matched through Equals.
			return array.Contains(value);
		}

		/// <summary>Searches for the specified object and returns the index of the first occurrence within the entire Array.</summary>
		public int IndexOf(T value) {
			return array.IndexOf(value);
		}

		public void Insert(int index, T item) {
			array.Insert(index, item);
		}

		public void RemoveAt(int index) {
			array.RemoveAt(index);
		}

		public void Add(T item) {
			array.Add(item);
		}

		public void Clear() {
			array.Clear();
		}

		public void CopyTo(T[] array, int arrayIndex) {
			this.array.CopyTo(array, arrayIndex);
		}

		public bool Remove(T item) {
			return array.Remove(item);
		}

		public IEnumerator<T> GetEnumerator() {
			return ((IEnumerable<T>)array).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return ((IEnumerable<T>)array).GetEnumerator();
		}

		/// <summary>
		/// Both conversions hand out a copy of the elements as an array.
		/// </summary>
		public static implicit operator Array(ReorderableArray<T> reorderableArray) {
			return reorderableArray.array.ToArray();
		}

		public static implicit operator T[](ReorderableArray<T> reorderableArray) {
			return reorderableArray.array.ToArray();
		}
	}
}
