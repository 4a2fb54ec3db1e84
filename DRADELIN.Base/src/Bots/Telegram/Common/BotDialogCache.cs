/*
 * Keeps per-chat dialog state in the shared ASP.NET HttpRuntime cache, keyed by the chat number's
 * decimal string. Each write sets a 24-hour sliding expiration, so idle dialogs drop out.
 * Enumeration scans the whole application cache and yields only dialog entries.
 */
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using DRADELIN.Base.WebHelpers.Requests;

namespace DRADELIN.Base.Bots.Telegram.Common
{
	   
	public class BotDialogCache : IEnumerable<BotDialogCacheObject>
	{
		public bool ContainsKey(long key)
		{
			return HttpRuntime.Cache.Get(key.ToString()) != null;
		}
	    
		public BotDialogCacheObject this[long key]
		{
			get
			{
				BotDialogCacheObject res = null;
				// Returns null both for a missing key and for an object of another type stored
				// under the same key.
				if (HttpRuntime.Cache.Get(key.ToString()) is BotDialogCacheObject val) res = val;
				return res;
			}
			set => HttpRuntime.Cache.Insert(key.ToString(), value, null, Cache.NoAbsoluteExpiration, System.TimeSpan.FromHours(24));
		}

		public void Remove(long key)
		{
			HttpRuntime.Cache.Remove(key.ToString());
		}

		public IEnumerator<BotDialogCacheObject> GetEnumerator()
		{
			foreach (DictionaryEntry item in HttpRuntime.Cache)
			{
				if (item.Value is BotDialogCacheObject val) 
					yield return val;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
