/*
 * Plays short interface sounds for up, left, down, right, accept, cancel and error through the
 * game's AudioManager. The constructor registers the instance as the UISoundManager service unless
 * one is already registered. Initialize then fills in a missing AudioManager or ContentManager
 * from the game and loads all seven effects by their configured names. Each Play method does
 * nothing until both the manager and its effect are present, and disposal takes the component back
 * out of the game.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using ValviLor.GameLib.Managers;

namespace ValviLor.GameLib
{
    /* To use the UISoundManager, you should add it to your Game.Components list, and use the functions for selected sounds. */
    public class UISoundManager : GameComponent
    {
        /// <summary>
        /// These stay null until Initialize loads them, and the Play methods check for that rather
        /// than throw.
        /// </summary>
        Microsoft.Xna.Framework.Audio.SoundEffect UpBink;
        Microsoft.Xna.Framework.Audio.SoundEffect LeftBink;
        Microsoft.Xna.Framework.Audio.SoundEffect DownBink;
        Microsoft.Xna.Framework.Audio.SoundEffect RightBink;
        Microsoft.Xna.Framework.Audio.SoundEffect AcceptBink;
        Microsoft.Xna.Framework.Audio.SoundEffect CancelBink;
        Microsoft.Xna.Framework.Audio.SoundEffect ErrorBink;


        /// <summary>
        /// Either may be passed to the constructor as null; Initialize replaces a null one with the
        /// AudioManager service and Game.Content, and the AudioManager can still end up null if no
        /// such service exists.
        /// </summary>
        AudioManager am;
        Microsoft.Xna.Framework.Content.ContentManager cm;

        /* Use this constructor and a call to Initialize if you are game is going to build a UISoundManager rather than getting it from services. */
        public UISoundManager(Game game, AudioManager am, Microsoft.Xna.Framework.Content.ContentManager cm)
            : base(game)
        {
            this.am = am;
            this.cm = cm;

            // TryAddService keeps any UISoundManager that is already registered, so a second
            // instance is not registered and the first one stays the service.
            game.Services.TryAddService<UISoundManager>(this);
        }

        public override void Initialize()
        {
            base.Initialize();

            if (null == am)
                am = Game.Services.GetService<AudioManager>();

            if (null == cm)
                cm = Game.Content;

            // If a load throws, the exception leaves Initialize, and the effects after it stay
            // null, so their Play methods stay silent.
            UpBink = cm.Load<Microsoft.Xna.Framework.Audio.SoundEffect>(Config.UISoundName.UpBink);
            LeftBink = cm.Load<Microsoft.Xna.Framework.Audio.SoundEffect>(Config.UISoundName.LeftBink);
            DownBink = cm.Load<Microsoft.Xna.Framework.Audio.SoundEffect>(Config.UISoundName.DownBink);
            RightBink = cm.Load<Microsoft.Xna.Framework.Audio.SoundEffect>(Config.UISoundName.RightBink);
            AcceptBink = cm.Load<Microsoft.Xna.Framework.Audio.SoundEffect>(Config.UISoundName.AcceptBink);
            CancelBink = cm.Load<Microsoft.Xna.Framework.Audio.SoundEffect>(Config.UISoundName.CancelBink);
            ErrorBink = cm.Load<Microsoft.Xna.Framework.Audio.SoundEffect>(Config.UISoundName.ErrorBink);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Game.Components.Remove(this);
                // The RemoveService extension removes the entry only when it is this instance, so
                // disposing an unregistered second manager leaves the registered one in place.
                Game.Services.RemoveService(typeof(UISoundManager), this);
            }
            base.Dispose(disposing);
        }

        public void PlayUp()
        {
            // Returns without playing when no AudioManager was found or when Initialize has not
            // loaded this sound yet.
            if (null == am || null == UpBink)
                return;
            am.PlayUI(UpBink);
        }

        public void PlayLeft()
        {
            if (null == am || null == LeftBink)
                return;
            am.PlayUI(LeftBink);
        }

        public void PlayDown()
        {
            if (null == am || null == DownBink)
                return;
            am.PlayUI(DownBink);
        }

        public void PlayRight()
        {
            if (null == am || null == RightBink)
                return;
            am.PlayUI(RightBink);
        }

        public void PlayAccept()
        {
            if (null == am || null == AcceptBink)
                return;
            am.PlayUI(AcceptBink);
        }

        public void PlayCancel()
        {
            if (null == am || null == CancelBink)
                return;
            am.PlayUI(CancelBink);
        }

        public void PlayError()
        {
            if (null == am || null == ErrorBink)
                return;
            am.PlayUI(ErrorBink);
        }
    }
}
