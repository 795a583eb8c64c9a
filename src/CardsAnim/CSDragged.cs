/*
 * Drags a card in the examined view. Entering the state records the grab offset, scale and time,
 * raises the card on top and tells the owner a drag began. Each update pins the card under the
 * pointer and may move its rank past an examined card being hovered. Pointer up or state exit ends
 * the drag, and only a press held past the click limit also counts as a drop.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace CardsAnim
{
	public class CSDragged : CardState
	{
		private float timePointerDown;
		private Vector3 baseScale = Vector3.one;
		private Vector3 dragOffset = Vector3.zero;

		public CSDragged (CardView c) : base (c)
		{

		}
			
		protected override void onEnterStateImpl ()
		{
			dragOffset = target.transform.position - getInputScreenPos ();
			timePointerDown = Time.time;
			target.Dragging = true;
			baseScale = target.transform.localScale;
			target.Owner.onCardStartDrag (target);
			target.Owner.replaceSiblingIndexWithOnTop (target);
		}

		protected override void onExitStateImpl ()
		{
			target.Dragging = false;
			target.Owner.onCardStopDrag (target);
		}

		protected override void updateImpl (PointerEventData eventData)
		{
			if (target.Dragging) {
				Vector3 inputPos = getInputScreenPos ();
				target.stopMotion ();
				target.transform.position = inputPos + dragOffset;
				target.transform.localScale = baseScale;

				int rank = target.Owner.getRank (target);
				if (target.Owner.reorderable && target.Owner.hoveredCardReorder != null) {
					CardView other = target.Owner.hoveredCardReorder;
					if (other != target && other.CurrentState.GetType () == typeof(CSExamined)) {
						int otherRank = target.Owner.getRank (other);
						// With rank 5, a hovered card at rank 2 moves this one to 3, one at rank 7
						// moves it to 7, and one at rank 4 leaves it unchanged.
						if (otherRank < rank - 1) {
							target.Owner.setRank (target, otherRank + 1);
						} else if (otherRank > rank) {
							target.Owner.setRank (target, otherRank);
						}
						target.Owner.onCardOrderChanged<CSExamined> (target);
					}
				}
			}
		}

		protected override void onPointerUpImpl (PointerEventData eventData)
		{
			if (Time.time - timePointerDown > MAX_CLICK_DURATION)
				onDropAfterDrag ();
			else {
				target.Dragging = false;
				target.Owner.onCardStopDrag (target);
			}
		}


		private void onDropAfterDrag ()
		{
			target.Dragging = false;
			target.Owner.onCardStopDrag (target);
			target.Owner.onDropExaminedCard (target);
		}
	}
}
