/*
 * State for a card already picked for discard: hover enter and exit are forwarded to the owner,
 * and a click asks the owner to unchoose it.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace CardsAnim
{
	public class CSChosenForDiscard : CardState
	{

		public CSChosenForDiscard (CardView c) : base (c)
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
			target.Owner.onCardUnchooseForDiscard (target);
		}
	}
}
