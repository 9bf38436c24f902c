/*
 * Lazy singleton whose IsSingleClick is true when more than 1000 ms have passed since its previous
 * call, and also on the first call.
 */
using System;
namespace Lantano.Maintenance.Droid
{
	public sealed class SingleClickHelper
	{
		static readonly Lazy<SingleClickHelper> lazy = new Lazy<SingleClickHelper>(() => new SingleClickHelper());

		public static SingleClickHelper Instance { get { return lazy.Value; } }

		private long lastTicks;

		SingleClickHelper()
		{ }

		public bool IsSingleClick()
		{
			long nowTicks = DateTime.Now.Ticks;
			TimeSpan span = new TimeSpan(nowTicks - lastTicks);
			// The time is stored even on a rejected call, so calls at 0, 0.6 and 1.3 s return
			// true, false, false.
			lastTicks = nowTicks;
			return span.TotalMilliseconds > 1000;
		}
	}
}
