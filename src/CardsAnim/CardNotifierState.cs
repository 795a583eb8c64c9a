namespace CardsAnim
{
	/// <summary>
	/// What a card's notifier shows: nothing, the gray filter of a card that cannot be played, the
	/// pulse of a playable card, or the pulse of a card that must be played.
	/// </summary>
	public enum CardNotifierState
	{
		DEFAULT,
		FORBIDDEN,
		HIGHLIGHTED,
		PLAYABLE_FORCED
	}
}
