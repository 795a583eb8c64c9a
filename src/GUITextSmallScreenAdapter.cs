using UnityEngine;
using UnityEngine.UI;
using TMPro;

/********************
* Attribute of a Text (or TextMeshProUGUI) that gets auto resized when a small screen resolution is detected.
* It's meant to be added to any text that is small enough for a small screen that displays detailed info.
*/
public class GUITextSmallScreenAdapter : MonoBehaviour
{

    //font size when a small screen is detected
    public int smallScreenFontSize = -1;

    //override default threshold to use for small screen detection
    public int smallScreenThresholdOverride = -1;

    private void Start()
    {
        // A non-positive font size turns the adapter off, so the default of -1 leaves the text
        // untouched.
        if (smallScreenFontSize > 0)
        {
            // An override below 1 falls back to the shared small-screen check; otherwise the
            // screen counts as small when its diagonal in inches is under the override, e.g. 7
            // means under 7 inches.
            if (smallScreenThresholdOverride < 1 ? SystemUtil.isSmallScreen : (SystemUtil.screenDiagonalInchSize < smallScreenThresholdOverride))
            {

                // A legacy Text takes priority; TextMeshPro is only looked up when no Text is
                // present.
                Text text = GetComponent<Text>();
                if (text != null)
                {
                    text.fontSize = smallScreenFontSize;
                }
                else
                {
                    TextMeshProUGUI textMeshPro = GetComponent<TextMeshProUGUI>();
                    if (textMeshPro != null)
                        textMeshPro.fontSize = smallScreenFontSize;
                }
                
            }
        }
    }

}
