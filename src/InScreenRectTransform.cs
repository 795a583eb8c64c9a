/*
 * A MonoBehaviour base whose coroutine moves a container so that its content box lies inside the
 * canvas rectangle in world space. The caller passes a world point and names which corner of the
 * content that point marks. The coroutine waits one frame for layout and turns the point into a
 * center. It then clamps each axis against the canvas edges. Subclasses run setPosition through
 * StartCoroutine.
 */
using System.Collections;
using UnityEngine;

public class InScreenRectTransform : MonoBehaviour {
    public enum PositionType {
        Center,
        BottomRight,
        BottomLeft,
        TopRight,
        TopLeft
    }

    [SerializeField]
    protected RectTransform canvasRectTransform;

    [SerializeField]
    protected RectTransform containerRectTransform;

    [SerializeField]
    protected RectTransform contentRectTransform;

    /// <summary>
    /// Returns at once if the object is inactive or no canvas is set. Example: BottomLeft at
    /// (100,50) with a scaled content size of 200x80 gives a center of (200,90). If the canvas
    /// right edge is at 250, the x clamp then moves the center to 150.
    /// </summary>
    protected IEnumerator setPosition(float x, float y, PositionType posType) {
        if (!gameObject.activeSelf || canvasRectTransform == null) {
            yield break;
        }

        // unity can't get the layout right without waiting a frame
        yield return 0;

        float finalX = x;
        float finalY = y;

        float cLeft, cRight, cBottom, cTop;
        // if the canvasRectTransform has a non uniform local scale other than one, it messes up the corners :(
        Vector3 localToWorldBottomLeft = canvasRectTransform.TransformPoint(canvasRectTransform.rect.min);
        Vector3 localToWorldTopRight = canvasRectTransform.TransformPoint(canvasRectTransform.rect.max);

        cLeft = localToWorldBottomLeft.x;
        cRight = localToWorldTopRight.x;

        cBottom = localToWorldBottomLeft.y;
        cTop = localToWorldTopRight.y;


        // The size is scaled by the canvas local scale to match the world-space corners. finalX
        // and finalY are treated as the center and are written to the container's position, which
        // is its pivot.
        Vector2 localScaledSize = new Vector2(contentRectTransform.rect.width * canvasRectTransform.localScale.x, contentRectTransform.rect.height * canvasRectTransform.localScale.y);

        // Center leaves the point unchanged. Each other case moves it half the content size away
        // from the named corner.
        switch (posType) {
            case PositionType.BottomLeft:
                finalX += localScaledSize.x / 2;
                finalY += localScaledSize.y / 2;
                break;
            case PositionType.BottomRight:
                finalX -= localScaledSize.x / 2;
                finalY += localScaledSize.y / 2;
                break;
            case PositionType.TopRight:
                finalX -= localScaledSize.x / 2;
                finalY -= localScaledSize.y / 2;
                break;
            case PositionType.TopLeft:
                finalX += localScaledSize.x / 2;
                finalY -= localScaledSize.y / 2;
                break;
        }

        // The right and top checks run before the left and bottom checks. Content larger than the
        // canvas therefore ends up aligned to the left and bottom edges.
        if (finalX + localScaledSize.x / 2 > cRight) {
            finalX = cRight - localScaledSize.x / 2;
        }

        if (finalX - localScaledSize.x / 2 < cLeft) {
            finalX = cLeft + localScaledSize.x / 2;
        }

        if (finalY + localScaledSize.y / 2 > cTop) {
            finalY = cTop - localScaledSize.y / 2;
        }

        if (finalY - localScaledSize.y / 2 < cBottom) {
            finalY = cBottom + localScaledSize.y / 2;
        }

        // z is kept from the current position, so only x and y move.
        containerRectTransform.position = new Vector3(finalX, finalY, containerRectTransform.position.z);
    }
}
