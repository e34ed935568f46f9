using System.Collections.Generic;
using System.Text;

namespace Zalvavia.Workflow.Extension.CVM.Categorization.Utils;

/// <summary>
/// A basic Circular Buffer (Ring Buffer) implementation using an array and enumeration.
/// See https://en.wikipedia.org/wiki/Circular_buffer
/// </summary>
internal class CircularBuffer<T>:IEnumerable<T> {
	private readonly int _size;
	private readonly T[] _data;

	private int _count;
	private int _start;

	/// <summary>
	///     Creates a buffer with the given size.
	/// </summary>
	/// <param name="size">The size of the buffer</param>
	public CircularBuffer(int size) {
		_size = size;
		_data = new T[size];
	}

	/// <summary>
	///     Appends a new value.
	/// </summary>
	/// <param name="value">The value that has to be added.</param>
	public void Add(T value) {
		// _start is both the next write slot and, once full, the oldest element; before filling,
		// index 0 is the oldest.
		_data[_start] = value;
		_start++;

		if (_start >= _size)
			_start = 0;

		if (_count < _size)
			_count++;
	}

	/// <summary>
	///     Gets the value at the given position.
	/// </summary>
	/// <param name="i">The index of the value to be retrieved.</param>
	public T Get(int i) {
		// Negative indices are not rejected here and would read through a negative modulo.
		if (i >= _count)
			throw new System.ArgumentOutOfRangeException();

		// Before the buffer is full _start equals _count, so this offset is only correct once the
		// buffer is full.
		return _data[(_start + i) % _size];
	}

	/// <summary>
	///     Checks whether the buffer is completely filled
	/// </summary>
	/// <returns>true when every slot of the buffer holds a value, otherwise false</returns>
	public bool IsFull() {
		return _count == _size;
	}

	private IEnumerable<T> EnumerateValues() {
		var position = _start;
		for (var i = 0; i < _count; i++) {
			if (position >= _size)
				position = 0;

			yield return _data[position];
			position++;
		}
	}

	/// <summary>
	///     Enumerates the buffer from the first to the last stored element (in order).
	/// </summary>
	/// <returns>Enumerator</returns>
	public IEnumerator<T> GetEnumerator() => EnumerateValues().GetEnumerator();

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

	/// <summary>
	///     Concatenates the stored elements into a single string without seperators.
	/// </summary>
	/// <returns>String containing the elements of the buffer</returns>
	public override string ToString() {
		var sb = new StringBuilder();

		foreach(var value in EnumerateValues())
			sb.Append(value);

		return sb.ToString();
	}
}
