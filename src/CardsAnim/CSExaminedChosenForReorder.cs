/*
 * State of an examined card already chosen for reordering: hover enter and exit go to the owner,
 * and a click asks the owner to unchoose it.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace CardsAnim
{
	public class CSExaminedChosenForReorder : CardState
	{

		public CSExaminedChosenForReorder (CardView c) : base (c)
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
			target.Owner.onCardUnchooseForReorder (target);
		}
	}
}
