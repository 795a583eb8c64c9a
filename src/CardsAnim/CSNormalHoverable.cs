/*
 * Default in-hand card behaviour, split by platform. On desktop a press selects the card, or shows
 * the hand if it is hidden. On mobile a press only hovers and stamps the time, and a release
 * within the click limit selects the card. Leaving the card upward can also select it when the
 * owner allows drag-up selection.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace CardsAnim
{
	public class CSNormalHoverable : CardState
	{
		private float timePointerDown;

		public CSNormalHoverable (CardView c) : base (c)
		{

		}
			
		protected override void onPointerEnterImpl (PointerEventData eventData)
		{
			if (!target.Owner.IsHidden) {
				if (isMobile) {
					// Makes the event system treat this card as the pressed and dragged object for
					// the following pointer events.
					eventData.pointerPress = target.gameObject;
					eventData.pointerDrag = target.gameObject;
					eventData.selectedObject = target.gameObject;
				}
				target.Owner.onCardMouseEnter (target);
			} else if (target.Owner.hoverToUnhide) {
				target.Owner.onShowHand (target);
			}
		}

		protected override void onPointerExitImpl (PointerEventData eventData)
		{
			if (!target.Owner.IsHidden) {
				Vector3 [] v = new Vector3[4];
				target.Rect.GetWorldCorners (v);
				// The outer left and right edges, so a rotated card keeps its full width.
				float minX = Mathf.Min (v [0].x, v [1].x);
				float maxX = Mathf.Max (v [2].x, v [3].x);
				// Top edge of the card; in Unity's corner order, indices 1 and 2 are the top
				// corners.
				float minY = Mathf.Min (v [1].y, v [2].y);
				if (isMobile && target.Owner.mobileDragUpToSelect) {
					if (eventData.position.x >= minX && eventData.position.x <= maxX && eventData.position.y >= minY)
						target.Owner.onSelectCardDraggingUp (target);
					else
						target.Owner.onCardMouseExit (target);
				} else
					target.Owner.onCardMouseExit (target);
			}
		}

		protected override void onPointerDownImpl (PointerEventData eventData)
		{
			if (isMobile) {
				target.Owner.onCardMouseEnter (target);
				timePointerDown = Time.time;
			} else {
				if (target.Owner.IsHidden)
					target.Owner.onShowHand (target);
				else
					target.Owner.onSelectCard (target);
			}
		}

		protected override void onPointerUpImpl (PointerEventData eventData)
		{
			if (target.Owner.IsHidden) {
				target.Owner.onShowHand (target);
			} else if (isMobile) {
				// Zero means no press was recorded since the last release, so the release only
				// ends the hover.
				if (timePointerDown == 0f || (Time.time - timePointerDown > MAX_CLICK_DURATION))
					target.Owner.onCardMouseExit (target);
				else
					target.Owner.onSelectCard (target);
			}

			timePointerDown = 0;
		}
	}
}
