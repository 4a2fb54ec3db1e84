using System;
using System.Collections.Generic;
using System.Linq;

namespace DRADELIN.Base.Common.Utils.ViewHelpers
{
	public static class StringPresentersHelper
	{
		/// <summary>
		/// One presenter for each (value, text) pair, in order; null gives none.
		/// </summary>
		public static IEnumerable<StringPresenter<T>> CreateStringPresenters<T>(IEnumerable<Tuple<T, string>> items)
		{
			return items?.Where(i => i != null).Select(i => new StringPresenter<T>(i.Item1, i.Item2)).ToList()
				?? new List<StringPresenter<T>>();
		}
	}
}
