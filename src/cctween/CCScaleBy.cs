/*
 * Scales relative to the starting scale: m_endScale, filled by the inherited initialisation, is
 * read as a per-axis factor. At start the inherited delta is reset so the target ends at start
 * times factor.
 */
using UnityEngine;

namespace cctween
{
	public class CCScaleBy : CCScaleTo 
	{
		public CCScaleBy() { }
		public static CCScaleBy create(float duration, float s)
		{
			CCScaleBy scaleBy = new CCScaleBy();
			scaleBy.initWithDuration(duration, s);

			return scaleBy;
		}

		public static CCScaleBy create(float duration, Vector3 scale)
		{
			CCScaleBy scaleBy = new CCScaleBy();
			scaleBy.initWithDuration(duration, scale);

			return scaleBy;
		}

		public override void startWithTarget(GameObject pTarget)
		{
			base.startWithTarget(pTarget);
			// For example, a start of (2,1,1) and a factor of (3,3,3) give an end of (6,3,3) and a
			// delta of (4,2,2).
			Vector3 tmp = new Vector3(m_endScale.x * m_startScale.x, m_endScale.y * m_startScale.y, m_endScale.z * m_startScale.z);
			m_delta = tmp - m_startScale;
		}
	}
}
