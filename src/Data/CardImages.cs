/*
 * Bundles a Card with its front and back image bytes; the arrays are stored as passed and cannot
 * be replaced after construction.
 */
using System;

namespace WifiSync.Data
{
    public class CardImages
    {
        public CardImages(Card card, Byte[] front, Byte[] back)
        {
            this.Card = card;
            this.Front = front;
            this.Back = back;
        }

        public Card Card { get; private set; }
        public Byte[] Front { get; private set; }
        public Byte[] Back { get; private set; }
    }
}
