/*
 * Switches the attached camera to render a depth texture at start, unless a depth texture mode is
 * already set, so shaders that sample scene depth have it.
 */
using UnityEngine;

namespace AQUAS_Lite {
    [RequireComponent(typeof(Camera))]
    [AddComponentMenu("AQUAS Lite/AQUAS Lite Camera")]
    public class AQUAS_Lite_Camera : MonoBehaviour {
        void Start () {
            Set();
        }

        void Set () {
            if (GetComponent<Camera>().depthTextureMode == DepthTextureMode.None) {
                GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
            }
        }
    }
}
