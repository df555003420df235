/*
 * Fades UI elements by setting CanvasRenderer alpha, either on the target alone or on the target
 * and all its children. create records the alpha range and the includeChild choice.
 * startWithTarget uses that choice to gather the renderers and applies the start alpha. Each
 * step(t) then sets start + (end - start) * t on every non-null renderer.
 */
using UnityEngine;
namespace cctween
{
	/// <summary>
	/// 渲染的淡入,淡出
	/// </summary>
	public class CCAlphaTo : CCAction
	{
		protected float m_finalAlpha;
		protected float m_startAlpha;
		protected float m_deltaAlpha;

		private CanvasRenderer[] m_renders = null;

		/// <summary>
		/// Only initWithDuration sets this and only startWithTarget reads it, so it takes effect at
		/// the next start.
		/// </summary>
		bool m_includeChild;


		public CCAlphaTo() { }

		public static CCAlphaTo create(float duration, float from, float to, bool includeChild)
		{
			CCAlphaTo tween = new CCAlphaTo();
			tween.initWithDuration(duration, from, to, includeChild);

			return tween;
		}

		public override void startWithTarget(GameObject pTarget)
		{
			base.startWithTarget(pTarget);

			if (m_includeChild) 
			{
				m_renders = pTarget.GetComponentsInChildren<CanvasRenderer>();
			} 
			else 
			{
				// Without children the array holds just the target's own renderer, which may be
				// null; the setter skips null entries and the getter then returns 1.
				m_renders = new CanvasRenderer[1];
				m_renders [0] = pTarget.GetComponent<CanvasRenderer>();
			}

			alpha = m_startAlpha;
		}

		public override void step(float t)
		{
			if (m_pTarget)
			{
				alpha = m_startAlpha + m_deltaAlpha * t;
			}
		}

		protected bool initWithDuration(float duration, float from, float to, bool includeChild)
		{
			if (initWithDuration(duration))
			{
				m_startAlpha = from;
				m_finalAlpha = to;
				// For example, from 0 to 1 gives a delta of 1, so t = 0.5 sets alpha 0.5.
				m_deltaAlpha = m_finalAlpha - m_startAlpha;
				m_includeChild = includeChild;

				return true;
			}

			return false;
		}

		private float alpha
		{
			get
			{
				if( m_renders != null && m_renders.Length > 0 && m_renders[0] != null )
				{
					return m_renders [0].GetAlpha ();
				}
				return 1;
			}

			set
			{
				if (m_renders != null) 
				{
					for( int i = 0; i < m_renders.Length; i++)
					{
						if (m_renders [i] != null)
						{
							m_renders [i].SetAlpha (value);
						}
					}
				}
			}
		}
	}

}
