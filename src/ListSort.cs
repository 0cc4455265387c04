#region USING
using System;
using System.Collections.Generic;
#endregion USING

namespace LANNOLIX.Sort
{
	public static class ListSort
	{
		/// <summary>
		/// Stable insertion sort in place. The comparison is handed the scope, so it needs no
		/// closure, and items that compare equal keep their order.
		/// </summary>
		public static void Sort<T, TScope>(this List<T> list, TScope scope, Func<T, T, TScope, int> comparison)
		{
			for (int i = 1; i < list.Count; i++)
			{
				T item = list[i];
				int j = i - 1;
				while (j >= 0 && comparison(list[j], item, scope) > 0)
				{
					list[j + 1] = list[j];
					j--;
				}

				list[j + 1] = item;
			}
		}
	}
}
