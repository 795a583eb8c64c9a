/*
 * Drives one card's on-screen behaviour inside a hand. Pointer and drag events from Unity's event
 * system go to the current CardState object, but only while the owning hand is interactable. Moves
 * are DOTween sequences that tween position, scale and rotation together. Each move holds a
 * one-shot callback that runs when the move ends or is cut short by a new one. Flipping toggles
 * the face flag at once and starts a coroutine that reorders the front face once the card's
 * rotation passes 90 degrees. A highlight image and a gray filter show playability, with a looping
 * alpha tween for highlighted states.
 */
using System.Collections;
using DG.Tweening;
using SGSEngine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace CardsAnim
{
	/// <summary>
	/// represent the Graphical interactions of a card in a CardsHand.
	/// </summary>
	public class CardView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IDragHandler, ITooltipContentProvider
	{
		
		
		#region association

		/// <summary>
		/// Current owner of this virtual card 
		/// </summary>
		CardsHand owner;

		/// <summary>
		/// Gives the full type name of the current state, or the text "null" when there is none.
		/// </summary>
		public string stateString
		{
			get
			{
				if ( currentState == null )
				{
					return "null";
				}

				return currentState.GetType()
								   .ToString();
			}
		}

		
		/// <summary>
		/// current state of the card ( IDLE , DRAGGED )
		/// </summary>
		CardState currentState;


		#endregion
		
		#region graphic resources

		
		/// <summary>
		/// Display the card back face.
		/// </summary>
		[SerializeField ] RawImage cardBack;

		/// <summary>
		/// Display the card front face.
		/// </summary>
		[SerializeField ] GameObject cardFront;
		
		/// <summary>
		/// Used to highlight the card , depending on the playability state
		/// </summary>
		[SerializeField ] RawImage highlightRenderer;

		/// <summary>
		/// Used to display a gray filter over the highlightRenderer
		/// </summary>
		[SerializeField ] GameObject grayFilter;
		
		/// <summary>
		/// Used to hide the whole card renderer ( both front and back face )
		/// </summary>
		[ SerializeField ] CanvasGroup canvasGroup;

		/// <summary>
		/// hovered card, made opaque again when this card is destroyed
		/// </summary>
		public CardView hoveredCard;
		
		/// <summary>
		/// The running movement sequence; set to null when a move completes or is stopped.
		/// </summary>
		Sequence    myTweener;
		/// <summary>
		/// Looping highlight pulse; setNotifier and clearNotifier kill it before changing the
		/// highlight color, so two tweens never write the color at once.
		/// </summary>
		Tweener     highlightTweener;

		/// <summary>
		/// Caller's callback for moveAndDestroy, run by fadeOut when the card reaches its
		/// destination.
		/// </summary>
		TweenCallback moveAndDestroyCallback;
		/// <summary>
		/// One-shot callback for the current move, run and cleared by onMotionComplete.
		/// </summary>
		TweenCallback endMotionCallback;
		
		
		
		/// <summary>
		/// Highlight colors, depending on the notifier state
		/// </summary>
		public static readonly Color defaultNotifierColor = new Color(1, 1, 1, 0);
		public static readonly Color playableNotifierColor = new Color(0, 1, 0, 1);
		public static readonly Color playableForcedNotifierColor = new Color(0.55f, 0.10f, 0.95f, 1);
		/// <summary>
		/// Forbidden and default use fully transparent white, so the highlight disappears and the
		/// gray filter alone marks a forbidden card.
		/// </summary>
		static readonly Color forbiddenNotifierColor = new Color(1, 1, 1, 0);
		
		
		#endregion

		#region variables

		/// <summary>
		/// Only read and written through the Dragging property; nothing in this class sets it.
		/// </summary>
		bool dragging;

		/// <summary>
		/// Dictate if the cards show its back face
		/// </summary>
		bool isCardBackFace;
		/// <summary>
		/// Reports the new face as soon as flip is called, even though the visible swap waits for
		/// the rotation to pass 90 degrees.
		/// </summary>
		public bool IsCardBackFace => isCardBackFace;


		/// <summary>
		/// During the relocation, used to compute the flipping process ( the animation needs to occur no matter the card init value 
		/// </summary>
		bool mustSwapFaces;
		
		/// <summary>
		/// Target used by gotoBaseSmooth; scale starts at one, and the setDestination overload
		/// without a scale keeps whatever scale was stored last.
		/// </summary>
		Vector3    destinationPos = Vector3.zero;
		Vector3    destinationScale = Vector3.one;
		Quaternion destinationRotation = Quaternion.identity;
		/// <summary>
		/// Read and reset by the next gotoSmooth, which then flips the card once.
		/// </summary>
		public bool flipOnNextMove;

		/// <summary>
		/// Starts as transparent white; init replaces it with the renderer's own color, which
		/// restoreHighlightColor returns to.
		/// </summary>
		Color highlightBaseColor = new Color(1,1,1,0);
		CardNotifierState notifierState;
		#endregion

		public Vector3 DestinationPosition
		{
			get => destinationPos;
			set => destinationPos = value;
		}
		public bool Dragging
		{
			get => dragging;
			set => dragging = value;
		}
		/// <summary>
		/// Setting a state of the same class as the current one does nothing: no exit or enter
		/// runs, and the old instance stays. Otherwise the old state exits, the new one is stored
		/// and then entered. Null exits the old state and leaves the card with none.
		/// </summary>
		public CardState CurrentState
		{
			get => currentState;
			set
			{
				if ( currentState != null )
				{
					// replaying same state
					if ( value != null && currentState.GetType() == value.GetType() )
					{
						return;
					}
					
					currentState.onExitState();
				}
				
				currentState = value;

				if ( currentState != null )
				{
					currentState.onEnterState();
				}

			}
		}

		public CardsHand Owner
		{
			get => owner;
			set => owner = value;
		}

		/// <summary>
		/// Needs an owner; reading it while owner is null throws.
		/// </summary>
		public CardPlacer Placer
		{
			get => owner.Placer;
		}

		public CardNotifierState NotifierState
		{
			get => notifierState;
		}

		/// <summary>
		/// The cast requires the card's transform to be a RectTransform, i.e. a UI element.
		/// </summary>
		public RectTransform Rect => ( RectTransform ) transform;

		/// <summary>
		/// Logs an error for each missing serialized reference, captures the highlight's editor
		/// color as its base, then resets the notifier to DEFAULT.
		/// </summary>
		public void init( )
		{
			if ( grayFilter == null )
			{
				Debugger.LogError("Please, defines frontRenderer in CardPrefab");
			}
			else
			{
				grayFilter.SetActive(false);
			}

			if ( cardFront == null )
			{
				Debugger.LogError("Please, defines frontRenderer in CardPrefab");
			}

			
			if ( highlightRenderer == null )
			{
				Debugger.LogError("Please, defines highlightRenderer in CardPrefab");
				
			}
			else
			{
				highlightBaseColor = highlightRenderer.color;
			}
			
			clearNotifier();
		}
		
		/// <summary>
		/// Runs once per frame until the rotation reaches the side that matches isCardBackFace,
		/// then reorders the front face and stops.
		/// </summary>
		IEnumerator swapFacesCo( )
		{
			while ( true )
			{
				// normalize angle
				float rotY = transform.eulerAngles.y % 360;
				
				// Brings the angle into the range -180 to 180, e.g. 300 becomes -60.
				if ( rotY > 180 )
				{
					rotY -= 360;
				}
				
				if ( rotY < -180 )
				{
					rotY += 360;
				}
				
				// A cleared flag ends the coroutine without touching the faces.
				if ( mustSwapFaces == false )
				{
					break;
				}
				
				// The back should show when the card is turned more than 90 degrees either way;
				// the front should show when it is within 90 degrees.
				if ( ( isCardBackFace && ( rotY > 90 || rotY < -90 ) ) || ( isCardBackFace == false && rotY < 90 && rotY > -90 ) )
				{
					mustSwapFaces = false;

					// set the card front active face			
					if ( isCardBackFace )
					{
						// Later siblings draw over earlier ones in Unity UI, so index 1 puts the
						// front behind the sibling at index 2 and index 2 brings it above.
						cardFront.transform.SetSiblingIndex(1);
					}
					else
					{
						cardFront.transform.SetSiblingIndex(2);
					}

					break;
				}
				
				// Waits a frame so the separate rotation tween can advance.
				yield return null;
			}
		}
		
		// -----------------  Graphical action triggered by the player interaction -----------------

		public void OnPointerEnter( PointerEventData eventData )
		{
			// Each pointer handler drops the event when there is no state, no owner, or the hand
			// is not interactable.
			if (currentState == null || owner == null || !owner.isInteractable) return;

			currentState.onPointerEnter(eventData);
		}

		public void OnPointerExit( PointerEventData eventData )
		{
			if (currentState == null || owner == null || !owner.isInteractable) return;

			currentState.onPointerExit(eventData);
		}

		public void OnPointerUp( PointerEventData eventData )
		{
			if (currentState == null || owner == null || !owner.isInteractable) return;

			currentState.onPointerUp(eventData);
		}

		public void OnPointerDown( PointerEventData eventData )
		{
			if (currentState == null || owner == null || !owner.isInteractable) return;

			currentState.onPointerDown(eventData);
		}

		public void OnPointerClick( PointerEventData eventData )
		{
			if (currentState == null || owner == null || !owner.isInteractable) return;

			currentState.onPointerClick(eventData);
		}

		public void OnDrag( PointerEventData eventData )
		{
			if (currentState == null || owner == null || !owner.isInteractable) return;

			// Each drag event is passed to the state's update.
			currentState.update(eventData);
		}

		/// <summary>
		/// Unlike the pointer handlers, this has no guard and needs a current state.
		/// </summary>
		public void onDrop( )
		{
			currentState.onDrop();
		}

		// -----------------  Card rendering -----------------

		public void setBack( Texture2D _texture )
		{
			if (cardBack != null)
			{
				cardBack.texture = _texture;
			}
		}

		public void enableBack()
		{
			cardBack?.gameObject.SetActive(true);
		}

		public void disableBack()
		{
			cardBack?.gameObject.SetActive(false);
		}

		public Texture2D backTexture
		{
			get
			{
				if (cardBack != null)
				{
					return ((Texture2D)cardBack.texture);
				}

				return null;
			}
		}
		
		/// <summary>
		/// display the card notifier ( playable or forbiddenn notifier)
		/// </summary>
		/// <param name="newState"></param>
		public void setNotifier( CardNotifierState newState )
		{
			// The new state is stored before the visuals change, so NotifierState reflects it even
			// if a reference below is missing.
			notifierState = newState;
			
			if (UnityUtil.IsActiveAndPlaying(highlightTweener))
			{
				highlightTweener.Kill();
				highlightTweener = null;
			}
			
			if ( notifierState == CardNotifierState.FORBIDDEN )
			{
				changeHiglightColor(forbiddenNotifierColor);
				grayFilter.SetActive(true);
			}
			else
			{
				grayFilter.SetActive(false);

				if ( notifierState == CardNotifierState.HIGHLIGHTED )
				{
					changeHiglightColor(playableNotifierColor);
					
					// Same hue with alpha 0; the yoyo tween fades between full and zero alpha
					// every 0.65 s, forever, since -1 loops means infinite.
					Color same = new Color(playableNotifierColor.r,playableNotifierColor.g,playableNotifierColor.b,0);
					highlightTweener = DOTween.To(() => highlightRenderer.color, c => highlightRenderer.color = c, same, .65f).SetLoops(-1, LoopType.Yoyo);
				}
				else if ( notifierState == CardNotifierState.PLAYABLE_FORCED )
				{
					changeHiglightColor(playableForcedNotifierColor);
					
					Color same = new Color(playableForcedNotifierColor.r,playableForcedNotifierColor.g,playableForcedNotifierColor.b,0);
					highlightTweener = DOTween.To(() => highlightRenderer.color, c => highlightRenderer.color = c, same, .65f).SetLoops(-1, LoopType.Yoyo);
				}
				else
				{
					changeHiglightColor(defaultNotifierColor);
				}
			}
		}

		/// <summary>
		/// hide the gray filter. 
		/// </summary>
		public void clearNotifier( )
		{
			// Resets to DEFAULT, stops any pulse, restores the base highlight color and hides the
			// gray filter.
			notifierState = CardNotifierState.DEFAULT;
			
			if (UnityUtil.IsActiveAndPlaying(highlightTweener))
			{
				highlightTweener.Kill();
				highlightTweener = null;
			}
			
			restoreHighlightColor();
			grayFilter.SetActive(false);
		}

		public void setOrder( int _order )
		{
			// The sibling index sets draw order among the hand's cards; a higher index draws on
			// top.
			Rect.SetSiblingIndex(_order);
		}

		public void setTransparent( bool transparent )
		{
			if (canvasGroup != null)
			{
				canvasGroup.alpha = transparent ? 0f : 1f;
			}
		}
		
		public void setAlpha( float alpha )
		{
			if (canvasGroup != null)
			{
				// Out-of-range values are clamped, e.g. 1.4 becomes 1 and -0.2 becomes 0.
				alpha = Mathf.Clamp01(alpha);
				canvasGroup.alpha = alpha;
			}
		}

		public void blockRaycast( bool block )
		{
			if (canvasGroup != null)
			{
				// With false the card stops receiving pointer events, so they reach whatever lies
				// under it.
				canvasGroup.blocksRaycasts = block;
			}
		}
		
		
		public void changeColor( Color _newColor )
		{
			
		}

		public void restoreColor( )
		{
			
		}

		/// <summary>
		/// change the highlight color
		/// </summary>
		/// <param name="_newColor"></param>
		public void changeHiglightColor( Color _newColor )
		{
			if (highlightRenderer == null)
			{
				return;
			}
			
			highlightRenderer.color = _newColor;
		}

		/// <summary>
		/// restore the highlight color
		/// </summary>
		public void restoreHighlightColor( )
		{
			if (highlightRenderer == null)
			{
				return;
			}

			highlightRenderer.color = highlightBaseColor;
		}

		// -----------------  Transition -----------------

		public void stopMotion( )
		{
			// DOTween's Kill does not fire OnComplete, so onMotionComplete is called here by hand.
			// A move cut short by a new one still runs its pending callback.
			if (UnityUtil.IsActiveAndPlaying(myTweener))
			{
				myTweener.Kill();
				myTweener = null;
				
				onMotionComplete();
			}
		}

		/// <summary>
		/// Uses the owner's timeTransition as the duration; with no owner nothing moves.
		/// </summary>
		public void gotoSmooth( Vector3 newPos, Vector3 newScale, Quaternion newRot, TweenCallback callback = null )
		{
			if (Owner != null)
			{
				gotoSmooth(newPos, newScale, newRot, Owner.paramEffect.timeTransition, callback);
			}
		}

		/// <summary>
		/// The delay parameter is used as the duration of all three tweens. stopMotion runs before
		/// the new callback is stored, so the previous move's callback fires, not this one.
		/// </summary>
		public void gotoSmooth( Vector3 newPos, Vector3 newScale, Quaternion newRot, float delay, TweenCallback callback = null )
		{
			stopMotion();
			
			// detect flip
			if ( flipOnNextMove )
			{
				flipOnNextMove = false;
				flip();
			}

			endMotionCallback = callback;

			myTweener = DOTween.Sequence();

			// Joined tweens all start together at the sequence start, so position, scale and
			// rotation finish at the same time.
			myTweener.Join(DOTween
						   .To(() => transform.position, x => transform.position = x, newPos, delay));

			myTweener.Join(DOTween
						   .To(() => transform.localScale, x => transform.localScale = x, newScale, delay));

			myTweener.Join(transform.DORotateQuaternion(newRot, delay));

			myTweener.OnComplete(onMotionComplete);
		}

		public void onMotionComplete( )
		{
			if (endMotionCallback != null)
			{
				// The field is cleared before the call, so a callback stored while this one runs
				// (for example by starting another move) is not erased here.
				TweenCallback callback = endMotionCallback;
				endMotionCallback = null;
				callback();
			}

			myTweener = null;
		}

		public void gotoBaseSmooth( TweenCallback callback = null )
		{
			gotoSmooth(destinationPos, destinationScale, destinationRotation, callback);
		}

		public void gotoBaseSmooth( float delay, TweenCallback callback = null )
		{
			gotoSmooth(destinationPos, destinationScale, destinationRotation, delay, callback);
		}

		/// <summary>
		/// Shakes the scale for 1 s, with strength 0.2, vibrato 10 and randomness 90. The shake is
		/// not held in myTweener, so stopMotion does not stop it.
		/// </summary>
		public void shake( TweenCallback callback = null )
		{
			stopMotion();

			endMotionCallback = callback;

			Tweener trans = transform
							.DOShakeScale(1f, 0.2f, 10, 90);
			
			if (callback != null)
			{
				trans.OnComplete(callback);
			}
		}
		
		/// <summary>
		/// stopMotion has already run the previous callback; clearing it again leaves no callback
		/// for the punch.
		/// </summary>
		public void punch( Vector3 dir )
		{
			stopMotion();
			endMotionCallback = null;

			if (owner != null)
			{
				// punchForce both scales the direction and sets the vibrato count; the punch lasts
				// 0.5 s with elasticity 0.5.
				transform.DOPunchPosition(dir * Owner.paramEffect.punchForce, .5f, Owner.paramEffect.punchForce, .5f);
			}
		}

		/// <summary>
		/// Only the face flag changes here; the actual turn comes from a rotation tween, which
		/// swapFacesCo watches.
		/// </summary>
		public void flip( )
		{
			isCardBackFace = !isCardBackFace;
			mustSwapFaces = true;
			
			StopCoroutine(swapFacesCo());
			StartCoroutine(swapFacesCo());
		}

		public void disappear( bool destroyObject )
		{
			// Shrinks to zero scale in place over 1 s.
			gotoSmooth(transform.position, Vector3.zero, transform.localRotation, 1f, null);

			if (destroyObject)
			{
				// Invoke calls autodestroy by name after the same 1 s, so the method name must
				// stay as written.
				Invoke("autodestroy", 1f);
			}
		}

		void autodestroy( )
		{
			Destroy(gameObject);
		}

		// -----------------  Direct move -----------------
		public void setTranform( Vector3 _pos, Vector3 _scale, Quaternion _rot )
		{
			// Sets the values instantly; a sequence still running from gotoSmooth keeps tweening
			// and overrides them.
			Rect.position = _pos;
			Rect.localScale = _scale;
			Rect.localRotation = _rot;
		}

		public void setDestination( Vector3 _pos, Quaternion _rot, bool initiateMove, TweenCallback callback = null )
		{
			destinationPos = _pos;
			destinationRotation = _rot;

			if (initiateMove)
			{
				gotoBaseSmooth(callback);
			}
		}

		public void setDestination( Vector3 _pos, Vector3 _scale, Quaternion _rot, bool initiateMove, TweenCallback callback = null )
		{
			destinationPos = _pos;
			destinationScale = _scale;
			destinationRotation = _rot;

			if (initiateMove)
			{
				gotoBaseSmooth(callback);
			}
		}

		/// <summary>
		/// fadeOut becomes the move's end callback, and the back face is hidden at once so the
		/// front shows during the move.
		/// </summary>
		public void moveAndDestroy( Vector3 _pos, Vector3 _scale, Quaternion _rot, TweenCallback callback = null )
		{
			setDestination(_pos, _scale, _rot, true, fadeOut);
			cardBack.gameObject.SetActive(false);

			moveAndDestroyCallback = callback;
		}

		void fadeOut( )
		{
			// Fades the whole card over 0.5 s, then destroys it; the caller's callback runs right
			// away, when the fade starts.
			canvasGroup.DOFade(0, .5f).OnComplete(destroy);

			if (moveAndDestroyCallback != null)
			{
				moveAndDestroyCallback();
			}
		}
		
		public void destroy( )
		{
			// Restores the opacity of the card this one hovered before the object goes away.
			if (hoveredCard != null)
			{
				hoveredCard.setTransparent(false);
			}
			Destroy(gameObject);
		}

		public override string ToString( )
		{
			return $"[CardView: Name={gameObject.name}]";
		}

		public string GetTooltipText( GameObject o )
		{
			if (owner == null)
			{
				return null;
			}
			
			// The type must be exactly CSNormalHoverable; a subclass does not match.
			if ( owner.isHidden && currentState.GetType() == typeof(CSNormalHoverable) )
			{
				return ("Tooltip_CardsHand_ClickToUnfold");
			}

			return null;
		}

		/// <summary>
		/// Always returns null, so this card never has an advanced tooltip.
		/// </summary>
		public string GetAdvancedTooltipText( GameObject o )
		{
			return null;
		}
	}
}
