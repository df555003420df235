/*
 * Moves a target to an absolute point with ease-in-out timing, in world, local or anchored UI
 * coordinates chosen by EPositionType. create records the destination and the coordinate kind.
 * startWithTarget reads the current position in that same space and stores the offset to the
 * destination. Each step eases t and writes start + offset * eased t back to the same property.
 */
using UnityEngine;

namespace cctween
{
	public class CCMoveTo : CCAction
	{
		private Vector3 m_startPosition;
		private Vector3 m_targetPosition;
		private Vector3 m_positionDelta;

		private EPositionType m_positionType;

		public CCMoveTo () {}

		public static CCMoveTo create(float duration, Vector3 position)
		{
			return CCMoveTo.create(duration, position, EPositionType.localPosition);
		}

		public static CCMoveTo create(float duration, Vector3 position, EPositionType posType)
		{
			CCMoveTo moveTo = new CCMoveTo();
			moveTo.initWithDuration(duration, position, posType);

			return moveTo;
		}

		public override void startWithTarget (GameObject pTarget)
		{
			base.startWithTarget (pTarget);

			if (m_positionType == EPositionType.position) 
			{
				m_startPosition = m_pTarget.transform.position;
			}
			else if (m_positionType == EPositionType.localPosition)
			{
				m_startPosition = m_pTarget.transform.localPosition;
			}
			else if (m_positionType == EPositionType.anchoredPosition)
			{
				// Here the target needs a RectTransform; otherwise the as-cast yields null and the
				// property access throws.
				m_startPosition = (m_pTarget.transform as RectTransform).anchoredPosition3D;
			}

			// Recomputed on every start, so the move always begins from the target's current
			// position.
			m_positionDelta = m_targetPosition - m_startPosition;
		}

		public override void step (float t)
		{
			t = _getSmoothTime(t);

			if (m_pTarget) 
			{
				if (m_positionType == EPositionType.position) 
				{
					m_pTarget.transform.position = m_startPosition + m_positionDelta * t;
				} 
				else if (m_positionType == EPositionType.localPosition) 
				{
					m_pTarget.transform.localPosition = m_startPosition + m_positionDelta * t;
				}
				else if (m_positionType == EPositionType.anchoredPosition)
				{
					(m_pTarget.transform as RectTransform).anchoredPosition3D = m_startPosition + m_positionDelta * t;
				}
			}
		}

		protected bool initWithDuration(float duration, Vector3 position, EPositionType posType)
		{
			if (initWithDuration(duration))
			{
				m_targetPosition = position;
				m_positionType = posType;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Quadratic ease-in-out: the first half gives 2t², the second half uses u = 2t - 1 in
		/// -0.5(u(u-2) - 1). So t = 0.25 gives 0.125, 0.5 gives 0.5, 0.75 gives 0.875 and 1 gives
		/// 1.
		/// </summary>
		private float _getSmoothTime(float time)
		{
			float t = time;

			time *= 2;

			if (time < 1)
			{
				t = time * time * 0.5f;
			}
			else
			{
				time--;
				t = -0.5f * (time * (time - 2) - 1);
			}

			return t;
		}
	}
}
