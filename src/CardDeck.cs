/*
 * Keeps cards in a private list that no member hands out. Copies, ToList and ToArray give new
 * collections, so callers change the pile only through addCard, removeCard and clear.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// An ordered pile of cards: a hand, a deck, or any set of cards. The last card is the top.
/// </summary>
public class CardDeck : IEnumerable<Card>
{
    private readonly List<Card> cards = new List<Card>();

    public CardDeck()
    {
    }

    public CardDeck(CardDeck deck)
    {
        if (deck != null)
            cards.AddRange(deck.cards);
    }

    public CardDeck(List<Card> cards)
    {
        // Null cards are dropped here and in addCard, so the pile never holds null; duplicates are
        // kept.
        if (cards != null)
            this.cards.AddRange(cards.Where(c => c != null));
    }

    public int count
    {
        get { return cards.Count; }
    }

    public Card this[int index]
    {
        get { return cards[index]; }
    }

    public void addCard(Card card)
    {
        if (card != null)
            cards.Add(card);
    }

    public void removeCard(Card card)
    {
        // Removes only the first match, and a card not in the pile leaves it unchanged.
        cards.Remove(card);
    }

    public bool contains(Card card)
    {
        return cards.Contains(card);
    }

    public void clear()
    {
        cards.Clear();
    }

    public List<Card> ToList()
    {
        return new List<Card>(cards);
    }

    public Card[] ToArray()
    {
        return cards.ToArray();
    }

    public IEnumerator<Card> GetEnumerator()
    {
        // Enumerates the live list, so adding or removing cards during a foreach throws
        // InvalidOperationException.
        return cards.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
