/*
 * Opens a device camera as a WebCamTexture once the user grants webcam permission, shows it on an
 * optional RawImage, and exposes its pixels and size. Enabling resumes the same texture and
 * disabling stops it.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

[SLua.CustomLuaClass]
public class DeviceCamera : MonoBehaviour
{
	public RawImage img;
	public int cameraIndex;
	private WebCamTexture m_webTex;

	/// <summary>
	/// Returns null until the camera coroutine has created the texture, for example while the
	/// permission request is still pending.
	/// </summary>
	public Color32[] GetColor()
	{
		if (m_webTex != null)
		{
			return m_webTex.GetPixels32();
		}
		return null;
	}
	
	public int width
	{
		get
		{
			if (m_webTex != null)
			{
				return m_webTex.width;
			}
			return 0;
		}
	}

	public int height
	{
		get
		{
			if (m_webTex != null)
			{
				return m_webTex.height;
			}
			return 0;
		}
	}

	void OnEnable()
	{
		if (m_webTex == null)
		{
			StartCoroutine(CallCamera());
		}
		else if (!m_webTex.isPlaying)
		{
			m_webTex.Play();
		}
	}

	void OnDisable()
	{
		if(m_webTex!=null)
		{
			m_webTex.Stop();
		}
	}
	
	IEnumerator CallCamera()
	{
		yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
		if (Application.HasUserAuthorization(UserAuthorization.WebCam))
		{
			WebCamDevice[] devices = WebCamTexture.devices;
			// An index past the end of the device list leaves m_webTex null, so width and height
			// stay 0 and GetColor returns null.
			if (devices != null && devices.Length > cameraIndex)
			{
				m_webTex = new WebCamTexture(devices[cameraIndex].name, Screen.width, Screen.height, 30);
				m_webTex.Play();
				if (img != null)
				{
					img.texture = m_webTex;
				}
			}
		}
	}
}
