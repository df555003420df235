using UnityEngine;

namespace cctween
{
	public enum EPositionType
	{
		position,
		localPosition,
		anchoredPosition
	}

	/// <summary>
	/// Base of every action: step gets the fraction of the duration, from 0 to 1.
	/// </summary>
	public class CCAction
	{
		protected GameObject m_pTarget;

		private float m_duration;
		private float m_elapsed;

		public bool initWithDuration(float duration)
		{
			m_duration = duration;
			m_elapsed = 0;

			return true;
		}

		public virtual void startWithTarget(GameObject pTarget)
		{
			m_pTarget = pTarget;
			m_elapsed = 0;
		}

		public virtual void step(float t)
		{
		}

		public bool update(float dt)
		{
			m_elapsed += dt;
			float t = m_duration > 0 ? Mathf.Clamp01(m_elapsed / m_duration) : 1;
			step(t);

			return t >= 1;
		}
	}
}
