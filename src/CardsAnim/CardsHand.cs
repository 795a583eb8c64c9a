using System;
using System.Collections.Generic;
using UnityEngine;

namespace CardsAnim
{
	/// <summary>
	/// A hand of CardViews and the Owner of each: it lays them out through its CardPlacer, answers
	/// their states and puts them into the states of its mode. Each mode (play, choose for draw,
	/// choose for discard, examine, choose an order, collect) is entered through a call that takes
	/// the cards to show and a callback with the player's choice.
	/// </summary>
	public class CardsHand : MonoBehaviour
	{
		/// <summary>
		/// How the cards move.
		/// </summary>
		[Serializable]
		public class EffectParams
		{
			/// <summary>
			/// Seconds a card takes to reach its destination.
			/// </summary>
			public float timeTransition = .3f;

			/// <summary>
			/// Pixels a punch pushes a card along its direction; also the punch's vibrato.
			/// </summary>
			public int punchForce = 20;
		}

		[SerializeField] CardPlacer placer;

		/// <summary>
		/// Model of the hand's cards.
		/// </summary>
		[SerializeField] CardView cardPrefab;

		/// <summary>
		/// Layer above the hand where the phantom card is made.
		/// </summary>
		[SerializeField] RectTransform phantomLayer;

		public EffectParams paramEffect = new EffectParams();

		/// <summary>
		/// Whether a dragged card may change places with the cards it passes over.
		/// </summary>
		public bool reorderable = true;

		/// <summary>
		/// Whether hovering a folded hand unfolds it, as a click does.
		/// </summary>
		public bool hoverToUnhide = false;

		/// <summary>
		/// On touch, whether a finger leaving a card through its top selects it.
		/// </summary>
		public bool mobileDragUpToSelect = true;

		/// <summary>
		/// The cards drop every pointer event while false.
		/// </summary>
		public bool isInteractable = true;

		/// <summary>
		/// Whether the hand is folded.
		/// </summary>
		public bool isHidden;

		/// <summary>
		/// Card under the pointer while reorderable, for a dragged card to take its place.
		/// </summary>
		public CardView hoveredCardReorder;

		/// <summary>
		/// Gets the played card; play sets it.
		/// </summary>
		public Action<CardView> onPlayCard;

		/// <summary>
		/// The cards shown, by rank.
		/// </summary>
		List<CardView> cards = new List<CardView>();

		/// <summary>
		/// Cards chosen in a choosing mode, in the order of the choice.
		/// </summary>
		readonly List<CardView> chosen = new List<CardView>();
		int chooseCount;
		Action<List<CardView>> onChosen;
		Action<CardView> onCollect;

		CardView draggedCard;
		CardView phantomCard;

		public CardPlacer Placer => placer;

		public bool IsHidden => isHidden;

		// -----------------  Cards and modes -----------------

		/// <summary>
		/// A new card view from the prefab, shown at the end of the hand, inactive until a mode
		/// lists it.
		/// </summary>
		public CardView createCard( string name )
		{
			CardView card = Instantiate(cardPrefab, transform);
			card.name = name;
			card.Owner = this;
			card.init();
			card.CurrentState = new CSInactive(card);
			cards.Add(card);
			updateLayout();
			return card;
		}

		/// <summary>
		/// The card leaves the cards shown, which close up; the caller does what it wants with
		/// the view (moveAndDestroy, disappear...).
		/// </summary>
		public void removeCard( CardView card )
		{
			cards.Remove(card);
			chosen.Remove(card);
			updateLayout();
		}

		/// <summary>
		/// Play mode: the cards can be hovered, selected, dragged and played. onPlay gets the
		/// played card.
		/// </summary>
		public void play( List<CardView> views, Action<CardView> onPlay )
		{
			onPlayCard = onPlay;
			show(views, c => new CSNormalHoverable(c));
		}

		/// <summary>
		/// The player clicks count cards to draw; callback gets them once the last is chosen.
		/// </summary>
		public void chooseForDraw( List<CardView> views, int count, Action<List<CardView>> callback )
		{
			choose(views, count, callback, c => new CSWaitForDrawChoose(c));
		}

		/// <summary>
		/// The player clicks count cards to discard; callback gets them once the last is chosen.
		/// </summary>
		public void chooseForDiscard( List<CardView> views, int count, Action<List<CardView>> callback )
		{
			choose(views, count, callback, c => new CSWaitForDiscardChoose(c));
		}

		/// <summary>
		/// The player clicks the cards in the order wanted; callback gets that order once every
		/// card is chosen.
		/// </summary>
		public void chooseOrder( List<CardView> views, Action<List<CardView>> callback )
		{
			choose(views, views.Count, callback, c => new CSExaminedWaitForReorder(c));
		}

		/// <summary>
		/// The player examines the cards and drags them into another order; callback gets the
		/// order after each drop.
		/// </summary>
		public void examine( List<CardView> views, Action<List<CardView>> callback )
		{
			choose(views, 0, callback, c => new CSExamined(c));
		}

		/// <summary>
		/// The player clicks the cards to collect; callback gets each one as it is collected.
		/// </summary>
		public void collect( List<CardView> views, Action<CardView> callback )
		{
			onCollect = callback;
			choose(views, 0, null, c => new CSWaitForCollect(c));
		}

		/// <summary>
		/// Folds the hand; a selected card goes back first.
		/// </summary>
		public void hideHand( )
		{
			CardView selected = cards.Find(c => c.CurrentState is CSSelected);
			if (selected != null)
			{
				onDeselectCard(selected);
			}

			isHidden = true;
			updateLayout();
		}

		/// <summary>
		/// Shows these cards, and only these, in this order, each in the state the mode gives it;
		/// the other cards of the hand are hidden.
		/// </summary>
		void show( List<CardView> views, Func<CardView, CardState> state )
		{
			hidePhantomCard();
			chosen.Clear();

			foreach (CardView card in cards)
			{
				card.gameObject.SetActive(views.Contains(card));
			}

			cards = new List<CardView>(views);
			foreach (CardView card in cards)
			{
				card.gameObject.SetActive(true);
				card.CurrentState = state(card);
			}

			updateLayout();
		}

		/// <summary>
		/// The choosing modes unfold the hand, so that the player sees the choice; count chosen
		/// cards end the mode (never for examine and collect, which choose none).
		/// </summary>
		void choose( List<CardView> views, int count, Action<List<CardView>> callback, Func<CardView, CardState> state )
		{
			isHidden = false;
			show(views, state);
			chooseCount = count;
			onChosen = callback;
		}

		// -----------------  Layout -----------------

		/// <summary>
		/// Sends each card to its slot and its rank in the sibling order.
		/// </summary>
		void updateLayout( )
		{
			for (int i = 0; i < cards.Count; i++)
			{
				place(cards[i], i);
			}
		}

		/// <summary>
		/// A chosen card's slot is raised.
		/// </summary>
		void place( CardView card, int rank )
		{
			Vector3 pos, scale;
			Quaternion rot;

			if (chosen.Contains(card))
			{
				placer.getCardRaisedPosition(rank, cards.Count, out pos, out scale, out rot);
			}
			else
			{
				placer.getCardPosition(rank, cards.Count, isHidden, out pos, out scale, out rot);
			}

			card.setDestination(pos, scale, facing(card, rot), true);
			card.setOrder(rank);
		}

		/// <summary>
		/// A card showing its back, or about to once it flips on its next move, is turned over
		/// (its face swaps as it passes edge-on).
		/// </summary>
		static Quaternion facing( CardView card, Quaternion rot )
		{
			if (card.IsCardBackFace != card.flipOnNextMove)
			{
				return rot * Quaternion.Euler(0, 180, 0);
			}

			return rot;
		}

		public int getRank( CardView card )
		{
			return cards.IndexOf(card);
		}

		/// <summary>
		/// The others close up behind the card's old rank and open before its new one.
		/// </summary>
		public void setRank( CardView card, int rank )
		{
			cards.Remove(card);
			cards.Insert(Mathf.Clamp(rank, 0, cards.Count), card);
		}

		/// <summary>
		/// The card moved among the others: they go to their new slots, it stays on top.
		/// </summary>
		public void onCardOrderChanged( CardView card )
		{
			onCardOrderChanged<CardState>(card);
		}

		/// <summary>
		/// The card moved among the cards in state T: they go to their new slots, it stays on top.
		/// </summary>
		public void onCardOrderChanged<T>( CardView card ) where T : CardState
		{
			for (int i = 0; i < cards.Count; i++)
			{
				if (cards[i] != card && cards[i].CurrentState is T)
				{
					place(cards[i], i);
				}
			}

			replaceSiblingIndexWithOnTop(card);
		}

		public void replaceSiblingIndexWithOnTop( CardView card )
		{
			card.Rect.SetAsLastSibling();
		}

		// -----------------  Phantom card -----------------

		/// <summary>
		/// The phantom card shows the dragged card in the layer above the hand, at the place
		/// given, while the card itself is transparent. It is made on its first move.
		/// </summary>
		public void movePhantomCard( Vector3 pos, Vector3 scale, Quaternion rot )
		{
			if (phantomCard == null)
			{
				phantomCard = Instantiate(draggedCard, phantomLayer);
				phantomCard.hoveredCard = draggedCard;
				phantomCard.blockRaycast(false);
				draggedCard.setTransparent(true);
			}

			phantomCard.setTranform(pos, scale, rot);
		}

		/// <summary>
		/// Moves the phantom card, keeping its rotation.
		/// </summary>
		public void movePhantomCard( Vector3 pos, Vector3 scale )
		{
			movePhantomCard(pos, scale, phantomCard != null ? phantomCard.Rect.localRotation : draggedCard.Rect.localRotation);
		}

		/// <summary>
		/// Destroying the phantom makes its card opaque again.
		/// </summary>
		public void hidePhantomCard( )
		{
			if (phantomCard != null)
			{
				phantomCard.destroy();
				phantomCard = null;
			}
		}

		// -----------------  Calls from the card states -----------------

		/// <summary>
		/// Unfolds the hand, the card under the pointer hovered.
		/// </summary>
		public void onShowHand( CardView card )
		{
			isHidden = false;
			updateLayout();
			onCardMouseEnter(card);
		}

		/// <summary>
		/// The hovered card stands raised on top.
		/// </summary>
		public void onCardMouseEnter( CardView card )
		{
			if (!isHoverable(card))
			{
				return;
			}

			Vector3 pos, scale;
			Quaternion rot;
			placer.getCardRaisedPosition(getRank(card), cards.Count, out pos, out scale, out rot);
			card.gotoSmooth(pos, scale, facing(card, rot));
			replaceSiblingIndexWithOnTop(card);
		}

		public void onCardMouseExit( CardView card )
		{
			if (!isHoverable(card))
			{
				return;
			}

			card.gotoBaseSmooth();
			card.setOrder(getRank(card));
		}

		/// <summary>
		/// The selected card keeps its place, and so do the cards that a dragged card passes over,
		/// which stay under it.
		/// </summary>
		bool isHoverable( CardView card )
		{
			return draggedCard == null && !( card.CurrentState is CSSelected );
		}

		/// <summary>
		/// The card is selected, on top; the others wait, inactive.
		/// </summary>
		public void onSelectCard( CardView card )
		{
			foreach (CardView other in cards)
			{
				if (other != card)
				{
					other.CurrentState = new CSInactive(other);
				}
			}

			replaceSiblingIndexWithOnTop(card);
			card.CurrentState = new CSSelected(card);
		}

		/// <summary>
		/// On touch, a card selected by dragging it up is dragged at once.
		/// </summary>
		public void onSelectCardDraggingUp( CardView card )
		{
			card.Dragging = true;
			onSelectCard(card);
		}

		/// <summary>
		/// Every card can be selected again, back in its slot.
		/// </summary>
		public void onDeselectCard( CardView card )
		{
			hidePhantomCard();
			foreach (CardView c in cards)
			{
				c.CurrentState = new CSNormalHoverable(c);
			}

			updateLayout();
		}

		/// <summary>
		/// The card leaves the hand, the others can be selected again, then onPlayCard gets it.
		/// </summary>
		public void OnCardPlay( CardView card )
		{
			hidePhantomCard();
			card.CurrentState = new CSInactive(card);
			removeCard(card);
			foreach (CardView c in cards)
			{
				c.CurrentState = new CSNormalHoverable(c);
			}

			if (onPlayCard != null)
			{
				onPlayCard(card);
			}
		}

		/// <summary>
		/// The dragged card lets the pointer through, so that the cards under it are hovered.
		/// </summary>
		public void onCardStartDrag( CardView card )
		{
			draggedCard = card;
			card.blockRaycast(false);
		}

		public void onCardStopDrag( CardView card )
		{
			card.blockRaycast(true);
			if (draggedCard == card)
			{
				draggedCard = null;
			}
		}

		public void onCardChooseForDraw( CardView card )
		{
			chooseCard(card, new CSChosenForDraw(card));
		}

		public void onCardUnchooseForDraw( CardView card )
		{
			unchooseCard(card, new CSWaitForDrawChoose(card));
		}

		public void onCardChoosenForDiscard( CardView card )
		{
			chooseCard(card, new CSChosenForDiscard(card));
		}

		public void onCardUnchooseForDiscard( CardView card )
		{
			unchooseCard(card, new CSWaitForDiscardChoose(card));
		}

		public void onCardChooseForReorder( CardView card )
		{
			chooseCard(card, new CSExaminedChosenForReorder(card));
		}

		public void onCardUnchooseForReorder( CardView card )
		{
			unchooseCard(card, new CSExaminedWaitForReorder(card));
		}

		/// <summary>
		/// The pressed examined card is dragged.
		/// </summary>
		public void onDragExaminedCard( CardView card )
		{
			card.CurrentState = new CSDragged(card);
		}

		/// <summary>
		/// The dropped card takes its slot among the examined ones; onChosen gets the new order.
		/// </summary>
		public void onDropExaminedCard( CardView card )
		{
			card.CurrentState = new CSExamined(card);
			place(card, getRank(card));

			if (onChosen != null)
			{
				onChosen(new List<CardView>(cards));
			}
		}

		/// <summary>
		/// The collected card can't be collected again; onCollect gets it.
		/// </summary>
		public void onCollectCard( CardView card )
		{
			card.CurrentState = new CSInactive(card);

			if (onCollect != null)
			{
				onCollect(card);
			}
		}

		/// <summary>
		/// The chosen card is raised; once count are chosen, every card turns inactive and
		/// onChosen gets the choice.
		/// </summary>
		void chooseCard( CardView card, CardState chosenState )
		{
			chosen.Add(card);
			card.CurrentState = chosenState;
			place(card, getRank(card));

			if (chosen.Count == chooseCount)
			{
				foreach (CardView c in cards)
				{
					c.CurrentState = new CSInactive(c);
				}

				if (onChosen != null)
				{
					onChosen(new List<CardView>(chosen));
				}
			}
		}

		void unchooseCard( CardView card, CardState waitState )
		{
			chosen.Remove(card);
			card.CurrentState = waitState;
			place(card, getRank(card));
		}
	}
}
