/*
 * Holds a game's player options, which are three volume levels clamped to 0..1 and a difficulty,
 * and persists them to a storage container through the GuideManager service. They can be saved
 * either as a fixed binary layout or as XML serialization of the runtime type. Assigning Game
 * registers the instance as the game's StandardGameOptions service, disposes any other registered
 * one and wires the AudioManager to OnAudioChange. The volume setters raise that event only when
 * the clamped value actually changes. Save and load methods reset the guide's failure field,
 * return quietly when no storage device is available, and record exceptions on the guide instead
 * of throwing.
 */
#region Using Statements
using System;
using System.IO;
using System.Xml.Serialization;

using ValviLor.GameLib.Managers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace ValviLor.GameLib.Config {
	
	public class StandardGameOptions :IDisposable {
#pragma warning disable 1591 // lack of comment warning (because they're in the StandardGame class)
		public static string GameTitle = "Sample";
		public static string GameName = "Sample Game";
		public static string Copyright = "Copyright 2010 ValviLor";
#pragma warning restore 1591
		public static bool TrialBlocksStorage;
		public static bool SaveIsInteresting;
		public static string SavedOptionsName = "SavedOptions.xml";
		public static string SavedOptionsContainerName = "Options";

		public event EventHandler<OptionEventArgs> OnAudioChange;

		private Game _Game;
		private float _FXVolume = 0.5f;
		private float _BMVolume = 0.5f;
		private float _DLVolume = 0.5f;

		public class OptionEventArgs :EventArgs {
			private Game game;

			public OptionEventArgs(Game game) {
				this.game = game;
			}

			public Game Game { get { return game; } }
		}

		#region Game Management
		public StandardGameOptions() {
		}

		public void ReconnectAudio() {
			// Clearing the event first drops every earlier subscriber, so repeated calls leave at
			// most the one AudioManager handler; raising it right away pushes the current volumes
			// to the newly attached manager.
			OnAudioChange = null;
			if (Game != null) {
				var am = GameHelper.GetService<AudioManager>(Game.Services);
				if (am != null) {
					OnAudioChange += am.OptionsVolumeChanged;
				}
				if (OnAudioChange != null) {
					OnAudioChange(this, new OptionEventArgs(Game));
				}
			}
		}
		#endregion

		/// <summary>
		/// Game must already be set, since its services are read without a null check.
		/// FileMode.Create truncates any earlier save; on failure the exception goes to FailedSave
		/// and the device is cleared.
		/// </summary>
		public virtual void SaveBinary( PlayerIndex? pi) {
			var guide = GameHelper.GetService<GuideManager>(Game.Services);

			if (guide == null) {
				return;
			}

			guide.FailedSave = null;
			if (guide.GetStorageDevice(pi) == null) {
				return;
			}

			try {
				using (StorageContainer container = guide.OpenSC(pi, SavedOptionsContainerName)) {
					using (FileStream fs = File.Open(Path.Combine(container.Path, SavedOptionsName), FileMode.Create)) {
						using (BinaryWriter bw = new BinaryWriter(fs)) {
							SaveBinary(bw);
						}
					}
				}
			}
			catch (Exception ex) {
				guide.FailedSave = ex;
				guide.ClearStorageDevice(pi);
			}
		}

		/// <summary>
		/// Reads the file SaveBinary writes; a missing file makes File.Open throw, which lands in
		/// FailedLoad and clears the device.
		/// </summary>
		public virtual void LoadBinary(PlayerIndex? pi) {
			var guide = GameHelper.GetService<GuideManager>(Game.Services);

			if (guide == null) {
				return;
			}

			guide.FailedLoad = null;
			if (guide.GetStorageDevice(pi) == null) {
				return;
			}

			try {
				using (StorageContainer container = guide.OpenSC(pi, SavedOptionsContainerName)) {
					using (FileStream fs = File.Open(Path.Combine(container.Path, SavedOptionsName), FileMode.Open)) {
						using (BinaryReader br = new BinaryReader(fs)) {
							LoadBinary(br);
						}
					}
				}
			}
			catch (Exception ex) {
				guide.FailedLoad = ex;
				guide.ClearStorageDevice(pi);
			}
		}

		/// <summary>
		/// Order is FX, DL, BM as 4-byte floats, then difficulty as a 16-bit integer, 14 bytes in
		/// all; LoadBinary reads in exactly this order, so overrides that append fields must mirror
		/// each other.
		/// </summary>
		protected virtual void SaveBinary(BinaryWriter bw) {
			bw.Write(this.FXVolume);
			bw.Write(this.DLVolume);
			bw.Write(this.BMVolume);
			bw.Write((short)Difficulty);
		}

		protected virtual void LoadBinary(BinaryReader br) {
			// Values pass through the property setters, so they are clamped again and may raise
			// OnAudioChange.
			this.FXVolume = br.ReadSingle();
			this.DLVolume = br.ReadSingle();
			this.BMVolume = br.ReadSingle();
			this.Difficulty = (GameDifficulty)br.ReadInt16();
		}

		public virtual void SaveXml(PlayerIndex? pi) {
			var guide = GameHelper.GetService<GuideManager>(Game.Services);
				
			if (guide == null) {
				return;
			}

			guide.FailedSave = null;
			if (guide.GetStorageDevice(pi) == null) {
				return;
			}

			try {
				using (StorageContainer container = guide.OpenSC(pi, SavedOptionsContainerName)) {
					using (FileStream fs = File.Open(Path.Combine(container.Path, SavedOptionsName), FileMode.Create)) {
						// Serializing this.GetType() rather than the base type keeps a subclass's
						// extra public properties; Game is left out by XmlIgnore.
						XmlSerializer serializer = new XmlSerializer(this.GetType());
						serializer.Serialize(fs,this);
						fs.Close();
					}
				}
			}
			catch (Exception ex) {
				guide.FailedSave = ex;
				guide.ClearStorageDevice(pi);
			}
		}
		/// <summary>
		/// Returns a new instance rather than filling this one, which only supplies the type to
		/// deserialize. A missing guide, a missing device or any failure yields null, and unlike
		/// the other loaders a failure here leaves the storage device in place.
		/// </summary>
		public virtual StandardGameOptions LoadXml(Game game, PlayerIndex? pi) {
			var guide = GameHelper.GetService<GuideManager>(game.Services);
			StandardGameOptions sgo;

			if (guide == null) {
				return null;
			}

			guide.FailedLoad = null;
			if (guide.GetStorageDevice(pi) == null) {
				return null;
			}

			try {
				using (StorageContainer container = guide.OpenSC(pi, SavedOptionsContainerName)) {
					using (FileStream fs = File.Open(Path.Combine(container.Path, SavedOptionsName), FileMode.Open)) {
						XmlSerializer serializer = new XmlSerializer(this.GetType());
						sgo = (StandardGameOptions)serializer.Deserialize(fs);
						fs.Close();
						// Setting Game registers the loaded instance as the service and disposes
						// any previously registered options object, which may be the one this
						// method was called on.
						sgo.Game = game;
						return sgo;
					}
				}
			}
			catch (Exception ex) {
				guide.FailedLoad = ex;
			}
			return null;
		}

		/// <summary>
		/// Creates a throwaway T only to choose the serialized type, so the XML is read back as T.
		/// </summary>
		public static StandardGameOptions LoadXml<T>(Game game, PlayerIndex? pi) where T : StandardGameOptions, new() {
			StandardGameOptions option = new T();
			return option.LoadXml(game,pi);
		}

		#region Properties

		[XmlIgnore]
		public virtual Game Game {
			get { return _Game; }
			set {
				// Example: assigning game B disposes any other options registered on B, then
				// registers this instance on B and reconnects audio; assigning null removes the
				// registration from the current game.
				if (value != null) {
					var sgo = GameHelper.GetService<StandardGameOptions>(value.Services);
					if (sgo != null && sgo != this) {
						sgo.Dispose();
					}
				}
				if (_Game != value && value != null) {
					_Game = value;
					GameHelper.TryAddService<StandardGameOptions>(_Game.Services, this);
					ReconnectAudio();
				}
				if (_Game != null && value == null) {
					GameHelper.RemoveService(_Game.Services, typeof(StandardGameOptions), this); 
				}
				_Game = value;
			}
		}
		/// <summary>
		/// Sets and gets the volume of sound effects.
		/// </summary>
		public float FXVolume {
			get { return _FXVolume; }
			set {
				float oldVol = this._FXVolume;
				// Example: setting 1.4 stores 1; if the value was already 1, no event is raised.
				this._FXVolume = MathHelper.Clamp(value, 0, 1);
				if (_FXVolume != oldVol && OnAudioChange != null) {
					OnAudioChange(this, new OptionEventArgs(Game)); //notify that the volume has changed
				}
			}
		}

		/// <summary>
		/// Gets and sets the volume of dialog and speaking.
		/// </summary>
		public float DLVolume {
			get { return _DLVolume; }
			set {
				float oldVol = this._DLVolume;
				this._DLVolume = MathHelper.Clamp(value, 0, 1);
				if (_DLVolume != oldVol && OnAudioChange != null) {
					OnAudioChange(this, new OptionEventArgs(Game)); //notify that the volume has changed
				}
			}
		}
		/// <summary>
		/// Gets and sets the volume of background music.
		/// </summary>
		public float BMVolume {
			get { return _BMVolume; }
			set {
				float oldVol = this._BMVolume;
				this._BMVolume = MathHelper.Clamp(value, 0, 1);
				if (_BMVolume != oldVol && OnAudioChange != null) {
					OnAudioChange(this, new OptionEventArgs(Game)); //notify that the volume has changed
				}
			}
		}

		/// <summary>
		/// Difficulty changes raise no event.
		/// </summary>
		public GameDifficulty Difficulty { get; set; }
		#endregion

		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only detaches from the game, which unregisters this instance as the service.
		/// </summary>
		protected void Dispose(bool disposing) {
			if (disposing) {
				if (this.Game != null) {
					this.Game = null;	
				}
			}
		}
	}
}
