/*
 * Moves the target's localPosition along a cubic Bézier curve. The control points and end point
 * are offsets from the localPosition captured in startWithTarget, so the same action works
 * wherever the target starts.
 */
using UnityEngine;

namespace cctween
{
	public struct ccBezierConfig
	{
		public Vector3 controlPoint_1;
		public Vector3 controlPoint_2;
		public Vector3 endPosition;
	}

	public class CCBezierBy : CCAction
	{
		protected ccBezierConfig m_sConfig;
		protected Vector3 m_startPosition;

		public CCBezierBy() { }
		public static CCBezierBy create(float t, ccBezierConfig c)
		{
			CCBezierBy bezierBy = new CCBezierBy();
			bezierBy.initWithDuration(t, c);

			return bezierBy;
		}

		public override void startWithTarget(GameObject pTarget)
		{
			base.startWithTarget(pTarget);
			m_startPosition = pTarget.transform.localPosition;
		}

		public override void step(float t)
		{
			if (m_pTarget)
			{
				// Cubic curve from the start through both control points to the end point.
				float u = 1 - t;
				// At t = 0 the offset is zero and at t = 1 it equals endPosition. At t = 0.5 it is
				// 0.375 of each control point plus 0.125 of endPosition.
				Vector3 offset = m_sConfig.controlPoint_1 * (3 * u * u * t) + m_sConfig.controlPoint_2 * (3 * u * t * t) + m_sConfig.endPosition * (t * t * t);
				m_pTarget.transform.localPosition = m_startPosition + offset;
			}
		}

		protected bool initWithDuration(float t, ccBezierConfig c)
		{
			if (initWithDuration(t))
			{
				m_sConfig = c;

				return true;
			}

			return false;
		}
	}
}
