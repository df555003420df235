using UnityEngine;

namespace cctween
{
	public class CCJumpTo : CCJumpBy
	{
		public CCJumpTo() { }
		public static CCJumpTo create(float duration, Vector3 position, float height, uint jumps)
		{
			return CCJumpTo.create(duration, position, height, jumps, EPositionType.localPosition);
		}
		public static CCJumpTo create(float duration, Vector3 position, float height, uint jumps, EPositionType posType)
		{
			CCJumpTo jumpTo = new CCJumpTo();
			jumpTo.initWithDuration(duration, position, height, jumps, posType);

			return jumpTo;
		}

		public override void startWithTarget(GameObject pTarget)
		{
			base.startWithTarget(pTarget);
			// Turns the absolute target into an offset from the start position, so the relative
			// jump lands on the given position.
			m_delta = m_delta - m_startPosition;
		}
	}
}
