/*
 * Stores and reads game saves as XML files named from a game ID, inside a "Saved Games" storage
 * container on one controller's storage device. Each entry point first fetches the GuideManager
 * service and gives up when it or the device is missing, then opens the container through OpenSC
 * and uses XmlSerializer on PlayHost.SaveStruct. Errors are not thrown to callers: they are stored
 * in GuideManager's FailedSave or FailedLoad and signalled by false or null. LoadGameList reads
 * every matching file and deletes any it cannot read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using ValviLor.GameLib;
using ValviLor.GameLib.Managers;
using System.Xml.Serialization;

namespace ValviLor.AutoMorpion
{
	static class LoadSave
	{
		public static readonly string ContainerName = "Saved Games";

		/// <summary>
		/// For ID 42 this gives "SG42.xml" in the container folder, which matches the "SG*.xml"
		/// pattern LoadGameList scans. A null container yields null, which callers treat as
		/// failure.
		/// </summary>
		public static string SaveFileName( StorageContainer sc, long GameID )
		{
			if( sc == null ) return null;
			return Path.Combine( sc.Path, "SG" + GameID.ToString( ) + ".xml" );
		}

		/// <summary>
		/// Returns true only after the file has been written; any exception ends in false, with the
		/// exception kept in FailedSave.
		/// </summary>
		public static bool SaveGame( Game game, PlayerIndex pi, PlayHost.SaveStruct save )
		{
			GuideManager gm = GameHelper.GetService<GuideManager>( game.Services );
			if( gm == null || gm.GetStorageDevice( pi ) == null ) return false;
			try
			{
				using( StorageContainer sc = gm.OpenSC( pi, ContainerName ) )
				{
					if( sc == null )
					{
						// With no container there is no exception to catch, so the guide's own
						// exception is copied in as the failure cause.
						gm.FailedSave = gm.GuideException;
						return false;
					}

					string file = SaveFileName( sc, save.GameID );
					if( file == null ) return false;
					// FileMode.Create overwrites an earlier save with the same game ID.
					using( FileStream target = File.Open( file, FileMode.Create ) )
					{
						XmlSerializer xss = new XmlSerializer( typeof( PlayHost.SaveStruct ) );
						xss.Serialize( target, save );
						target.Close( );
					}
				}
			}
			catch( Exception ex )
			{
				gm.FailedSave = ex;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Null means no device, no container, or a read failure. A missing file makes File.Open
		/// throw, which lands in FailedLoad.
		/// </summary>
		public static PlayHost.SaveStruct? LoadGame( Game game, PlayerIndex pi, long GameID )
		{
			GuideManager gm = GameHelper.GetService<GuideManager>( game.Services );
			if( gm == null || gm.GetStorageDevice( pi ) == null ) return null;
			try
			{
				using( StorageContainer sc = gm.OpenSC( pi, ContainerName ) )
				{
					// A null container from OpenSC reaches this call and comes back as a null
					// path, ending the load.
					string file = SaveFileName( sc, GameID );
					if( file == null ) return null;
					using( FileStream target = File.Open( file, FileMode.Open ) )
					{
						XmlSerializer xss = new XmlSerializer( typeof( PlayHost.SaveStruct ) );
						PlayHost.SaveStruct saved = (PlayHost.SaveStruct)xss.Deserialize( target );
						target.Close( );
						return saved;

					}
				}
			}
			catch( Exception ex )
			{
				gm.FailedLoad = ex;
				return null;
			}
		}

		/// <summary>
		/// Returns null when there is no device or the container step throws, but returns an empty
		/// array when the container could not be opened.
		/// </summary>
		public static PlayHost.SaveStruct[] LoadGameList( Game game, PlayerIndex pi )
		{
			GuideManager gm = GameHelper.GetService<GuideManager>( game.Services );
			if( gm == null || gm.GetStorageDevice( pi ) == null ) return null;
			// 50 is only the starting capacity; the list grows past it.
			List<PlayHost.SaveStruct> saves = new List<PlayHost.SaveStruct>( 50 );
			try
			{
				using( StorageContainer sc = gm.OpenSC( pi, ContainerName ) )
				{
					if( sc == null )
					{
						gm.FailedLoad = gm.GuideException;
					}
					else
					{
						string[] files = Directory.GetFiles( sc.Path, "SG*.xml" );
						foreach( string filename in files )
						{
							// The try around each file keeps one bad save from ending the whole
							// scan.
							try
							{
								using( FileStream target = File.Open( Path.Combine( sc.Path, filename ), FileMode.Open ) )
								{
									XmlSerializer xss = new XmlSerializer( typeof( PlayHost.SaveStruct ) );
									PlayHost.SaveStruct saved = (PlayHost.SaveStruct)xss.Deserialize( target );
									saves.Add( saved );
									target.Close( );
								}
							}
							catch( Exception ex )
							{
								// An unreadable file is recorded and deleted; errors from the
								// delete are swallowed so the scan continues.
								gm.FailedLoad = ex;
								try
								{
									File.Delete( Path.Combine( sc.Path, filename ) );
								}
								catch { }
							}
						}
					}
				}
			}
			catch( Exception ex )
			{
				gm.FailedLoad = ex;
				return null;
			}
			return saves.ToArray( );
		}
	}
}
