/*
 * Inactive card state: the card is tinted gray on entry and its color is restored on exit, and no
 * pointer hooks are overridden.
 */
using UnityEngine;
using DG.Tweening;

namespace CardsAnim
{
	/// <summary>
	/// disable all pointer events interractions
	/// </summary>
	public class CSInactive : CardState
	{
		public CSInactive (CardView c) : base (c)
		{
		}

		protected override void onEnterStateImpl ()
		{
			target.changeColor (Color.gray);
		}

		protected override void onExitStateImpl ()
		{
			target.restoreColor ();
		}
	}
}
