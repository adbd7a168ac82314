using UnityEngine;

namespace CupheadArsenal;

/// <summary>The mod's one persistent object, carrying the behaviours that outlive a scene.</summary>
public static class Runtime
{
	private static GameObject host;

	public static void EnsureShopAnimator()
	{
		// A destroyed host compares equal to null, so it is made again.
		if (host == null)
		{
			host = new GameObject("CupheadArsenal.Runtime");
			Object.DontDestroyOnLoad(host);
		}
		if (host.GetComponent<ShopAnimator>() == null)
			host.AddComponent<ShopAnimator>();
	}
}
