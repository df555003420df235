/*
 * Extends ScrollRect so that a nested scroll area can hand a drag to its parent. The drag goes to
 * the nearest enclosing ScrollView when it runs along that view's axis. Otherwise it goes to an
 * enclosing ScrollRectEx when it runs along an axis only the parent scrolls. The choice is made
 * once in OnBeginDrag from the first delta. It is stored in m_triggerParent, which routes OnDrag
 * and OnEndDrag to the same target.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[SLua.CustomLuaClass]
	public class ScrollRectEx : ScrollRect
	{
		private ScrollView m_parentView = null;
		private ScrollRectEx m_parentRect = null;

		private bool m_triggerParent = false;

		protected override void OnEnable()
		{
			if(m_parentView == null && m_parentRect == null)
			{
				// The search starts at the parent, so this component is not found itself. A
				// ScrollView takes precedence, and the search runs only while both references are
				// unset.
				m_parentView = transform.parent.GetComponentInParent<ScrollView>();
				if(m_parentView == null)
				{
					m_parentRect = transform.parent.GetComponentInParent<ScrollRectEx>();
				}
			}
			base.OnEnable();
		}

		public override void OnBeginDrag(PointerEventData eventData)
		{
			m_triggerParent = false;
			if(m_parentView != null && m_parentView.gameObject.activeInHierarchy && m_parentView.enabled)
			{
				// The larger axis of the drag's own movement decides whether the drag goes to the
				// parent.
				var deltaMouseX = Mathf.Abs(eventData.delta.x);
				var deltaMouseY = Mathf.Abs(eventData.delta.y);
				ScrollView.MotionType dragDir;
				if(deltaMouseX > deltaMouseY)
				{
					dragDir = ScrollView.MotionType.Horizontal;
				}
				else
				{
					dragDir = ScrollView.MotionType.Vertical;
				}

				if(m_parentView.motionType == dragDir)
				{
					// Every begin-drag handler on the view gets the event, so a PageView on the
					// same object records its drag start.
					foreach(IBeginDragHandler handler in m_parentView.GetComponents<IBeginDragHandler>())
					{
						handler.OnBeginDrag(eventData);
					}
					m_triggerParent = true;
					return;
				}
			}
			else if(m_parentRect != null && m_parentRect.gameObject.activeInHierarchy && m_parentRect.enabled)
			{
				var deltaMouseX = Mathf.Abs(eventData.delta.x);
				var deltaMouseY = Mathf.Abs(eventData.delta.y);
				// A horizontal drag goes to the parent only if this rect can't scroll horizontally
				// and the parent can. Ties such as a delta of (3, 3) count as vertical.
				if(deltaMouseX > deltaMouseY && this.horizontal == false && m_parentRect.horizontal == true)
				{
					m_parentRect.OnBeginDrag(eventData);
					m_triggerParent = true;
					return;
				}
				if(deltaMouseX <= deltaMouseY && this.vertical == false && m_parentRect.vertical == true)
				{
					m_parentRect.OnBeginDrag(eventData);
					m_triggerParent = true;
					return;
				}
			}

			base.OnBeginDrag(eventData);
		}

		public override void OnDrag(PointerEventData eventData)
		{
			if(m_triggerParent == true)
			{
				// The parent view is checked first, matching the order used when the drag began.
				if(m_parentView != null)
				{
					m_parentView.OnDrag(eventData);
					return;
				}
				if(m_parentRect != null)
				{
					m_parentRect.OnDrag(eventData);
					return;
				}
			}
			base.OnDrag(eventData);
		}

		public override void OnEndDrag(PointerEventData eventData)
		{
			if(m_triggerParent == true)
			{
				if(m_parentView != null)
				{
					// End-drag reaches every handler on the view, letting a PageView there snap to
					// a page.
					foreach(IEndDragHandler handler in m_parentView.GetComponents<IEndDragHandler>())
					{
						handler.OnEndDrag(eventData);
					}
					return;
				}
				if(m_parentRect != null)
				{
					m_parentRect.OnEndDrag(eventData);
					return;
				}
			}
			base.OnEndDrag(eventData);
		}
	}
}
