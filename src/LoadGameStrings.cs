using UnityEngine;
using UnityEngine.UI;

public class LoadGameStrings : MonoBehaviour
{
	/// <summary>
	/// Holds a reference to the load window's title text.
	/// </summary>
	public Text title;
	// ========================================
	// Start is called just before any of the
	// Update methods is called the first time.
	// ========================================
	void Start()
	{
		
	}
}
