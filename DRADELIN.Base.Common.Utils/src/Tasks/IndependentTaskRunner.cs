using System;
using System.Threading.Tasks;
using DRADELIN.Base.Common.Utils.Logging;

namespace DRADELIN.Base.Common.Utils.Tasks
{
	/// <summary>
	/// Starts work on the thread pool that no caller waits for; what it throws is logged.
	/// </summary>
	public class IndependentTaskRunner
	{
		public static IndependentTaskRunner Instance { get; } = new IndependentTaskRunner();

		/// <summary>
		/// Starts the task and returns at once; the returned task ends when the work ends and
		/// never faults.
		/// </summary>
		public Task ProcessTask(Func<Task> taskFactory)
		{
			if (taskFactory == null)
			{
				throw new ArgumentNullException(nameof(taskFactory));
			}

			return Task.Run(async () =>
			{
				try
				{
					await taskFactory();
				}
				catch (Exception ex)
				{
					Logger.Instance.Error($"{nameof(IndependentTaskRunner)} task failed", ex);
				}
			});
		}
	}
}
