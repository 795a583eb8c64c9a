/*
 * State for a card picked during a draw choice: hover enter and exit go to the owner, and a click
 * asks the owner to unchoose it for the draw.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace CardsAnim
{
	public class CSChosenForDraw : CardState
	{

		public CSChosenForDraw (CardView c) : base (c)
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
			target.Owner.onCardUnchooseForDraw (target);
		}
	}
}
