using UnityEngine;

namespace cctween
{
	public class CCJumpTo : CCJumpBy
	{
		protected Vector3 m_endPosition;

		public CCJumpTo() { }
		public static CCJumpTo create(float duration, Vector3 position, float height, uint jumps)
		{
			return CCJumpTo.create(duration, position, height, jumps, EPositionType.localPosition);
		}
		public static CCJumpTo create(float duration, Vector3 position, float height, uint jumps, EPositionType posType)
		{
			CCJumpTo jumpTo = new CCJumpTo();
			jumpTo.initWithDuration(duration, position, height, jumps, posType);
			jumpTo.m_endPosition = position;

			return jumpTo;
		}

		public override void startWithTarget(GameObject pTarget)
		{
			base.startWithTarget(pTarget);
			// Takes the offset from the start position on each start, so the relative jump lands
			// on the given position.
			m_delta = m_endPosition - m_startPosition;
		}
	}
}
