/*
 * Moves the target by a fixed offset along a straight line and adds a vertical bounce of the given
 * height, repeated the given number of times. It acts on the world, local or anchored position
 * chosen at create. startWithTarget reads the start through the position property, and each step
 * writes start + delta·t plus the bounce back through the same property.
 */
using UnityEngine;

namespace cctween
{
	public class CCJumpBy : CCAction
	{
		protected Vector3 m_delta;
		protected Vector3 m_startPosition;
		protected float m_height;
		protected uint m_jumps;
		protected EPositionType m_positionType;

		public CCJumpBy() { }
		public static CCJumpBy create(float duration, Vector3 position, float height, uint jumps)
		{
			return CCJumpBy.create(duration, position, height, jumps, EPositionType.localPosition);
		}
		public static CCJumpBy create(float duration, Vector3 position, float height, uint jumps, EPositionType posType)
		{
			CCJumpBy jumpBy = new CCJumpBy();
			jumpBy.initWithDuration(duration, position, height, jumps, posType);

			return jumpBy;
		}

		public override void startWithTarget(GameObject pTarget)
		{
			base.startWithTarget(pTarget);
			// The start is read with the position type chosen at create, so that type has to be
			// set before the action is run.
			m_startPosition = position;
		}

		public override void step(float t)
		{
			if (m_pTarget)
			{
				// Each jump is a parabola that peaks at the height halfway through it.
				float f = (t * m_jumps) % 1f;
				// f is the fraction through the current jump. With 2 jumps at t = 0.25, f = 0.5
				// and y is the full height. At t = 1, f = 0, so the target lands exactly at start
				// + delta.
				float y = m_height * 4 * f * (1 - f);
				position = m_startPosition + m_delta * t + new Vector3(0, y, 0);
			}
		}

		protected bool initWithDuration(float duration, Vector3 position, float height, uint jumps, EPositionType posType)
		{
			if (initWithDuration(duration))
			{
				m_delta = position;
				m_height = height;
				m_jumps = jumps;
				m_positionType = posType;

				return true;
			}

			return false;
		}

		private Vector3 position
		{
			get
			{
				if (m_positionType == EPositionType.position)
				{
					return m_pTarget.transform.position;
				}
				if (m_positionType == EPositionType.anchoredPosition)
				{
					return (m_pTarget.transform as RectTransform).anchoredPosition3D;
				}
				return m_pTarget.transform.localPosition;
			}

			set
			{
				if (m_positionType == EPositionType.position)
				{
					m_pTarget.transform.position = value;
				}
				else if (m_positionType == EPositionType.anchoredPosition)
				{
					(m_pTarget.transform as RectTransform).anchoredPosition3D = value;
				}
				else
				{
					m_pTarget.transform.localPosition = value;
				}
			}
		}
	}
}
