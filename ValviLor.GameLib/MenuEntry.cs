using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace ValviLor.GameLib
{
    /// <summary>
    /// One menu line: text, optional help shown while selected, colours and the action raised when
    /// chosen.
    /// </summary>
    public class MenuEntry
    {
        // Entries transition between being selected and not by fading, so this tracks that.
        float selectionFade;

        public MenuScreen MenuScreen;

        public string Tag { get; set; }

        /// <summary>
        /// What is displayed for this entry. (May get a little help appended when selected.)
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// If not null, appended to Text when selected.
        /// </summary>
        public string Help { get; set; }

        /// <summary>
        /// Color when not selected; default is screen.EntryUnselectedColor.
        /// </summary>
        public Color Unselected { get; set; }

        /// <summary>
        /// Color of Text when selected; default is screen.EntrySelected1Color.
        /// </summary>
        public Color Selected1 { get; set; }

        /// <summary>
        /// Color of Help when selected; <see cref="Selected1"/>, <see cref="Selected2"/>
        /// and screen.SelectionPulsateSpeed work together to make it pulsate. If you want it solid,
        /// set this equal to Selected1.
        /// </summary>
        public Color Selected2 { get; set; }

        public Vector2 Position { get; set; }

        EventHandler<PlayerIndexEventArgs> av;
        /// <summary>
        /// This event fires when the user pushes Select when this Entry is selected.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Action
        {
            // Synchronized accessors lock the whole entry while adding or removing handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { av += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { av -= value; }
        }

        /// <summary>
        /// Method for raising the Action event.
        /// </summary>
        protected internal virtual void OnAction(Game game, PlayerIndex playerIndex, UIScreen.UIInput button)
        {
            // Copying nothing first: av is read twice, so a handler removed between the test and
            // the call on another thread could leave it null.
            if (av != null)
                av(this, new PlayerIndexEventArgs(game, playerIndex, button, Tag));
        }

        /// <summary>
        /// The MenuScreen is used to set the colors for selected and unselected entries.
        /// You can't have a different color for each line.
        /// </summary>
        /// <param name="screen">Owner</param>
        /// <param name="text">What's displayed</param>
        /// <param name="help">Maybe a little help; appears at right of Entry when selected</param>
        public MenuEntry(MenuScreen screen, string text, string help, string tag)
        {
            this.MenuScreen = screen;
            this.Text = text;
            this.Help = help;
            this.Tag = tag;

            // Colours are copied from the screen at construction; later changes to the screen's
            // colours don't reach existing entries.
            Unselected = screen.EntryUnselectedColor;
            Selected1 = screen.EntrySelected1Color;
            Selected2 = screen.EntrySelected2Color;
        }

        /// <summary>
        /// like the other ctor, but with no tag.
        /// </summary>
        /// <param name="screen">Owner</param>
        /// <param name="text">What's displayed</param>
        public MenuEntry(MenuScreen screen, string text, string help) : this(screen, text, help, null) { }
        public MenuEntry(MenuScreen screen, string text) : this(screen, text, null, null) { }

        /// <summary>
        /// Move selected entries towards being selected or unselected smoothly.
        /// </summary>
        public virtual void Update(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            // Fade goes at 2 per second, so a full select or deselect takes half a second.
            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 2;

            if (isSelected)
                selectionFade = Math.Min(selectionFade + fadeSpeed, 1);
            else
                selectionFade = Math.Max(selectionFade - fadeSpeed, 0);
        }

        /// <summary>
        /// The menu draws differently if the entry is selected.
        /// </summary>
        /// <param name="gameTime">Used to animate the entry if isSelected.</param>
        public virtual void Draw(SpriteBatch batch, SpriteFont entryFont, bool isSelected, GameTime gameTime,
            Vector2 top, Vector2 offset, Rectangle menuRect, Vector2 skipV)
        {
            Vector2 Position, Origin, Scale;
            float Rotation, Alpha;
            MenuScreen.MenuTransition.EntryPos(MenuScreen, this, gameTime,
                out Position, out Origin, out Scale, out Rotation, out Alpha);

            // n pulses between the two selected colours, then selectionFade blends from Unselected
            // towards it; at fade 0 the pulse isn't seen.
            Color n = Color.Lerp(Selected1, Selected2, DrawHelper.Pulsate(gameTime));
            Color e = Color.Lerp(Unselected, n, selectionFade);
            // The transition's alpha replaces the colour's alpha.
            e = new Color(e, Alpha);

            String display;
            if (Help != null && isSelected)
                display = Text + Help;
            else
                display = Text;

            // Screen position: the entry's own position, less the scroll top, plus the menu
            // offset.
            Vector2 where = this.Position;
            where -= top;
            where += offset;
            Vector2 scale = Scale;

            int skipY = (int)skipV.Y;
            // Lines wholly above or at or below the menu rectangle aren't drawn.
            if (where.Y + skipY < menuRect.Top)
                return; // when we add !!!CDITHER to the string, we get a line too far up
            if (menuRect.Bottom <= where.Y)
                return; // nothing can be drawn where we can't see
            if (menuRect.Top <= where.Y + skipY && where.Y < menuRect.Bottom)
            {
                if (where.Y < menuRect.Top)
                {
                    // A line clipped by the rectangle is squashed vertically by the hidden
                    // fraction; with skipY 40 and 10 pixels above, scale.Y becomes 0.75.
                    scale.Y = 1 - (menuRect.Top - where.Y) / skipY;
                    where.Y = menuRect.Top;
                }
                if (menuRect.Bottom < where.Y + skipY)
                    scale.Y = 1 - (where.Y + skipY - menuRect.Bottom) / skipY;
            }

            // If there's not enough room to draw an entire line for this entry,
            // but there's enough room to draw part of it, do that.

            if (MenuScreen.SelectionThrobs)
            {
                // Selected entries throb between 0.95 and 1.05 of their size.
                if (isSelected)
                    scale *= 0.95f + 0.1f * DrawHelper.Pulsate(gameTime, 0.8f);
            }

            // HACK; if the transition is done, just draw normally
            if (MenuScreen.TransitionPosition == 1)
            {
                // Clipping and throbbing already copied Scale into scale, so resetting Scale here
                // doesn't undo them.
                Position = Vector2.Zero;
                Origin = Vector2.Zero;
                Scale = Vector2.One;
                Rotation = 0;
                Alpha = 1;
            }

            // Draw text, centered on the middle of each line.
            batch.DrawString(entryFont, display, where + Position,
                e, Rotation, Origin, scale, SpriteEffects.None, 0);
        }

        /// <summary>
        /// How much room should this MenuEntry assume? This indicates the spacing between
        /// MenuEntries.
        /// </summary>
        public virtual int GetHeight(SpriteFont font)
        {
            // Every entry is spaced by the font's line spacing, whatever its text.
            return font.LineSpacing;
        }

        /// <summary>
        /// Measures the text with help appended when selected, matching what Draw shows.
        /// </summary>
        public virtual Vector2 GetSize(bool selected, SpriteFont font)
        {
            String S = Text;
            if (selected)
                S += Help;
            return font.MeasureString(S);
        }
    }
}
