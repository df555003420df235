/*
 * Bezier move toward absolute points: the configured control points and end point are kept in
 * m_sToConfig. At each start they are rewritten into the inherited m_sConfig as offsets from
 * m_startPosition.
 */
using UnityEngine;

namespace cctween
{
	public class CCBezierTo : CCBezierBy
	{
		protected ccBezierConfig m_sToConfig;

		public CCBezierTo() { }
		public static CCBezierTo create(float t, ccBezierConfig c)
		{
			CCBezierTo bezierTo = new CCBezierTo();
			bezierTo.initWithDuration(t, c);

			return bezierTo;
		}

		public override void startWithTarget(GameObject pTarget)
		{
			base.startWithTarget(pTarget);
			m_sConfig.controlPoint_1 = m_sToConfig.controlPoint_1 - m_startPosition;
			m_sConfig.controlPoint_2 = m_sToConfig.controlPoint_2 - m_startPosition;
			// For example, an end point of (5,0,0) with a start of (2,0,0) is stored as the offset
			// (3,0,0).
			m_sConfig.endPosition = m_sToConfig.endPosition - m_startPosition;
		}

		protected bool initWithDuration(float t, ccBezierConfig c)
		{
			if (initWithDuration(t))
			{
				m_sToConfig = c;

				return true;
			}

			return false;
		}
	}
}
