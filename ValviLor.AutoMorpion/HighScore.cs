using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

using ValviLor.GameLib;
using ValviLor.GameLib.Config;
using ValviLor.GameLib.Managers;

namespace ValviLor.AutoMorpion
{
	/// <summary>
	/// Keeps a list of all your games in order by moves and no seconds
	/// But keeps your name there more than once
	/// </summary>
	public class HighScore
	{
		#region constructor
		/// <summary>
		/// Registers itself as a service so other screens can look it up; a second HighScore built
		/// on the same Game would make AddService throw for the duplicate type.
		/// </summary>
		public HighScore(Game game)
		{
			Game = game;
			game.Services.AddService(typeof(HighScore), this);
			
			narrow = DrawHelper.SmallScreen(Game.GraphicsDevice);
		}
		#endregion
	
		#region IO

		public void Load()
		{
			GuideManager gm = GameHelper.GetService<GuideManager>(Game.Services);

			// Clearing first means any early return or failed read leaves Scores null, and Update
			// then starts a fresh list.
			Scores = null;
			if ((gm == null) || (gm.GetStorageDevice(null) == null)) return;

			using (StorageContainer container = gm.OpenSC(null, ContainerName))
			{
				if (container == null)
				{
					gm.FailedLoad = gm.GuideException;
					return;
				}

				try
				{
					string filePath = Path.Combine(container.Path, HSName);
					// FileMode.Open throws when no file exists yet; the catch records that as
					// FailedLoad and Scores stays null.
					using (FileStream stream = File.Open(filePath, FileMode.Open))
					{
						XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<Entry>));
						Scores = (List<Entry>)xmlSerializer.Deserialize(stream);
						stream.Close();
					}
				}
				catch (Exception exception)
				{
					gm.FailedLoad = exception;
				}
			}
		}
		public void Save()
		{
			// Nothing is written until a game has been ranked or a table loaded, so an empty
			// session never overwrites the file.
			if (Scores == null) return;

			GuideManager gm = GameHelper.GetService<GuideManager>(Game.Services);
			if ((gm == null) || (gm.GetStorageDevice(null) == null)) return;

			using (StorageContainer container = gm.OpenSC(null, ContainerName))
			{
				if (container == null)
				{
					gm.FailedSave = gm.GuideException;
					return;
				}

				try
				{
					string filePath = Path.Combine(container.Path, HSName);
					// FileMode.Create truncates an existing file, so the whole table is rewritten
					// on each save.
					using (FileStream stream = File.Open(filePath, FileMode.Create))
					{
						XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<Entry>));
						xmlSerializer.Serialize(stream, Scores);
						stream.Close();
					}
				}
				catch (Exception exception)
				{
					gm.FailedSave = exception;
				}
			}
		}
		#endregion

		#region operations
		/// <summary>
		/// Update the HighScore and return if the player made a high score after a game
		/// </summary>
		/// <returns>HighScore</returns>
		public NewHighScore Update(PlayHost.SaveStruct thisGame)
		{
			GuideManager gm = GameHelper.GetService<GuideManager>(Game.Services);
			if ((gm == null) || (gm.GetStorageDevice(null) == null))
				return NewHighScore.Boring;

			if (Scores == null) Scores = new List<Entry>(MaxAnyone + MaxMine);

			// see what our current SPs are for this player and anyone
			int playerPB = 0;
			// Starting at zero means the first qualifying game in an empty table always beats
			// these bests.
			int anyonePB = 0;
			long playerPBGame = 0;
			long anyonePBGame = 0;
			foreach (Entry score in Scores)
			{
				// Bests are taken before this game is added, so the result compares against the
				// table as it stood.
				if (score.GamerTag == thisGame.GamerTag)
					if (playerPB < score.MoveCount)
					{
						playerPB = score.MoveCount;
						playerPBGame = score.GameID;
					}
				if (anyonePB < score.MoveCount)
				{
					anyonePB = score.MoveCount;
					anyonePBGame = score.GameID;
				}
			}

			// Remove an old entry of the same game if it exists
			RemoveEntry(thisGame.GameID);

			// Add this game to the games
			if (8 < thisGame.MoveCount) // if 8 or less moves, dont enter
			{
				Entry newGame = new Entry();
				newGame.GamerTag = thisGame.GamerTag;
				newGame.GameVariant = thisGame.GameVariant;
				newGame.SecondsGame = thisGame.SecondsGame;
				newGame.MoveCount = thisGame.MoveCount;
				newGame.SavedTime = thisGame.SavedTime;
				newGame.GameID = thisGame.GameID;
				Scores.Add(newGame);
			}
			// Get all games of this variant
			var variantEntries = from score in Scores
					where score.GameVariant == thisGame.GameVariant
					orderby score.MoveCount, score.SecondsGame descending
					select score;
			// Get this player's games of this variant
			var playerEntries = from score in variantEntries
					where (score.GamerTag == null)||(score.GamerTag == thisGame.GamerTag)
					orderby score.MoveCount, score.SecondsGame descending
					select score;
			// Delete all games from my list
			// that are space theived by other people
			// and include me twice so I can't be locked out of the HighScore
			long kick1 = 0;
			long kick2 = 0;
			// variantEntries and playerEntries are lazy queries, so each Count() re-reads Scores as it
			// is at that moment. When both caps are exceeded, this player's lowest-move game
			// (first in ascending order) is marked for removal.
			if (MaxAnyone < variantEntries.Count() && 
				MaxMine < playerEntries.Count())
			{
				kick1 = playerEntries.First().GameID;
			}
			// Only when both counts exceed their caps by two is the second lowest also taken; e.g.
			// 12 variant entries with 5 of this player's removes two, 11 with 4 removes one.
			if (MaxAnyone < variantEntries.Count()-1 && 
				MaxMine < playerEntries.Count()-1)
			{
				kick2 = playerEntries.ElementAt(1).GameID;
			}
			// Kicks are removed only after both are chosen, since removing earlier would change
			// what the lazy queries return. A GameID of 0 is treated as "no kick".
			if (kick1!=0) RemoveEntry(kick1);
			if (kick2!=0) RemoveEntry(kick2);

			// was this game posted (not too short and not booted off the list)
			bool thisGameIn = false;
			foreach (Entry score in Scores)
				if (score.GameID == thisGame.GameID)
					thisGameIn = true;

			// Figure out the new high score status
			if (anyonePB < thisGame.MoveCount)
				if (thisGameIn && anyonePBGame != thisGame.GameID)
					return NewHighScore.HighScore;
			// Reached only when the game was not a record for anyone; it must also survive
			// trimming and differ from the previous best game's id.
			if (playerPB < thisGame.MoveCount)
				if (thisGameIn && playerPBGame != thisGame.GameID)
					return NewHighScore.PersonalBest;
			return NewHighScore.Boring;
		}

		/// <summary>
		/// Remove the game from the table if it exists
		/// </summary>
		/// <param name="GameID">id of game</param>
		private void RemoveEntry(long GameID)
		{
			if (Scores == null)
				return;
			// Iterates backwards so RemoveAt does not skip the element that shifts into the
			// removed slot; every entry with the id goes.
			for (int i = Scores.Count - 1; 0 <= i; i--)
				if (Scores[i].GameID == GameID)
					Scores.RemoveAt(i);
		}

		/// <summary>
		/// Update the HighScore and return if the player made a high score after a game
		/// </summary>
		/// <returns>HighScore</returns>
		public NewHighScore Update()
		{
			// Add eligible game to HighScore registry
			PlayHost host = GameHelper.GetService<PlayHost>(Game.Services);
			if (host == null)
				return NewHighScore.Boring;

			PlayHost.SaveStruct thisGame = host.PlaySave();
			return Update(thisGame);
		}

		/// <summary>
		/// Reload since someone changed guide
		/// </summary>
		public void Reload()
		{
			// Reload HighScore since someone changed guide
			Scores = null;
			Load();
		}

		public void DeleteAll()
		{
			Scores= null;

			GuideManager gm = GameHelper.GetService<GuideManager>(Game.Services);
			if ((gm == null) || (gm.GetStorageDevice(null) == null))
				return;

			using (StorageContainer container = gm.OpenSC(null, ContainerName))
			{
				if (container == null)
				{
					gm.FailedDelete = gm.GuideException;
					return;
				}

				try
				{
					string filePath = Path.Combine(container.Path, HSName);
					File.Delete(filePath);
				}
				catch (Exception exception)
				{
					gm.FailedDelete = exception;
				}
			}
		}

		/// <summary>
		/// Translate to a common array of strings so that
		/// 2 and 4 lines of moves
		/// and the HighScore screen can use the same code
		/// </summary>
		/// <returns>Array of strings</returns>
		public string[] AsStrings()
		{
			if (Scores == null)
				return null;

			// ++inx runs as ToArray enumerates, so it numbers rows 1, 2, 3 in the sorted order.
			int inx = 0; // needed by closure inside the LINQ
			// Unlike Update's trimming, this lists all variants, highest move count first, ties
			// broken by fewer seconds.
			return (from score in Scores
							orderby score.MoveCount descending, 
								score.SecondsGame
							select string.Format(
								(narrow) ?
									Texts.HighScoreFormatNarrow :
									Texts.HighScoreFormat,
								(score.GamerTag == null) ?
									GameLibText.Someone : 
									score.GamerTag,
								score.MoveCount,
								(int)score.SecondsGame,
								score.GameVariant,
								score.SavedTime.GetDateTimeFormats('d')[0],
								++inx)).ToArray();
		}
		#endregion

		#region statics and constatns
		/// <summary>
		/// Number of all game entries allowed
		/// </summary>
		public readonly int MaxAnyone = 10;

		/// <summary>
		/// Max number of games per same player
		/// </summary>
		public readonly int MaxMine = 3;

		/// <summary>
		/// High Score file name
		/// </summary>
		public static readonly string HSName = "HS.xml";
		#endregion

		#region members

		/// <summary>
		/// the list of scores
		/// </summary>
		public List<Entry> Scores;
		/// <summary>
		/// A struct copied by value; XmlSerializer writes only these public properties, so renaming
		/// one changes the saved file format.
		/// </summary>
		public struct Entry
		{
			public string GamerTag { get; set; }
			public PlayHost.GameVariant GameVariant { get; set; }
			public float SecondsGame { get; set; }
			public int MoveCount { get; set; }
			public DateTime SavedTime { get; set; }
			public long GameID { get; set; }
		}
		public string ContainerName = StandardGameOptions.SavedOptionsContainerName;

		/// <summary>
		/// result of a game against the high score list
		/// </summary>
		public enum NewHighScore
		{
			/// <summary>
			/// Numeric values are stored as they stand; HighScore outranks PersonalBest.
			/// </summary>
			Boring = 0,
			PersonalBest = 1,
			HighScore = 2,
		}

		private Game Game;
		private bool narrow;
		#endregion
	}
}
