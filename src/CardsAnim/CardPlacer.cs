using UnityEngine;

namespace CardsAnim
{
	/// <summary>
	/// Where the cards of a CardsHand go: the slots of the hand, fanned out around this object's
	/// position (lower and tighter when folded), the selected spot and the play zone. Positions are
	/// world positions, in pixels on the hand's screen-space canvas.
	/// </summary>
	public class CardPlacer : MonoBehaviour
	{
		/// <summary>
		/// Spot a selected card is lifted to; its scale and rotation are the card's there.
		/// </summary>
		[SerializeField] RectTransform selectZone;

		/// <summary>
		/// Spot a playable card snaps to and is played from; its scale and rotation are the card's
		/// there.
		/// </summary>
		[SerializeField] RectTransform playZone;

		/// <summary>
		/// A dragged or tapped card closer than this to a zone is on it.
		/// </summary>
		[SerializeField] float snapDistance = 75;

		/// <summary>
		/// Gap between two neighbours, narrowed so that the hand stays within maxWidth.
		/// </summary>
		[SerializeField] float cardSpacing = 110;
		[SerializeField] float maxWidth = 900;

		/// <summary>
		/// Each step from the middle of the hand turns a card by fanAngle degrees and lowers it by
		/// arcDrop times the square of the steps.
		/// </summary>
		[SerializeField] float fanAngle = 4;
		[SerializeField] float arcDrop = 4;

		/// <summary>
		/// A folded hand sits foldedDrop lower, its cards foldedSpacing apart.
		/// </summary>
		[SerializeField] float foldedDrop = 150;
		[SerializeField] float foldedSpacing = 30;

		/// <summary>
		/// A raised card (hovered or chosen) stands upright raiseHeight above its slot, bigger.
		/// </summary>
		[SerializeField] float raiseHeight = 80;
		[SerializeField] float raisedScale = 1.25f;

		public float SnapDistance => snapDistance;

		/// <summary>
		/// Slot of the card of this rank in a hand of count cards.
		/// </summary>
		public void getCardPosition( int rank, int count, bool folded, out Vector3 pos, out Vector3 scale, out Quaternion rot )
		{
			float step = rank - ( count - 1 ) / 2f;
			float spacing = folded ? foldedSpacing : count > 1 ? Mathf.Min(cardSpacing, maxWidth / ( count - 1 )) : 0;

			pos = transform.position + new Vector3(step * spacing, -step * step * arcDrop - ( folded ? foldedDrop : 0 ), 0);
			scale = Vector3.one;
			rot = Quaternion.Euler(0, 0, -step * fanAngle);
		}

		/// <summary>
		/// The slot of an unfolded hand, raised.
		/// </summary>
		public void getCardRaisedPosition( int rank, int count, out Vector3 pos, out Vector3 scale, out Quaternion rot )
		{
			getCardPosition(rank, count, false, out pos, out scale, out rot);
			pos.y = transform.position.y + raiseHeight;
			scale = Vector3.one * raisedScale;
			rot = Quaternion.identity;
		}

		public void getCardSelectedPosition( out Vector3 pos, out Vector3 scale, out Quaternion rot )
		{
			getZonePosition(selectZone, out pos, out scale, out rot);
		}

		public void getPlayZonePosition( out Vector3 pos, out Vector3 scale, out Quaternion rot )
		{
			getZonePosition(playZone, out pos, out scale, out rot);
		}

		public float getDistanceFromSelectZone( Vector3 pos )
		{
			return Vector2.Distance(pos, selectZone.position);
		}

		public float getDistanceFromPlayZone( Vector3 pos )
		{
			return Vector2.Distance(pos, playZone.position);
		}

		static void getZonePosition( RectTransform zone, out Vector3 pos, out Vector3 scale, out Quaternion rot )
		{
			pos = zone.position;
			scale = zone.localScale;
			rot = zone.rotation;
		}
	}
}
