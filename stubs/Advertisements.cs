// Stand-in for the ads service. It has no ad: IsReady answers false and no ad is ever shown or
// finished, unless a test sets testResult; then an ad is ready and ends with that result.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		/// <summary>
		/// Only a test's own call sets this; left null, no ad is ever available.
		/// </summary>
		public static ShowResult? testResult;

		public static bool IsReady()
		{
			return testResult.HasValue;
		}

		public static void Show(string placementId, ShowOptions options)
		{
			if (testResult.HasValue && options != null && options.resultCallback != null)
				options.resultCallback(testResult.Value);
		}
	}
}
