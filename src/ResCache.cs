/*
 * Holds textures and prefabs assigned in the Inspector and returns the one whose name matches
 * exactly, or null when nothing matches or the array is unset.
 */
using UnityEngine;

using SLua;

[CustomLuaClass]
public class ResCache : MonoBehaviour
{
    public Texture2D[] m_textures;
    public GameObject[] m_prefabs;

    public Texture2D GetTexture(string name)
    {
        if (m_textures == null)
        {
            return null;
        }
        // Linear scan in array order, so with duplicate names the earlier entry wins.
        for (int i = 0; i < m_textures.Length; ++i)
        {
            if (m_textures[i].name == name)
            {
                return m_textures[i];
            }
        }
        return null;
    }

    public GameObject GetPrefab(string name)
    {
        if (m_prefabs == null)
        {
            return null;
        }
        for (int i = 0; i < m_prefabs.Length; ++i)
        {
            if (m_prefabs[i].name == name)
            {
                return m_prefabs[i];
            }
        }
        return null;
    }
}
