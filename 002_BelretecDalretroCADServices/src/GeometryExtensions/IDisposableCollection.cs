/*
 * Collection of disposable items with bulk add and range removal.
 */
using System;
using System.Collections.Generic;

namespace GeometryExtensions
{
	public interface IDisposableCollection<T>: ICollection<T>, IDisposable where T: IDisposable
	{
		void AddRange(IEnumerable<T> items);
		IEnumerable<T> RemoveRange(IEnumerable<T> items);
	}
}
