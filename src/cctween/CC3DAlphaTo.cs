/*
 * Fades every Renderer on a target GameObject and its children by changing the alpha of each of
 * their materials' colours. create stores the start and end alpha through initWithDuration.
 * startWithTarget then collects the renderers and snaps them to the start alpha. Each step(t)
 * writes start + delta * t to all of them.
 */
using UnityEngine;

namespace cctween
{
	/// <summary>
	/// 3D渲染的淡入,淡出
	/// </summary>
	public class CC3DAlphaTo : CCAction
	{
		protected float m_finalAlpha;
		protected float m_startAlpha;
		/// <summary>
		/// Holds end minus start, so step needs one multiply-add; for example, 1 to 0 gives -1, and
		/// t = 0.25 yields 0.75.
		/// </summary>
		protected float m_deltaAlpha;

		private Renderer[] m_renders = null;


		public CC3DAlphaTo() { }

		public static CC3DAlphaTo create(float duration, float from, float to)
		{
			CC3DAlphaTo tween = new CC3DAlphaTo();
			tween.initWithDuration(duration, from, to);

			return tween;
		}

		public override void startWithTarget(GameObject pTarget)
		{
			base.startWithTarget(pTarget);

			m_renders = pTarget.GetComponentsInChildren<Renderer> ();

			alpha = m_startAlpha;
		}

		public override void step(float t)
		{
			// A destroyed target tests false here, so steps after destruction leave the materials
			// alone.
			if (m_pTarget)
			{
				alpha = m_startAlpha + m_deltaAlpha * t;
			}
		}

		protected bool initWithDuration(float duration, float from, float to)
		{
			if (initWithDuration(duration))
			{
				m_startAlpha = from;
				m_finalAlpha = to;
				m_deltaAlpha = m_finalAlpha - m_startAlpha;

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
					// Only the first renderer's main material is read; with no renderers the
					// getter reports 1.
					return m_renders [0].material.color.a;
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
							for( int j = 0; j < m_renders [i].materials.Length; j++)
							{
								// Color is a struct, so a copy is edited and written back;
								// assigning .a on the property directly would not compile.
								Color color = m_renders [i].materials[j].color;
								color.a = value;
								m_renders [i].materials[j].color = color;
							}
						}
					}
				}
			}
		}
	}

}
