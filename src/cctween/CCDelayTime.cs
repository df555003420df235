/*
 * Waits out a duration without touching the target, since step ignores t.
 */
namespace cctween
{
	/// <summary>
	/// 延时函数
	/// </summary>
	public class CCDelayTime : CCAction
	{
		public CCDelayTime() { }

		public static CCDelayTime create(float d)
		{
			CCDelayTime ac = new CCDelayTime();
			ac.initWithDuration(d);

			return ac;
		}

		public override void step(float t)
		{
			// Do nothing
		}
	}
}
