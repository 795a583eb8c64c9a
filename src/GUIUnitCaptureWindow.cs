/*
 * Lists captured units beside their converted counterparts and reports back when the player closes
 * the window. Init builds one view per index pair from the two stacks, then makes the next-phase
 * button glow and wires it to OnClose, which runs the callback given to Init.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUIUnitCaptureWindow : MonoBehaviour
{
   
    [SerializeField]
    protected Transform listRoot;
    [SerializeField]
    protected GUIUnitCaptureView capturePrefab;
    [SerializeField]
    protected NextPhaseButton button;

    protected CommonDelegates.VoidDelegate onCloseCallback;

    public void Init(UnitStack captured, UnitStack converted, CommonDelegates.VoidDelegate onCloseCallback)
    {
        // Missing or mismatched stacks leave the window empty, the button unwired and the callback
        // unset.
        if (captured == null || converted == null || captured.count != converted.count)
            return;

        this.onCloseCallback = onCloseCallback;

        for(int i = 0; i < captured.count; i++)
        {
            GUIUnitCaptureView capture = Instantiate(capturePrefab);
            capture.Init(captured[i], converted[i]);
            capture.transform.SetParent(listRoot, false);
        }

        button.glow(true);
        button.onClick = OnClose;
    }

    public void OnClose()
    {
        if(onCloseCallback != null)
        {
            onCloseCallback();
        }
    }
}
