/*
 * Discard-choice waiting state: hover enter and exit are forwarded to the owner, and a click
 * reports the card to the owner as the one chosen for discard.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace CardsAnim
{
	/// <summary>
	/// defausse carte état attente qu'une carte soit designée pour défausser
	/// </summary>
	public class CSWaitForDiscardChoose : CardState
	{

		public CSWaitForDiscardChoose (CardView c) : base (c)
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

		protected override void onPointerClickImpl (PointerEventData eventData)
		{
			target.Owner.onCardChoosenForDiscard (target);
		}
	}
}
