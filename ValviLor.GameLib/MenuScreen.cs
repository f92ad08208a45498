/*
 * Lays out, scrolls and draws a vertical list of menu entries with an optional title and a
 * rotating line of notation text or images below them. Initialize carves the title position, the
 * menu rectangle and the notation slot out of the title-safe area. Pack then positions the entries
 * inside that rectangle whenever the list has changed, and records a scroll step when the entries
 * do not fit. Each Update reads the Input decided by the base screen, moves the selection through
 * ScrollTo, fires entry actions or cancel, eases the scroll offset back to zero and advances the
 * notation cycle and auto-scroll. Draw then renders the title, the entries and the current
 * notation in one sprite batch.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ValviLor.GameLib.Config;
#endregion

namespace ValviLor.GameLib {
    /// <summary>
    /// Base class for screens that contain a menu of options. The user can
    /// move up and down to select an entry, or cancel to back out of the screen.
    /// </summary>
    public abstract class MenuScreen : UIScreen {

        #region Properties

        /// <summary>
        /// Either font may be assigned before LoadContent runs, and LoadContent only loads the
        /// default fonts for the ones still null. Initialize and Pack read their LineSpacing, so
        /// both must be set by then.
        /// </summary>
        protected internal SpriteFont entryFont, titleFont;

        /// <summary>
        /// Gets the list of menu entries, so derived classes can add
        /// or change the menu contents.
        /// </summary>
        protected IList<MenuEntry> MenuEntries {
            get { return menuEntries; }
        }

        public Color TitleColor { get; set; }
        public Color EntryUnselectedColor { get; set; }
        public Color EntrySelected1Color { get; set; }
        public Color EntrySelected2Color { get; set; }
        public bool SelectionThrobs { get; set; }

        /// <summary>
        /// Gets or sets the position at which to draw the title text.
        /// </summary>
        public Vector2 TitlePosition { get; set; }
        /// <summary>
        /// The area in which entries are stacked. Initialize sets it from the title-safe area, and
        /// Pack and ScrollTo measure layout and scrolling against its Height.
        /// </summary>
        public Rectangle Menurect { get; set; }

        public bool CenterText { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// Lines shown one at a time below the menu, each for NotationDuration seconds. A line
        /// starting with NotationImageMarker names a texture asset instead of text. Setting this
        /// before Initialize reserves room for it under the menu area.
        /// </summary>
        public string[] Notation { get; set; }
        public Vector2 NotationPosition { get; set; }
        public float NotationDuration { get; set; }
        public string NotationImageMarker { get; set; }
        public Color NotationColor { get; set; }

        /// <summary>
        /// Only when these are set do the Yellow and Blue inputs reach OnAction for the selected
        /// entry.
        /// </summary>
        public bool YellowOK { get; set; }
        public bool BlueOK { get; set; }

        /// <summary>
        /// Seconds between automatic selection steps while AutoScroll is on. Every handled input in
        /// Update turns AutoScroll off.
        /// </summary>
        public float AutoScrollSpeed { get; set; }
        public bool AutoScroll
        {
            get; set;
        }

        public MenuTransitionType MenuTransition { get; set; }

        #endregion

        #region Fields

        protected List<MenuEntry> menuEntries = new List<MenuEntry>();
        /// <summary>
        /// Index of the selected entry. It becomes -1 when RemoveEntry empties the list, which the
        /// range check in OnAction tolerates.
        /// </summary>
        protected int selectedEntry = 0;
        protected int autoScrollDirection = 1;
        /// <summary>
        /// Set to false by every add or remove, so the next Update re-runs Pack before it handles
        /// input.
        /// </summary>
        protected bool isPacked = false;
        protected SpriteBatch batch;

        /// <summary>
        /// Index into Notation of the line being shown, where negative values draw nothing. -2
        /// marks a restart of the cycle and -1 marks the blank period between cycles.
        /// </summary>
        protected int notationInx;
        /// <summary>
        /// Seconds left for the current notation line, counting down to zero.
        /// </summary>
        protected float notationTransition;
        protected StackableBoll.BollFocus prevFocus;

        /// <summary>
        /// Scroll displacement still to be animated away. ScrollTo adds one step to it and Update
        /// eases it back to zero.
        /// </summary>
        protected Vector2 offset;
        /// <summary>
        /// skip is the per-entry scroll step, which Pack sets only when the entries overflow
        /// Menurect. top is how far the visible window has scrolled from the first entry.
        /// </summary>
        protected Vector2 skip, top;
        protected float autoScrollTime;
        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public MenuScreen(Game game)
            : base(game) {
            TitleColor = UIColor.Title;
            EntryUnselectedColor = UIColor.Unselected;
            EntrySelected1Color = UIColor.Primary;
            EntrySelected2Color = UIColor.Secondary;
            SelectionThrobs = true;

            TransitionOffTime = UITiming.MenuTransitionOff;
            TransitionOnTime = UITiming.MenuTransitionOn;
            
            NotationDuration = UITiming.MenuTransitionNotation;
            NotationColor = UIColor.Notation;

            AutoScrollSpeed = UITiming.MenuAutoScrollSpeed;
            autoScrollTime = 0;
            autoScrollDirection = 1;

            // Each menu gets its own copy of the shared transition, bound to this screen.
            MenuTransition = UITiming.MenuTransition.CloneFor(this);
        }

        /// <summary>
        /// Lays out the title, menu area and notation position.
        /// </summary>
        public override void Initialize() {
            base.Initialize();

            Sounds = GameHelper.GetService<UISoundManager>(Game.Services);

            // Both fonts' LineSpacing is read below, so entryFont and titleFont must be non-null
            // at this point.
            Rectangle titleSafeArea = DrawHelper.GetTitleSafeArea(Game.GraphicsDevice);
            int titleHeight = titleFont.LineSpacing;
            int entryHeight = entryFont.LineSpacing;

            // Reserves one and a half title lines at the top. With a LineSpacing of 40, a safe
            // area at Y 36 with height 648 becomes Y 96 with height 588.
            titleSafeArea.Y += (int)(1.5 * titleHeight);
            titleSafeArea.Height -= (int)(1.5 * titleHeight);

            if (Notation != null)
            {
                // Keeps two entry lines free under the menu for the notation.
                titleSafeArea.Height -= 2 * entryHeight;                
            }

            // The title sits one title line above the shrunk area and is centred horizontally, so
            // in the example above its Y is 56.
            TitlePosition = new Vector2(titleSafeArea.Center.X, titleSafeArea.Y - 1.0f * titleHeight);
            // The notation is centred one entry line below the menu area, inside the two reserved
            // lines.
            NotationPosition = new Vector2(titleSafeArea.Center.X, titleSafeArea.Y + titleSafeArea.Height + 1.0f * entryHeight);
            // Starting at -2 lets the first UpdateNotation step to -1, so one blank period passes
            // before the first line appears.
            notationInx = -2;

            Menurect = titleSafeArea;
        }


        /// <summary>
        /// Load any graphics content needed by this screen.
        /// </summary>
        protected override void LoadContent() {
            base.LoadContent();
            
            // A font that was set earlier, for example by a derived class, is kept as it is.
            if (entryFont == null)
                entryFont = Game.Content.Load<SpriteFont>(UIFontName.MenuEntry);

            if (titleFont == null)
                titleFont = Game.Content.Load<SpriteFont>(UIFontName.MenuTitle);

            batch = new SpriteBatch(Game.GraphicsDevice);
        }

        /// <summary>
        /// Unload any graphics content needed by this screen.
        /// </summary>
        protected override void UnloadContent() {
            base.UnloadContent();

            batch.Dispose();
        }
        
        /// <summary>
        /// Applies only to entries that already exist, so entries added afterwards keep their own
        /// colours.
        /// </summary>
        public void SetColors(Color Unselected, Color Selected1, Color Selected2)
        {
            foreach (MenuEntry m in MenuEntries)
            {
                m.Unselected = Unselected;
                m.Selected1 = Selected1;
                m.Selected2 = Selected2;
            }
        }
        /// <summary>
        /// Subscribes the handler to every entry present now, alongside any handlers the entries
        /// already have. Entries added later do not get it.
        /// </summary>
        public void AddAction(EventHandler<PlayerIndexEventArgs> Action)
        {
            foreach (MenuEntry m in MenuEntries)
            {
                m.Action += Action;
            }
        }
        #endregion

        #region Handle Input

        /// <summary>
        /// Every AddEntry overload clears isPacked, so the new entry is laid out on the next
        /// Update.
        /// </summary>
        public MenuEntry AddEntry(string text, string help)
        {
            MenuEntry menuEntry = new MenuEntry(this, text, help);
            menuEntries.Add(menuEntry);
            isPacked = false;

            return menuEntry;
        }

        public MenuEntry AddEntry(string text, string help, string tag)
        {
            MenuEntry menuEntry = new MenuEntry(this, text, help, tag);
            menuEntries.Add(menuEntry);
            isPacked = false;

            return menuEntry;
        }

        public MenuEntry AddEntry(string text, string help, string tag, EventHandler<PlayerIndexEventArgs> action)
        {
            MenuEntry menuEntry = new MenuEntry(this, text, help, tag);
            menuEntry.Action += action;

            menuEntries.Add(menuEntry);
            isPacked = false;

            return menuEntry;
        }

        public MenuEntry AddEntry(string text, string help, EventHandler<PlayerIndexEventArgs> action)
        {
            MenuEntry menuEntry = new MenuEntry(this, text, help);
            menuEntry.Action += action;

            menuEntries.Add(menuEntry);
            isPacked = false;

            return menuEntry;
        }

        /// <summary>
        /// Removes every entry whose Tag equals tag. The loop walks backwards so that RemoveAt does
        /// not shift items that have not been visited yet.
        /// </summary>
        public void RemoveEntry(string tag)
        {
            for (int i = menuEntries.Count - 1; 0 <= i; i--)
            {
                if (menuEntries[i].Tag == tag)
                    menuEntries.RemoveAt(i);
            }

            isPacked = false;

            // Clamps the selection to the last remaining entry, or to -1 when no entries are left.
            if(menuEntries.Count <= selectedEntry)
                selectedEntry = menuEntries.Count - 1;
        }
        /// <summary>
        /// Positions every entry from the tallest and widest entry sizes. Rows are spaced by the
        /// tallest entry height, starting at Menurect.Y. The entries as a block are centred
        /// horizontally on the widest one, unless CenterText centres each entry on its own.
        /// </summary>
        public void Pack()
        {
            float h = entryFont.LineSpacing;
            float margin = 0;
            Vector2 size = Vector2.Zero;

            foreach (MenuEntry m in MenuEntries)
            {
                Vector2 s = m.GetSize(true, entryFont);

                if(size.Y < s.Y) size.Y = s.Y;
                if(size.X < s.X) size.X = s.X;
            }
            
            // The total height counts at least one font line per entry.
            if (size.Y < entryFont.LineSpacing)
                h = menuEntries.Count * entryFont.LineSpacing;
            else
                h = menuEntries.Count * size.Y;

            margin = size.X;

            // Scrolling is enabled only when the entries overflow, and then the tallest entry size
            // becomes the scroll step. Otherwise skip keeps its previous value.
            if (Menurect.Height <= h)
            {
                skip = size;
            }

            float y = (Menurect.Height - h)/4;
            // The left edge is shared by all entries. A Menurect Width of 600 and a widest entry
            // of 200 give an x of 200, so entries start 200 to the right of Menurect.X.
            float x = (Menurect.Width - margin)/2;

            y = 0;

            float hh = 0;
            float w;

            foreach (MenuEntry e in MenuEntries)
            {
                w = x + Menurect.X;

                if (CenterText)
                    w += e.GetSize(true, entryFont).X / 2;

                // With CenterText, each entry is centred on its own width. At a Menurect.X of 100,
                // a Width of 600 and an entry 100 wide, w is 350.
                if (CenterText)
                    w = Menurect.X + (Menurect.Width - e.GetSize(true, entryFont).X) / 2;

                e.Position = new Vector2(w, hh + y + Menurect.Y);
                hh += size.Y;
            }
            
            isPacked = true;
        }
        /// <summary>
        /// Moves the selection to index and scrolls the window step by step. This keeps the
        /// selected entry inside Menurect, and also its neighbour in the direction of travel when
        /// there is one. Returns false for an index outside the list, which auto-scroll uses to
        /// reverse direction. For the current index it returns whether that index is still valid.
        /// </summary>
        public bool ScrollTo(int index)
        {
            if(index == selectedEntry)
            {
                return selectedEntry < menuEntries.Count();
            }
            else if(index < selectedEntry && 0 <= index)
            {
                selectedEntry = index;
                // Scrolls up until the top of the selected entry is at or below the window top.
                // offset moves by the same amount, so the jump is animated.
                while (selectedEntry * skip.Y < top.Y)
                {
                    offset.Y -= skip.Y;
                    top.Y -= skip.Y;
                }
                if (0 < selectedEntry)
                {
                    // One more step keeps the entry above the selection visible.
                    if ((selectedEntry - 1) * skip.Y < top.Y)
                    {
                        offset.Y -= skip.Y;
                        top.Y -= skip.Y;
                    }
                }
                return true;
            }
            else if(selectedEntry < index && index < menuEntries.Count())
            {
                selectedEntry = index;
                // Scrolling down moves at most one step per check. With a skip.Y of 30, a Menurect
                // height of 100 and a top of 0, selecting entry 3 puts its bottom at 120, which is
                // past 100, so top becomes 30. The bottom of entry 4 is then at 150, which is past
                // 130, so top becomes 60.
                if (Menurect.Height + top.Y < (selectedEntry + 1) * skip.Y)
                {
                    offset.Y += skip.Y;
                    top.Y += skip.Y;
                }
                if(selectedEntry < menuEntries.Count - 1)
                {
                    if (Menurect.Height + top.Y < (selectedEntry + 2) * skip.Y)
                    {
                        offset.Y += skip.Y;
                        top.Y += skip.Y;
                    }
                }

                return true;
            }

            return false;
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // The layout must be current before ScrollTo reads skip.
            if (!isPacked) Pack();

            if (Input == UIInput.Up)
            {
                // While most of a previous upward step is still animating, the press is dropped
                // and the rest of this frame's update is skipped.
                if (offset.Y < -skip.Y * 0.8f)
                    return;

                if (ScrollTo(selectedEntry - 1) && Sounds != null) 
                    Sounds.PlayUp();

                AutoScroll = false;
            }
            
            if (Input == UIInput.Down)
            {
                // The same guard applies to downward steps, which leave a positive offset.
                if (skip.Y * 0.8f < offset.Y)
                    return;

                if (ScrollTo(selectedEntry + 1) && Sounds != null) 
                    Sounds.PlayDown();

                AutoScroll = false;
            }
            
            // Start acts like Accept, and it is passed to the entry as Accept.
            if (Input == UIInput.Accept || Input == UIInput.Start)
            {
                if (Sounds != null) 
                    Sounds.PlayAccept();

                OnAction(selectedEntry, Controller.Value, UIInput.Accept);

                AutoScroll = false;
            }
            
            if (Input == UIInput.Cancel || Input == UIInput.Back)
            {
                if (Sounds != null) 
                    Sounds.PlayCancel();

                OnCancel(Controller.Value);

                AutoScroll = false;
            }

            // Yellow and Blue pass the actual button, so the entry can tell them apart.
            if ((Input == UIInput.Yellow && YellowOK) || (Input == UIInput.Blue && BlueOK))
            {
                if (Sounds != null)
                    Sounds.PlayAccept();

                OnAction(selectedEntry, Controller.Value, Input);

                AutoScroll = false;
            }
            

            // Update each entry
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // Entries are highlighted only while this screen holds the input focus.
                bool isSelected = Focus == StackableScreen.BollFocus.Mine && i == selectedEntry;
                menuEntries[i].Update(this, isSelected, gameTime);
            }

            UpdateNotation(gameTime);

            // The offset eases toward zero at three scroll steps per second. With a skip.Y of 30
            // and a 1/60 s frame, it shrinks by 1.5 per frame, so a full step is gone in a third
            // of a second. The clamping keeps it from crossing zero.
            float s = (float)gameTime.ElapsedGameTime.TotalSeconds * 3;

            if (0 < offset.Y)
                offset.Y = Math.Max(0, offset.Y - s * skip.Y);
            if (0 < offset.X)
                offset.X = Math.Max(0, offset.X - s * skip.X);

            if (offset.Y < 0)
                offset.Y = Math.Min(0, offset.Y + s * skip.Y);
            if (offset.X < 0)
                offset.X = Math.Min(0, offset.X + s * skip.X);

            if (AutoScroll)
            {
                autoScrollTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

                // The remainder of the period is kept. For example, a speed of 0.5 s with 0.52 s
                // accumulated leaves 0.02.
                if (AutoScrollSpeed < autoScrollTime)
                {
                    autoScrollTime -= AutoScrollSpeed;

                    // Hitting either end reverses the direction, so the selection bounces between
                    // the first and last entries. The tick that failed does not move the
                    // selection.
                    if (!ScrollTo(selectedEntry + autoScrollDirection))
                    {
                        autoScrollDirection *= -1;
                        return;
                    }
                }
            }
            else autoScrollTime = 0;
        } 

        protected virtual void UpdateNotation(GameTime gameTime)
        {
            if (Notation == null || Notation.Length == 0)
                return;

            notationTransition -= (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (notationTransition < 0)
            {
                notationInx++;

                if (Notation.Length <= notationInx)
                    notationInx = -1;

                notationTransition = NotationDuration;
            }
        }

        /// <summary>
        /// Puts a reconnect prompt into the notation at the given index when
        /// the screen loses its controller, and blanks it again once the
        /// controller is back.
        /// </summary>
        public virtual void UpdateDisconnection(int inx)
        {
            // Acts only on a change of focus, tracked through prevFocus, so it must be called
            // every frame. On losing the controller it writes the reconnect prompt into
            // Notation[inx] and restarts the cycle. On regaining the controller it sets that slot
            // to a single space. Notation must exist and inx must be in range.
            if (Focus == StackableScreen.BollFocus.Disconnected && prevFocus != Focus)
            {
                Notation[inx] = GameHelper.PleaseReconnect(Game, Controller);
                // A time of zero plus an index of -2 makes the next UpdateNotation begin a fresh
                // cycle.
                notationTransition = 0;
                notationInx = -2;
            }
            else
            {
                if (Focus != StackableScreen.BollFocus.Disconnected && prevFocus != Focus)
                {
                    Notation[inx] = " ";
                }
            }

            prevFocus = Focus;
        }
        /// <summary>
        /// Responds to user action, e.g. selecting a menu entry.
        /// </summary>
        protected virtual void OnAction(int entryIndex, PlayerIndex playerIndex, UIInput button) {
            // This range check also covers the -1 selection of an empty menu.
            if (0 <= entryIndex && entryIndex < menuEntries.Count)
                menuEntries[entryIndex].OnAction(Game, playerIndex, button);
        }

        /// <summary>
        /// Handler for when the user has cancelled the menu.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex) {
            Leave();
        }

        /// <summary>
        /// Helper overload makes it easy to use OnCancel as a MenuEntry event handler.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e) {
            OnCancel(e.PlayerIndex);
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            // With no MenuTransition set, nothing is drawn until TransitionPosition reaches 1.
            if (MenuTransition == null && TransitionPosition != 1)
                return;
            
            batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, DrawHelper.SSM);
            
            if (Title != null)
            {
                Vector2 pos, pos2, org;
                float rot, opacity;

                // For the title, pos shifts the position, pos2 shifts the origin, org is used as
                // the scale, rot is the rotation and opacity is the alpha.
                MenuTransition.TitlePos(this, gameTime, out pos, out pos2, out org, out rot, out opacity);
                // Centring the origin makes TitlePosition the centre of the title.
                Vector2 origin = titleFont.MeasureString(Title) / 2;
                
                batch.DrawString(titleFont, Title, TitlePosition + pos, new Color(TitleColor, opacity), 
                    rot, origin + pos2, org, SpriteEffects.None, 0) ;
            }

            // Draw each menu entry in turn.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];
                
                // The selection is shown only when the stack asks this screen for a full Draw.
                bool isSelected = DrawAction == StackableScreen.ScreenAction.Draw && i == selectedEntry;

                // Each entry receives the scroll state and the menu area so it can place itself
                // inside Menurect.
                menuEntry.Draw(batch, entryFont, isSelected, gameTime, this.top, this.offset, this.Menurect, this.skip);
            }

            DrawNotation(gameTime);

            batch.End();
        }

        protected virtual void DrawNotation(GameTime gameTime)
        {
            // Negative indices are the blank periods of the cycle.
            if (Notation == null || Notation.Length <= notationInx || notationInx < 0)
                return;

            Texture2D notationImage = null;
            float mult = TransitionPosition;
            
            // A line that starts with the marker holds a texture asset name after the marker.
            // ContentManager returns its cached copy on later frames.
            if (NotationImageMarker != null && NotationImageMarker != "" 
                && Notation[notationInx].StartsWith(NotationImageMarker))
            {
                notationImage = Game.Content.Load<Texture2D>
                    (Notation[notationInx].Substring(NotationImageMarker.Length));
            }

            // The line fades over the first and last tenth of its time, scaled by
            // TransitionPosition. With a NotationDuration of 4, mult rises from 0 to 1 while the
            // remaining time falls from 4 to 3.6. It then stays at 1 and falls back to 0 over the
            // last 0.4 s.
            if (notationTransition <= 0.1f * NotationDuration)
            {
                mult *= 10 * (notationTransition / NotationDuration);
            }
            else if (NotationDuration * 0.9f <= notationTransition)
            {
                mult *= (1 - notationTransition/NotationDuration) * 10;
            }

            if (notationImage == null)
            {
                // The alpha is mult squared and the vertical scale is mult, so the line opens and
                // closes vertically around its centre at NotationPosition.
                Vector2 origin = entryFont.MeasureString(Notation[notationInx]) / 2;
                batch.DrawString(entryFont, Notation[notationInx], NotationPosition, 
                    new Color(NotationColor, mult * mult), 0,
                    origin, new Vector2(1, mult), SpriteEffects.None, 0);
            }
            else
            {
                Vector2 origin = new Vector2(notationImage.Width, notationImage.Height) / 2;
                batch.Draw(notationImage, NotationPosition, null,
                    new Color(1f, 1f, 1f, mult * mult), 0,
                    origin, new Vector2(1, mult), SpriteEffects.None, 0);
            }
        }
        #endregion
    }
}
