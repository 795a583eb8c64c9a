/*
 * State of a card offered in a draw choice: hover enter and exit go to the owner, and a click asks
 * the owner to choose it for the draw.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace CardsAnim
{
	public class CSWaitForDrawChoose : CardState
	{
		public CSWaitForDrawChoose (CardView c) : base (c)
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
			target.Owner.onCardChooseForDraw (target);
		}
	}
}
