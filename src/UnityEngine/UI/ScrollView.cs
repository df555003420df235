// A ScrollRect that pages its content by item: ScrollTo puts item `index` at the origin on the
// motion axis, at once or eased over a duration.
namespace UnityEngine.UI
{
	[SLua.CustomLuaClass]
	public class ScrollView : ScrollRect
	{
		public enum MotionType
		{
			Horizontal,
			Vertical
		}

		public MotionType motionType;
		public Vector2 itemSize;
		public bool loop;
		public uint numItems;

		private bool m_scrolling = false;
		private Vector2 m_from;
		private Vector2 m_to;
		private float m_duration;
		private float m_elapsed;

		// Moves content.anchoredPosition on the motion axis to -index * itemSize; a duration of 0
		// moves it at once, otherwise Update eases it there over that many seconds.
		public void ScrollTo(int index, float duration)
		{
			m_scrolling = false;
			if(content == null)
			{
				return;
			}
			Vector2 to = content.anchoredPosition;
			if(motionType == MotionType.Horizontal)
			{
				to.x = -index * itemSize.x;
			}
			else
			{
				to.y = -index * itemSize.y;
			}
			if(duration <= 0f)
			{
				SetContentAnchoredPosition(to);
				return;
			}
			m_from = content.anchoredPosition;
			m_to = to;
			m_duration = duration;
			m_elapsed = 0f;
			m_scrolling = true;
		}

		public override void StopMovement()
		{
			base.StopMovement();
			m_scrolling = false;
		}

		void Update()
		{
			if(m_scrolling == false || content == null)
			{
				return;
			}
			m_elapsed += Time.deltaTime;
			float t = Mathf.Clamp01(m_elapsed / m_duration);
			// Ease out: fast at first, settling on the item.
			SetContentAnchoredPosition(Vector2.Lerp(m_from, m_to, 1f - (1f - t) * (1f - t)));
			if(t >= 1f)
			{
				m_scrolling = false;
			}
		}
	}
}
