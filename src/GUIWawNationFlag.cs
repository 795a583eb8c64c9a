/*
 * Once at Start, shows the current player's nation flag on the sibling RawImage, loaded from the
 * current scenario's graphics; without a nation side the texture is left as it was.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class GUIWawNationFlag : MonoBehaviour
{
	// ========================================
	// Behaviour by unity
	// ========================================
	private void Start()
	{
		if (GM.currentPlayer?.nationSide != null)
		{
			GetComponent<RawImage>().texture = MonoSingleton<AssetManager>.Instance.loadTexture(GM.currentScenario?.pathToScenarioGraphx(GM.currentPlayer.nationSide.flag), false, true, false, true, false);
		}
    }
}
