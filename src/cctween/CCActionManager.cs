using System.Collections.Generic;
using UnityEngine;

namespace cctween
{
	/// <summary>
	/// Runs the actions of its target each frame; they end with the target.
	/// </summary>
	public class CCActionManager : MonoBehaviour
	{
		private List<CCAction> m_actions = new List<CCAction>();

		public static void runAction(GameObject target, CCAction action)
		{
			CCActionManager manager = target.GetComponent<CCActionManager>();
			if (manager == null)
			{
				manager = target.AddComponent<CCActionManager>();
			}
			action.startWithTarget(target);
			manager.m_actions.Add(action);
		}

		void Update()
		{
			foreach (CCAction action in m_actions.ToArray())
			{
				if (action.update(Time.deltaTime))
				{
					m_actions.Remove(action);
				}
			}
		}
	}
}
