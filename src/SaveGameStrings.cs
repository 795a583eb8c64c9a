using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the save window's title and new-save label texts.
/// </summary>
public class SaveGameStrings : MonoBehaviour
{
	public Text title;
	public Text newSaveLabel;

	// ========================================
	// Start is called just before any of the
	// Update methods is called the first time.
	// ========================================
	void Start()
	{
	}

}
