/*
 * Base class of the card state machine. Each public event method is a fixed entry point that calls
 * a protected virtual hook, empty by default, which subclasses override, and the debug logger has
 * an empty body. Pointer enter and exit also keep the owner's hoveredCardReorder current while the
 * owner is reorderable, and the drag states read it in their update. The input position helpers
 * and the mobile check are shared by all states.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace CardsAnim
{
	public class CardState
	{
		public CardView target;
		/// <summary>
		/// Press length in seconds that the subclasses use to tell a tap or click from a drag or
		/// hold.
		/// </summary>
		protected const float MAX_CLICK_DURATION = 0.5f;

		public CardState (CardView c)
		{
			target = c;
		}

		protected void CSDebugLog (string msg)
		{
		}

		/**
		 * called by CardView to apply state state enter
		 */
		public void onEnterState ()
		{
			CSDebugLog ("CardState.onEnterState");
			onEnterStateImpl ();
		}

		protected virtual void onEnterStateImpl ()
		{
		}

		/**
		 * called by CardView to apply state state exit
		 */
		public void onExitState ()
		{
			CSDebugLog ("CardState.onExitState");
			onExitStateImpl ();
		}

		protected virtual void onExitStateImpl ()
		{
		}

		public void update (PointerEventData eventData)
		{
			updateImpl (eventData);
		}

		protected virtual void updateImpl (PointerEventData eventData)
		{

		}

		public void onPointerEnter (PointerEventData eventData)
		{
			CSDebugLog ("CardState.onPointerEnter");
			if (target.Owner.reorderable) {
				// Recorded before the state's own hook runs, so a card being dragged can see which
				// card is under the pointer.
				target.Owner.hoveredCardReorder = target;
			}
			onPointerEnterImpl (eventData);
		}

		protected virtual void onPointerEnterImpl (PointerEventData eventData)
		{
			
		}

		public void onPointerExit (PointerEventData eventData)
		{
			CSDebugLog ("CardState.onPointerExit");
			if (target.Owner.reorderable) {
				// Cleared on any exit, whichever card was recorded.
				target.Owner.hoveredCardReorder = null;
			}
			onPointerExitImpl (eventData);
		}

		protected virtual void onPointerExitImpl (PointerEventData eventData)
		{
			
		}

		public void onPointerDown (PointerEventData eventData)
		{
			CSDebugLog ("CardState.onPointerDown");
			onPointerDownImpl (eventData);
		}

		protected virtual void onPointerDownImpl (PointerEventData eventData)
		{

		}

		public void onPointerUp (PointerEventData eventData)
		{
			CSDebugLog ("CardState.onPointerUp");
			onPointerUpImpl (eventData);
		}

		protected virtual void onPointerUpImpl (PointerEventData eventData)
		{

		}

		public void onMouseDrag (PointerEventData eventData)
		{
			CSDebugLog ("CardState.onMouseDrag");
			onMouseDragImpl (eventData);
		}

		protected virtual void onMouseDragImpl (PointerEventData eventData)
		{

		}

		public void onPointerClick (PointerEventData eventData)
		{
			CSDebugLog ("CardState.onPointerClick");
			onPointerClickImpl (eventData);
		}

		protected virtual void onPointerClickImpl (PointerEventData eventData)
		{
			
		}

		public void onDrop()
		{
			CSDebugLog ("CardState.onDrop");
			onDropImpl ();
		}

		protected virtual void onDropImpl ()
		{
			
		}

		protected Vector3 getInputWorldPos ()
		{
			Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
			// Projects the mouse position from the main camera onto the z = 0 plane to get a world
			// point.
			Plane plane = new Plane (Vector3.back,  Vector3.zero);
			float distance;
			plane.Raycast (ray, out distance);
			return ray.GetPoint (distance);
		}

		protected Vector3 getInputScreenPos ()
		{
			return Input.mousePosition;
		}

		protected bool isMobile {
			get {
				// Only Android and iOS players count as mobile, so the editor and desktop builds
				// take the mouse branches.
				return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
			}
		}
	}
}
