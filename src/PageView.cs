/*
 * Adds page snapping to a ScrollView. A drag that is quick or covers half an item moves one page.
 * Every page change scrolls there and calls the Lua leave and enter callbacks, with the index
 * wrapped into 0..numItems-1. SetPageIndex runs Init first. On first use or after Reset, Init
 * re-enters SetPageIndex for the stored page before the caller's own change is applied.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;

using SLua;

// 给ScrollView添加翻页功能
[SLua.CustomLuaClass]
public class PageView : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
	public ScrollView m_ScrollView;

	private int m_IndexOfPage;
	private Vector2 m_DragDelta = Vector2.zero;
	private float m_DragTime = 0f;
	private bool m_FirstInit = true;
	private bool m_Inited = false;
	private bool m_Atonce = false;

	private LuaCallback m_onEnterPage = null;
	private LuaCallback m_onLeavePage = null;

	public void OnBeginDrag(PointerEventData eventData)
	{
		m_DragDelta = m_ScrollView.content.anchoredPosition;
		m_DragTime = Time.time;
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		int nNewIndex = m_IndexOfPage;

		// The delta is the content's displacement over the drag, so dragging content left gives a
		// negative x, which advances to the next page.
		m_DragDelta = m_ScrollView.content.anchoredPosition - m_DragDelta;
		m_DragTime = Time.time - m_DragTime;

		if(m_ScrollView.motionType == ScrollView.MotionType.Horizontal)
		{
			// A drag under 0.2 s counts as a flick whatever its length; otherwise the content must
			// move at least half an item, e.g. 150 units for a 300-wide item. A move of 1 unit or
			// less keeps the current page.
			if(m_DragTime < 0.2f || m_DragDelta.magnitude >= m_ScrollView.itemSize.x/2)
			{
				if(m_DragDelta.x < -1f)
				{
					++nNewIndex;
					if(m_ScrollView.loop == false)
					{
						// Without looping the index stops at the first and last item; with looping
						// it may go negative or past numItems and is wrapped only when reported to
						// Lua.
						nNewIndex = Mathf.Clamp(nNewIndex, 0, (int)m_ScrollView.numItems - 1);
					}
				}
				else if(m_DragDelta.x > 1f)
				{
					--nNewIndex;
					if(m_ScrollView.loop == false)
					{
						nNewIndex = Mathf.Clamp(nNewIndex, 0, (int)m_ScrollView.numItems - 1);
					}
				}
			}

			this.SetPageIndex(nNewIndex, false);
		}
		else // ScrollView.MotionType.Vertical
		{
			if(m_DragTime < 0.2f || m_DragDelta.magnitude >= m_ScrollView.itemSize.y/2)
			{
				if(m_DragDelta.y < -1f)
				{
					++nNewIndex;
					if(m_ScrollView.loop == false)
					{
						nNewIndex = Mathf.Clamp(nNewIndex, 0, (int)m_ScrollView.numItems - 1);
					}
				}
				else if(m_DragDelta.y > 1f)
				{
					--nNewIndex;
					if(m_ScrollView.loop == false)
					{
						nNewIndex = Mathf.Clamp(nNewIndex, 0, (int)m_ScrollView.numItems - 1);
					}
				}
			}
			this.SetPageIndex(nNewIndex, false);
		}
	}

	// base-index
	public int GetCurrPageIndex()
	{ 
		return m_IndexOfPage;
	}

	public void SetPageIndex(int index, bool atonce)
	{
		this.Init();
		if(atonce == true)
		{
			m_ScrollView.StopMovement();
			m_ScrollView.ScrollTo(index, 0f);
		}
		else
		{
			m_ScrollView.StopMovement();
			m_ScrollView.ScrollTo(index, 1f);
		}
			
		// -1 marks the first call after Init, so no leave event fires and the enter event fires
		// for any index other than -1.
		int nLastIndex = m_FirstInit == true ? -1 : m_IndexOfPage;
		m_IndexOfPage = index;

		if(m_FirstInit == false && nLastIndex != index && m_onLeavePage != null)
		{
			int nLogicIndex = nLastIndex;	
			if(m_ScrollView.numItems == 0)
			{
				nLogicIndex = 0;
			}
			else if(nLogicIndex < 0)
			{
				// C# % keeps the dividend's sign, so with 5 items -1 % 5 gives -1, and adding
				// numItems yields 4.
				nLogicIndex %= (int)m_ScrollView.numItems;
				if(nLogicIndex < 0)
				{
					nLogicIndex = (int)m_ScrollView.numItems + nLogicIndex;
				}
			}
			else if(nLogicIndex >= m_ScrollView.numItems)
			{
				// With 5 items, a looped index of 7 is reported as 7 % 5 = 2.
				nLogicIndex %= (int)m_ScrollView.numItems;
			}
			m_onLeavePage.Call(nLogicIndex);
		}

		if(nLastIndex != index && m_onEnterPage != null)
		{
			int nLogicIndex = m_IndexOfPage;	
			if(m_ScrollView.numItems == 0)
			{
				nLogicIndex = 0;
			}
			else if(nLogicIndex < 0)
			{
				nLogicIndex %= (int)m_ScrollView.numItems;
				if(nLogicIndex < 0)
				{
					nLogicIndex = (int)m_ScrollView.numItems + nLogicIndex;
				}
			}
			else if(nLogicIndex >= m_ScrollView.numItems)
			{
				nLogicIndex %= (int)m_ScrollView.numItems;
			}
			m_onEnterPage.Call(nLogicIndex);
		}

		m_FirstInit = false;
	}

	public void RegisterEnterEvent(LuaFunction func, LuaTable tab = null)
	{
		if(func != null)
		{
			m_onEnterPage = new LuaCallback(func, tab);
		}
		else
		{
			m_onEnterPage = null;
		}
	}

	public void RegisterLeaveEvent(LuaFunction func, LuaTable tab = null)
	{
		if(func != null)
		{
			m_onLeavePage = new LuaCallback(func, tab);
		}
		else
		{
			m_onLeavePage = null;
		}
	}
		
	public void Reset()
	{
		m_Inited = false;
		// After 0.2 s the SetPageIndex(0, true) call re-runs Init, which marks the first call
		// again, and then page 0 is set without animation.
		this.Invoke("delayReset", 0.2f);
	}
	private void delayReset()
	{
		this.SetPageIndex(0, true);
	}

	private void Init()
	{
		if(m_Inited == true)
		{
			return;
		}
		m_Inited = true;
		m_FirstInit = true;
		if(m_ScrollView.loop == true)
		{
			m_ScrollView.movementType = ScrollView.MovementType.Unrestricted;
		}
			
		// The nested call sees m_Inited already true and skips Init, reporting the stored page as
		// entered before the outer call changes pages.
		this.SetPageIndex(m_IndexOfPage, m_Atonce);
	}
}
