/*
 * Scales the target's localScale linearly to an absolute end scale. The create that takes a single
 * float makes the scale uniform.
 */
using UnityEngine;

namespace cctween
{
	public class CCScaleTo : CCAction
	{
		protected Vector3 m_startScale;
		protected Vector3 m_endScale;
		protected Vector3 m_delta;

		public CCScaleTo() { }
		public static CCScaleTo create(float duration, float s)
		{
			CCScaleTo scaleTo = new CCScaleTo();
			scaleTo.initWithDuration(duration, s);

			return scaleTo;
		}

		public static CCScaleTo create(float duration, Vector3 scale)
		{
			CCScaleTo scaleTo = new CCScaleTo();
			scaleTo.initWithDuration(duration, scale);

			return scaleTo;
		}

		public override void startWithTarget(GameObject pTarget)
		{
			base.startWithTarget(pTarget);
			m_startScale = pTarget.transform.localScale;
			// The delta comes from the scale the target has when the action starts. Going from 1
			// to 2, the scale at t = 0.5 is 1.5, and the action ends exactly at the end scale.
			m_delta = m_endScale - m_startScale;
		}

		public override void step(float t)
		{
			if (m_pTarget)
			{
				m_pTarget.transform.localScale = m_startScale + m_delta * t;
			}
		}

		protected bool initWithDuration(float duration, float s)
		{
			return initWithDuration(duration, new Vector3(s, s, s));
		}

		protected bool initWithDuration(float duration, Vector3 scale)
		{
			if (initWithDuration(duration))
			{
				m_endScale = scale;

				return true;
			}

			return false;
		}
	}
}
