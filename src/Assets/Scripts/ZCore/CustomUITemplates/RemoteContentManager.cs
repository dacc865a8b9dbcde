using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Images shown by remote UI content (offer dialogs), downloaded from MetaConsts.offerContentURL
// as <contentID>.png and kept once loaded.
public sealed class RemoteContentManager : MonoSingletonAuto<RemoteContentManager>
{
	Dictionary<string, Texture2D> remoteTextures = new Dictionary<string, Texture2D>();

	public Texture2D GetRemoteTexture(string contentID)
	{
		Texture2D texture;
		remoteTextures.TryGetValue(contentID, out texture);
		return texture;
	}

	// del(error) once the texture is loaded (or could not be).
	public void LoadRemoteTexture(string contentID, Action<bool> del)
	{
		if (remoteTextures.ContainsKey(contentID))
		{
			del(false);
			return;
		}
		StartCoroutine(LoadRemoteTexture_Async(contentID, del));
	}

	IEnumerator LoadRemoteTexture_Async(string contentID, Action<bool> del)
	{
		string baseURL = MetaConstsManager.metaConsts != null ? MetaConstsManager.metaConsts.offerContentURL : null;
		if (string.IsNullOrEmpty(baseURL))
		{
			del(true);
			yield break;
		}

		WWW www = new WWW(baseURL + contentID + ".png");
		yield return www;

		Texture2D texture = string.IsNullOrEmpty(www.error) ? www.texture : null;
		if (texture == null)
		{
			del(true);
			yield break;
		}
		texture.name = contentID;
		remoteTextures[contentID] = texture;
		del(false);
	}
}
