using Newtonsoft.Json;

namespace DRADELIN.Base.Common.Utils.FrameworkExtensions
{
	public static class CloneExtensions
	{
		private static readonly JsonSerializerSettings CloneSettings = new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.Auto,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore
		};

		/// <summary>
		/// A deep copy of the object, made by writing it to JSON and reading it back (so it copies
		/// what JSON serialization sees). Null gives null.
		/// </summary>
		public static T CloneSelf<T>(this T instance) where T : class
		{
			if (instance == null)
			{
				return null;
			}

			return (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(instance, CloneSettings), instance.GetType(), CloneSettings);
		}
	}
}
