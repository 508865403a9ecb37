/*
 * Attaches a faults-only continuation to a task so its exception is observed, which keeps it from
 * raising TaskScheduler.UnobservedTaskException; IgnoreSilently only reads it, while IgnoreAndLog
 * writes the count and each inner exception at Error level.
 */
using NLog;
using System.Threading.Tasks;

namespace BelvaNex.Forex;

public static class TaskExtensions
{
	private static readonly Logger log = LogManager.GetCurrentClassLogger();

	public static void IgnoreSilently(this Task task)
	{
		task.ContinueWith(t =>
		{
			var ignored = t.Exception;
		},
		TaskContinuationOptions.OnlyOnFaulted);
	}

	public static void IgnoreAndLog(this Task task)
	{
		task.ContinueWith(t =>
		{
			var aggregateException = t.Exception;
			if(aggregateException == null) return;

			log.Error("Ignored task threw exception(s) : " + aggregateException.InnerExceptions.Count);
			foreach(var exception in aggregateException.InnerExceptions)
			{
				log.Error(exception.ToString());
			}
		}, 
		TaskContinuationOptions.OnlyOnFaulted);
	}
}
