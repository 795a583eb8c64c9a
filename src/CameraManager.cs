using UnityEngine;

/// <summary>
/// Sits on the game camera: its zoom, with an event when it changes, and world to screen points.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraManager : MonoSingleton<CameraManager>
{
    public event CommonDelegates.VoidDelegate OnCameraZoom;

    private Camera pCamera;
    public Camera cam
    {
        get
        {
            if (pCamera == null)
                pCamera = GetComponent<Camera>();
            return pCamera;
        }
    }

    public float orthographicSize
    {
        get { return cam.orthographicSize; }
        set
        {
            if (cam.orthographicSize == value)
                return;
            cam.orthographicSize = value;
            if (OnCameraZoom != null)
                OnCameraZoom();
        }
    }

    public Vector3 worldToScreenPoint(Vector3 position)
    {
        return cam.WorldToScreenPoint(position);
    }
}
