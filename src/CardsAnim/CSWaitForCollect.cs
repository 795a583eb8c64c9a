/*
 * State of a card waiting to be collected: hover enter and exit are forwarded to the owner, and a
 * click asks the owner to collect the card.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace CardsAnim
{
	public class CSWaitForCollect : CardState
	{
		public CSWaitForCollect (CardView c) : base (c)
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
			target.Owner.onCollectCard (target);
		}
	}
}
