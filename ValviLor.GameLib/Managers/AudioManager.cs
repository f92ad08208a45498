/*
 * Handles all game audio through one component that registers itself as the AudioManager service.
 * SoundEffect instances are kept in two queues (pausable FX/dialogue, and UI) and in a name-keyed
 * looping dictionary, background music goes through MediaPlayer, and an optional XACT engine with
 * its banks is loaded in Initialize. Update disposes finished instances and counts how many frames
 * in a row started sounds. Enabling and disabling the component pauses or resumes everything, and
 * the volume setters rescale both live instances and the XACT categories.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ValviLor.GameLib.Config;
#endregion

namespace ValviLor.GameLib.Managers
{
	/// <summary>
	/// This is a game component that implements IUpdateable,
    /// and DrawableGameComponent.
    /// It is also used to process ALL of the sound-management for the game.
    /// Because XACT tends to create memory leaks, this has been written to mimicc the XNA audio API.
	/// </summary>
    public class AudioManager :DrawableGameComponent
	{
        /// <summary>
        /// FX, dialogue and background-music volumes; each starts at 0.5 and is replaced by
        /// SetVolumes.
        /// </summary>
        protected float FXVolume;
        protected float DLVolume;
        protected float BMVolume;
        /// <summary>
        /// Looping sounds keyed by caller-chosen names; StopLoopingSound is how a single one is
        /// removed.
        /// </summary>
        protected Dictionary<string, SoundEffectInstance> LoopingSounds;
        /// <summary>
        /// FX and dialogue instances in play order; Update only disposes from the head.
        /// </summary>
        protected Queue<SoundEffectInstance> PausableSounds;
        /// <summary>
        /// UI click sounds; PauseSounds, StopSounds and ResumeAll leave these alone.
        /// </summary>
        protected Queue<SoundEffectInstance> UISounds;
        protected Song Music;
        public AudioEngine audioEngine { get; protected set; }
        public WaveBank waveBank { get; protected set; }
        public SoundBank soundBank { get; protected set; }
        public string XactName { get; set; }
        public string WaveBankName { get; set; }
        public string SoundBankName { get; set; }
        /// <summary>
        /// Holds the exception from a failed XACT load, or null once a load has succeeded.
        /// </summary>
        public Exception XactException { get; protected set; }
        protected bool isInitialized;
        protected ContentManager cm;
        private string _MusicName;
        public string MusicName 
        {
            get {
                return this._MusicName;
            }
            set {
                // A pending request is raised when the name changes, and on any assignment made
                // before initialization, so the song can be started later.
                if ((this._MusicName != value) || !isInitialized) {
                    this._musicNeeded = true;
                }
                this._MusicName = value;
                // Before Initialize the name is only stored and nothing plays. Afterwards, a
                // pending request stops the player and, unless the name is null, loads the song
                // and plays it on repeat at BMVolume.
                if (isInitialized && this._musicNeeded) {
                    this._musicNeeded = false;
                    MediaPlayer.Stop();
                    Music = null;
                    if (this._MusicName != null) {
                        Music = cm.Load<Song>(_MusicName);
                        MediaPlayer.Volume = BMVolume;
                        MediaPlayer.IsRepeating = true;
                        MediaPlayer.Play(Music);
                    }
                }
            }
        }
        /// <summary>
        /// Stays true when the name was set before initialization, so reassigning that same name
        /// afterwards still starts it.
        /// </summary>
        private bool _musicNeeded;
        /// <summary>
        /// framesConsecutive counts updates in a row that followed at least one sound start;
        /// framesSimultaneous counts starts since the last Update.
        /// </summary>
        protected int framesConsecutive;
        protected int framesSimultaneous;
        private bool bPaused;

		public AudioManager(Game game)
            : base(game)
        {
            this.FXVolume = .50F;
            this.DLVolume = .50F;
            this.BMVolume = .50F;
            this.PausableSounds = new Queue<SoundEffectInstance>(10);
            this.UISounds = new Queue<SoundEffectInstance>(10);
            this.LoopingSounds = new Dictionary<string, SoundEffectInstance>();
            // Owns a separate content manager rooted at "Content", so songs are released in
            // UnloadContent along with it.
            this.cm = new ContentManager(Game.Services, "Content");
            // Registers itself as the AudioManager service; BackgroundScreen finds it through that
            // service.
            GameHelper.TryAddService<AudioManager>(game.Services,this);
        }

        public override void Initialize()
        {
            base.Initialize();
            if (this.XactName != null) {
                try {
                    this.XactException = null;
                    if (this.WaveBankName == null) {
                        // Unnamed banks default to fixed file names in the same folder as the XACT
                        // project file.
                        this.WaveBankName = Path.Combine(Path.GetDirectoryName(XactName), "Wave Bank.xwb");
                    }
                    if (this.SoundBankName == null) {
                        this.SoundBankName = Path.Combine(Path.GetDirectoryName(XactName), "Sound Bank.xsb");
                    }
                    this.audioEngine = new AudioEngine(XactName);
                    this.waveBank = new WaveBank(this.audioEngine,WaveBankName);
                    this.soundBank = new SoundBank(this.audioEngine,SoundBankName);
                    // One engine update straight away so the banks are processed before the first
                    // cue is played.
                    this.audioEngine.Update();
                } catch (Exception e) {
                    // On failure, whatever was already created is disposed and all three
                    // references are nulled, so later code sees no XACT at all.
                    if (this.audioEngine != null) {
                        this.audioEngine.Dispose();
                    }
                    if (this.waveBank != null) {
                        this.waveBank.Dispose();
                    }
                    if (this.soundBank != null) {
                        this.soundBank.Dispose();
                    }
                    this.audioEngine = null;
                    this.waveBank = null;
                    this.soundBank = null;
                    this.XactException = e;
                }
            }
            // Set even after a failed XACT load, because music and SoundEffect playback do not
            // depend on it.
            isInitialized = true;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            if (this.MusicName!=null) {
                // Only loads the song; playback starts when MusicName is assigned or PlayMusic is
                // called after initialization.
                this.Music=cm.Load<Song>(this.MusicName);
            }
            MediaPlayer.Volume = this.BMVolume;
            MediaPlayer.IsRepeating = true;
        }

        /// <summary>
        /// Releases every instance, the song, the banks and the engine, then removes the component
        /// and its service registration before disposing the content manager.
        /// </summary>
        protected override void UnloadContent()
        {
            MediaPlayer.Stop();
            foreach (SoundEffectInstance sound in PausableSounds) {
                sound.Dispose();
            }
            foreach (SoundEffectInstance sound in UISounds) {
                sound.Dispose();
            }
            foreach (KeyValuePair<string,SoundEffectInstance> kvp in LoopingSounds) {
                kvp.Value.Dispose();
            }
            if (Music!=null) {
                Music.Dispose();
            }
            if (this.waveBank != null) {
                this.waveBank.Dispose();
            }
            if (this.soundBank != null) {
                this.soundBank.Dispose();
            }
            if (this.audioEngine != null) {
                this.audioEngine.Dispose();
            }
            Game.Components.Remove(this);
            GameHelper.RemoveService(Game.Services,typeof(AudioManager),this);
            cm.Dispose();
            base.UnloadContent();
        }

        public override void Update(GameTime gameTime)
        {
            // At most one finished instance per queue is disposed per update, and only from the
            // head. A long sound at the front therefore holds back any finished ones queued behind
            // it until it stops.
            if (0<PausableSounds.Count) {
                SoundEffectInstance s=PausableSounds.Peek();
                if ((s.IsDisposed) || (s.State==SoundState.Stopped)) {
                    if (!s.IsDisposed) {
                        s.Dispose();
                    }
                    PausableSounds.Dequeue();
                }
            }
            if (0<UISounds.Count) {
                SoundEffectInstance s=UISounds.Peek();
                if ((s.IsDisposed) || (s.State==SoundState.Stopped)) {
                    if (!s.IsDisposed) {
                        s.Dispose();
                    }
                    UISounds.Dequeue();
                }
            }
            // Example: three updates in a row that each follow a PlayFX call give
            // framesConsecutive 1, 2, 3; an update with no start resets it to 0.
            if (0<framesSimultaneous) {
                framesConsecutive++;
            } else {
                framesConsecutive=0;
            }
            framesSimultaneous=0;
            if (this.audioEngine!=null) {
                this.audioEngine.Update();
            }
            base.Update(gameTime);
        }

        public void DebugPrint()
        {
        }

        protected override void OnEnabledChanged(Object sender, EventArgs args)
        {
            base.OnEnabledChanged(sender,args);
            // Disabling pauses all sounds and music; enabling resumes them.
            if (!this.Enabled) {
                PauseAll();
            }
            if (this.Enabled) {
                ResumeAll();
            }
        }

        public void OptionsVolumeChanged(Object sender, StandardGameOptions.OptionEventArgs e)
        {
            // The sender must be a StandardGameOptions, or the cast throws an
            // InvalidCastException.
            StandardGameOptions opt=(StandardGameOptions)sender;
            SetVolumes(opt.FXVolume,opt.DLVolume,opt.BMVolume);
        }
        
        public SoundEffectInstance PlayFX(SoundEffect sound, float volume, float pitch)
        {
            SoundEffectInstance effect=sound.CreateInstance();
            // The per-call volume is scaled by the FX setting; for example, 0.8 with FXVolume 0.5
            // plays at 0.4.
            effect.Volume=volume*this.FXVolume;
            effect.Pitch=pitch;
            effect.Play();
            // While disabled the sound is started and then paused at once, so ResumeAll, which
            // resumes only paused instances, picks it up later.
            if (!Enabled) {
                effect.Pause();
            }
            this.PausableSounds.Enqueue(effect);
            framesSimultaneous++;
            return effect;
        }

        public SoundEffectInstance PlayFX(SoundEffect sound)
        {
            // Full volume and unchanged pitch.
            return PlayFX(sound,1F,0F);
        }

        public SoundEffectInstance PlayDL(SoundEffect sound, float volume, float pitch)
        {
            SoundEffectInstance effect=sound.CreateInstance();
            // Scaled by the dialogue volume instead of FX, but queued with the same pausable
            // sounds.
            effect.Volume=volume*this.DLVolume;
            effect.Pitch=pitch; // [-1.0..1.0]
            effect.Play();
            if (!Enabled) {
                effect.Pause();
            }
            this.PausableSounds.Enqueue(effect);
            framesSimultaneous++;
            return effect;
        }

        public SoundEffectInstance PlayDL(SoundEffect sound)
        {
            return PlayDL(sound,1F,0F);
        }

        public SoundEffectInstance PlayUI(SoundEffect sound)
        {
            // Plays at the raw FX volume with no per-call scaling. While disabled the instance is
            // queued without being played, so it stays stopped and Update disposes it.
            SoundEffectInstance effect=sound.CreateInstance();
            effect.Volume=this.FXVolume;
            if (Enabled) {
                effect.Play();
            }
            this.UISounds.Enqueue(effect);
            framesSimultaneous++;
            return effect;
        }

        public SoundEffectInstance PlayLoopingSound(string name, SoundEffect sound, float volume, float pitch)
        {
            SoundEffectInstance effect=sound.CreateInstance();
            // The given volume is used as is, without any of the category volumes.
            effect.Volume=volume;
            effect.Pitch=pitch; // [-1.0..1.0]
            effect.IsLooped=true;
            // Added before playing; Dictionary.Add throws if the name is already in use, so a name
            // has to be stopped before it can be reused.
            LoopingSounds.Add(name,effect);
            effect.Play();
            if (!Enabled) {
                effect.Pause();
            }
            return effect;
        }

        public SoundEffectInstance PlayLoopingSound(string name, SoundEffect sound)
        {
            return PlayLoopingSound(name,sound,1F,0F);
        }

        public bool StopLoopingSound(string name)
        {
            // Stops, disposes and removes the named sound and returns true; for an unknown name it
            // returns false.
            if (LoopingSounds.ContainsKey(name)) {
                LoopingSounds[name].Stop();
                LoopingSounds[name].Dispose();
                LoopingSounds.Remove(name);
                return true;
            }
            return (LoopingSounds.Remove(name));
        }

        public void PlayMusic()
        {
            // Reassigns the current name through the setter, so it only plays if a request is
            // still pending.
            MusicName=_MusicName;
        }

        public void StopMusic()
        {
            // Stops MediaPlayer and also the XACT "BM" and "Music" categories; a failure to get or
            // stop either category is ignored.
            MediaPlayer.Stop();
            if (this.audioEngine!=null) {
                AudioCategory ac;
                try {
                    ac=audioEngine.GetCategory("BM");
                    ac.Stop(AudioStopOptions.Immediate);
                } catch {}
                try {
                    ac = audioEngine.GetCategory("Music");
                    ac.Stop(AudioStopOptions.Immediate);
                } catch {}
            }
        }

        public bool IsPaused
        {
            get {
                return bPaused;
            }
        }

        public void PauseSounds()
        {
            // Marks the paused state that ResumeAll checks. Only instances that are playing are
            // paused, while every looping sound is paused.
            bPaused = true;
            foreach (SoundEffectInstance sound in PausableSounds) {
                if (sound.State==SoundState.Playing) {
                    sound.Pause();
                }
            }
            foreach (KeyValuePair<string,SoundEffectInstance> kvp in LoopingSounds) {
                kvp.Value.Pause();
            }
            AudioCategory ac;
            if (this.audioEngine!=null) {
                try {
                    ac = audioEngine.GetCategory("FX");
                    ac.Pause();
                } catch {}
                try {
                    ac = audioEngine.GetCategory("DL");
                    ac.Pause();
                } catch {}
            }
        }

        public void StopSounds()
        {
            // Stops and disposes every pausable and looping sound and clears both collections; UI
            // sounds and music keep going.
            foreach (SoundEffectInstance sound in PausableSounds) {
                if (sound.State!=SoundState.Stopped) {
                    sound.Stop(true);
                }
                sound.Dispose();
            }
            PausableSounds.Clear();
            foreach (SoundEffectInstance sound in LoopingSounds.Values) {
                if (sound.State!=SoundState.Stopped) {
                    sound.Stop(true);
                }
                sound.Dispose();
            }
            AudioCategory ac;
            if (this.audioEngine!=null) {
                try {
                    ac=audioEngine.GetCategory("FX");
                    ac.Stop(AudioStopOptions.Immediate);
                } catch {}
                try {
                    ac=audioEngine.GetCategory("DL");
                    ac.Stop(AudioStopOptions.Immediate);
                } catch {}
            }
            LoopingSounds.Clear();
        }

        protected void PauseBM()
        {
            MediaPlayer.Pause();
            if (this.audioEngine!=null) {
                AudioCategory ac;
                try {
                    ac=audioEngine.GetCategory("BM");
                    ac.Pause();
                } catch {}
                try {
                    ac = audioEngine.GetCategory("Music");
                    ac.Pause();
                } catch {}
            }
        }

        protected void ResumeBM()
        {
            MediaPlayer.Resume();
            if (this.audioEngine!=null) {
                AudioCategory ac;
                try {
                    ac=audioEngine.GetCategory("BM");
                    ac.Resume();
                } catch {}
                try {
                    ac = audioEngine.GetCategory("Music");
                    ac.Resume();
                } catch {}
            }
        }

        public void PauseAll()
        {
            PauseSounds();
            PauseBM();
        }

        public void ResumeAll()
        {
            // Does nothing unless PauseSounds ran since the last resume. Only instances still
            // paused are resumed, so ones stopped in the meantime stay stopped.
            if (this.bPaused) {
                ResumeBM();
                foreach (SoundEffectInstance sound in PausableSounds) {
                    if (sound.State==SoundState.Paused) {
                        sound.Resume();
                    }
                }
                foreach (KeyValuePair<string,SoundEffectInstance> kvp in LoopingSounds) {
                    if (kvp.Value.State==SoundState.Paused) {
                        kvp.Value.Resume();
                    }
                }
                this.bPaused = false;
            }
        }

        public void SetVolumes(float fxVolume,float dlVolume,float bmVolume)
        {
            this.FXVolume=fxVolume;
            this.DLVolume=dlVolume;
            this.BMVolume=bmVolume;
            // Existing pausable and looping instances are set straight to the FX volume, replacing
            // any per-call volume they started with.
            MediaPlayer.Volume=this.BMVolume;
            foreach (SoundEffectInstance sound in PausableSounds) {
                sound.Volume=this.FXVolume;
            }
            foreach (KeyValuePair<string,SoundEffectInstance> kvp in LoopingSounds) {
                kvp.Value.Volume = this.FXVolume;
            }
            AudioCategory ac;
            if (this.audioEngine!=null) {
                try {
                    ac=audioEngine.GetCategory("FX");
                    // The UI category shares the FX volume; each category lookup is tried on its
                    // own, so a category missing from the project does not stop the rest.
                    ac.SetVolume(fxVolume);
                } catch {}
                try {
                    ac=audioEngine.GetCategory("UI");
                    ac.SetVolume(fxVolume);
                } catch {}
                try {
                    ac=audioEngine.GetCategory("DL");
                    ac.SetVolume(dlVolume);
                } catch {}
                try {
                    ac=audioEngine.GetCategory("BM");
                    ac.SetVolume(bmVolume);
                } catch {}
                try {
                    ac=audioEngine.GetCategory("Music");
                    ac.SetVolume(bmVolume);
                } catch {}
            }
        }

        public void SetVolumes(StandardGameOptions options)
        {
            SetVolumes(options.FXVolume,options.DLVolume,options.BMVolume);
        }

        public void PlayCue(string name)
        {
            // Does nothing when no XACT sound bank was loaded.
            if (this.soundBank != null) {
                this.soundBank.PlayCue(name);
            }
        }

        public Cue GetCue(string name)
        {
            if (this.soundBank != null) {
                return this.soundBank.GetCue(name);
            }
            // Null means no XACT sound bank was loaded.
            return null;
        }
	}
}
