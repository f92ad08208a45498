using System;
using Microsoft.Xna.Framework;

namespace ValviLor.GameLib
{
    /// <summary>
    /// Like PlayerIndexEventArgs, but also includes the Game.
    /// </summary>
    public class PlayerIndexEventArgs : EventArgs
    {
        PlayerIndex playerIndex;
        Game game;
        string tag;
        /// <summary>
        /// Which input triggered the entry, kept alongside the controller index.
        /// </summary>
        UIScreen.UIInput button;

        /// <summary>
        /// Construct the event args.
        /// </summary>
        /// <param name="game">Your game</param>
        /// <param name="playerIndex">MenuScreen passed the EventHandler the PlayerIndex.</param>
        public PlayerIndexEventArgs(Game game, PlayerIndex playerIndex, UIScreen.UIInput button, String tag)
        {
            this.playerIndex = playerIndex;
            this.game = game;
            this.tag = tag;
            this.button = button;
        }

        /// <summary>
        /// Which controler triggered the event.
        /// </summary>
        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }

        /// <summary>
        /// The appropriate game (just what was passed in the constructor).
        /// </summary>
        public Game Game { get { return game; } }

        /// <summary>
        /// The tag passed to AddEntry.
        /// </summary>
        public String Tag { get { return tag; } }

        /// <summary>
        /// The input that triggered the entry, as given to the constructor.
        /// </summary>
        public UIScreen.UIInput Button { get { return button; } }
    }
}
