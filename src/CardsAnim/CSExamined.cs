/*
 * Idle state of a card in the examined view: hover enter and exit are forwarded to the owner, and
 * pressing the card asks the owner to start dragging it.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace CardsAnim
{
	public class CSExamined : CardState
	{
		public CSExamined (CardView c) : base (c)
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

		protected override void onPointerDownImpl (PointerEventData eventData)
		{
			target.Owner.onDragExaminedCard (target);
		}
	}
}
