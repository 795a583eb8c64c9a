/*
 * State of an examined card waiting to be picked for reordering: hover enter and exit go to the
 * owner, and a click asks the owner to choose it.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace CardsAnim
{
	public class CSExaminedWaitForReorder : CardState
	{

		public CSExaminedWaitForReorder (CardView c) : base (c)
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
			target.Owner.onCardChooseForReorder (target);
		}
	}
}
