/*
 * Handles a selected card being dragged toward the play zone. Entering the state either parks the
 * card at the selected position after a mobile tap or starts a drag. Each update then snaps the
 * card and its phantom to the play zone when it is close enough and playable, or keeps them under
 * the pointer and reorders against hovered inactive cards of the same owner. Release plays the
 * card, drops it, or treats a short press as a click that deselects or re-parks it.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace CardsAnim
{
	public class CSSelected : CardState
	{
		private float timePointerDown;
		/// <summary>
		/// Play-zone snap radius; the default is replaced by the placer's value each time the state
		/// is entered.
		/// </summary>
		private float snapDistance = 75;
		private Vector3 baseScale = Vector3.one;
		private Vector3 dragOffset = Vector3.zero;

		public CSSelected (CardView c) : base (c)
		{

		}

		protected override void onPointerEnterImpl (PointerEventData eventData)
		{
			target.Owner.onCardMouseEnter (target);
		}

		protected override void onPointerExitImpl (PointerEventData eventData)
		{
			target.Owner.onCardMouseExit (target);
		}

		protected override void onEnterStateImpl ()
		{
			snapDistance = target.Owner.Placer.SnapDistance;
			baseScale = target.transform.localScale;
			// A mobile tap that selected the card without dragging sends it to the selected spot;
			// any other entry starts dragging at once.
			if (isMobile && !target.Dragging) {
				Vector3 newPos, newScale;
				Quaternion newRot;
				target.Owner.Placer.getCardSelectedPosition (out newPos, out newScale, out newRot);
				target.setDestination (newPos, newScale, newRot, true);
				target.Owner.replaceSiblingIndexWithOnTop (target);
			} else {
				if (isMobile) {
					// On mobile the card's position follows the touch exactly; on desktop the grab
					// offset keeps the card from jumping to the cursor.
					dragOffset = Vector3.zero;
				} else {
					dragOffset = target.transform.position - getInputScreenPos ();
				}
				timePointerDown = Time.time;
				target.Dragging = true;
				target.Owner.onCardStartDrag (target);
			}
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
				// Snap only when the pointer is within snapDistance of the play zone and the card
				// is highlighted or forced playable; returning skips pointer following for this
				// frame.
				if (target.Placer.getDistanceFromPlayZone (inputPos) < snapDistance && (target.NotifierState == CardNotifierState.HIGHLIGHTED || target.NotifierState == CardNotifierState.PLAYABLE_FORCED)) {
					Vector3 newPos, newScale;
					Quaternion newRot;
					target.Owner.Placer.getPlayZonePosition (out newPos, out newScale, out newRot);
					target.setDestination (newPos, newScale, newRot, true);
					target.Owner.movePhantomCard (newPos, newScale, newRot);
					return;
				}
				target.stopMotion ();
				target.transform.position = inputPos + dragOffset;
				target.transform.localScale = baseScale;
				target.Owner.movePhantomCard (inputPos + dragOffset, baseScale);
				int rank = target.Owner.getRank (target);
				if (target.Owner.reorderable && target.Owner.hoveredCardReorder != null) {
					CardView other = target.Owner.hoveredCardReorder;
					// Only cards of the same owner in the inactive state count as reorder targets;
					// the rank rule matches the examined drag, so rank 5 hovering over rank 2
					// becomes 3.
					if (other != target && other.Owner == target.Owner && other.CurrentState.GetType () == typeof(CSInactive)) {
						int otherRank = target.Owner.getRank (other);
						if (otherRank < rank - 1) {
							target.Owner.setRank (target, otherRank + 1);
						} else if (otherRank > rank) {
							target.Owner.setRank (target, otherRank);
						}
						// Called whenever a valid target is hovered, even when the rank did not
						// change.
						target.Owner.onCardOrderChanged (target);
					}
				}
			}
		}
			
		protected override void onPointerDownImpl (PointerEventData eventData)
		{
			timePointerDown = Time.time;
			target.Dragging = true;
			target.Owner.onCardStartDrag (target);
			dragOffset = target.transform.position - getInputScreenPos ();
		}

		protected override void onPointerUpImpl (PointerEventData eventData)
		{
			CSDebugLog ("CSSelected::onPointerUpImpl " + (Time.time - timePointerDown).ToString());
			// Tests the card's own position, not the pointer, so a card already snapped to the
			// play zone is played on release.
			if (target.Owner.Placer.getDistanceFromPlayZone (target.transform.position) < snapDistance && (target.NotifierState == CardNotifierState.HIGHLIGHTED || target.NotifierState == CardNotifierState.PLAYABLE_FORCED)) {
					target.Dragging = false;
					target.Owner.onCardStopDrag (target);
					target.Owner.OnCardPlay (target);
					return;
			}
			// on force un onTap si la carte n'a pas bougée
			if (Time.time - timePointerDown > MAX_CLICK_DURATION) {
				// A press held past the click limit is handled as a drop.
				onDropImpl ();
			} else {
				onPointerClickImpl (eventData);
			}
		}

		protected override void onPointerClickImpl (PointerEventData eventData)
		{
			CSDebugLog ("CSSelected::onPointerClickImpl distance=" + target.Owner.Placer.getDistanceFromSelectZone (target.transform.position).ToString ());
			target.Dragging = false;
			target.Owner.onCardStopDrag (target);
			// A release near the select zone deselects; anywhere else the card animates back to
			// the selected spot and is raised on top.
			if (target.Owner.Placer.getDistanceFromSelectZone (target.transform.position) < snapDistance) {
				// je deselectionne
				target.Owner.onDeselectCard (target);
			} else {
				Vector3 newPos, newScale;
				Quaternion newRot;
				target.Owner.Placer.getCardSelectedPosition (out newPos, out newScale, out newRot);
				target.setDestination (newPos, newScale, newRot, true);
				target.Owner.replaceSiblingIndexWithOnTop (target);
			}
			target.setTransparent (false);
			target.Owner.hidePhantomCard ();
		}

		protected override void onDropImpl ()
		{
			CSDebugLog ("CSSelected::onDropImpl distance=" + target.Owner.Placer.getDistanceFromSelectZone (target.transform.position).ToString ());
			target.Dragging = false;
			target.Owner.onCardStopDrag (target);
			if (target.Owner.Placer.getDistanceFromPlayZone (target.transform.position) < snapDistance && (target.NotifierState == CardNotifierState.HIGHLIGHTED || target.NotifierState == CardNotifierState.PLAYABLE_FORCED)) {
				// je joue la carte
				target.Owner.OnCardPlay (target);
			} else {
				target.Owner.onDeselectCard (target);
			}
		}
	}
}
