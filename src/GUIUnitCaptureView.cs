using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the capture window: a captured unit beside what it became.
/// </summary>
public class GUIUnitCaptureView : MonoBehaviour
{
    public Text capturedName;
    public Text convertedName;

    public void Init(Unit captured, Unit converted)
    {
        capturedName.text = L.str(captured.name);
        convertedName.text = L.str(converted.name);
    }
}
