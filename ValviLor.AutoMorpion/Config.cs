using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using ValviLor.GameLib;
using ValviLor.GameLib.Config;

namespace ValviLor.AutoMorpion
{
    /// <summary>
    /// Geometric and other static configuration for this game
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// The main color, for lettering on empty squares
        /// </summary>
        public static readonly Color
            ColorPrimary = Color.DodgerBlue;

        /// <summary>
        /// The secondary color
        /// </summary>
        public static readonly Color
            ColorSecondary = Color.ForestGreen;

        /// <summary>
        /// This will actual be the color of free squares on
        /// the game boards
        /// </summary>
        public static readonly Color
            ColorBackground = Color.AliceBlue;


        /// <summary>
        /// The color of the view of the unselected games
        /// </summary>
        public static readonly Color
            ColorUnselected = Color.Gray;

        /// <summary>
        /// The color of the affected circles, if these moves
        /// were actually made ...
        /// </summary>
        public static readonly Color
            ColorNeutral = Color.LightGray;

        /// <summary>
        /// The color of the letters will be black
        /// </summary>
        public static readonly Color
            ColorNotation = Color.Black;

        /// <summary>
        /// Background lines 
        /// </summary>
        public static readonly Color
            ColorLines = Color.Lerp(ColorBackground, Color.DodgerBlue, 0.1f);

        /// <summary>
        /// The color of the initial moves on the game board
        /// </summary>
        public static readonly Color
            ColorInitialMove = Config.ColorPrimary;

        /// <summary>
        /// The color of the likely targets, with the first color
        /// in the likely sequence
        /// </summary>
        public static readonly Color
            ColorTargetGood1 = Color.SpringGreen;

        /// <summary>
        /// the color of the likely targets, with the second color
        /// in the likely sequence
        /// </summary>
        public static readonly Color
            ColorTargetGood2 = Color.Lime;

        /// <summary>
        /// The color of the unlikely targets, with the first color
        /// in the likely sequence
        /// </summary>
        public static readonly Color ColorTargetBad1 = Color.Red;

        /// <summary>
        /// the color of the unlikely targets, with the second color
        /// in the likely sequence
        /// </summary>
        public static readonly Color ColorTargetBad2 = Color.Black;

        /// <summary>
        /// color of the game HUD
        /// </summary>
        public static readonly Color ColorHud = Color.DodgerBlue;

        /// <summary>
        /// color of the letters that indicate scoring
        /// </summary>
        public static readonly Color ColorScore = ColorSecondary;

        /// <summary>
        /// color of the letters that indicate scoring for legal moves
        /// </summary>
        public static readonly Color ColorLegal = ColorTargetGood1;

        /// <summary>
        /// color of the letters that indicate scoring for Fire moves
        /// </summary>
        public static readonly Color ColorFire = ColorTargetGood2;


        /// <summary>
        /// This value will be used just before the game starts,
        /// to animate the moves that were accepted by the game
        /// as correct ..
        /// </summary>
        public static readonly float TimeInitialMovesAnimInterval = 0.07f;

        /// <summary>
        /// The grid spacing of the background motion (pixels)
        /// </summary>
        public static int CellSpacing = 40;

        /// <summary>
        /// This is the time white blinking star is on, and it starts
        /// to fade out at 1/3 of the time of TwinkleTime ...
        /// </summary>
        public static readonly float TwinkleTime = 6;

        /// <summary>
        /// This is the initial speed, from which the pulse of the
        /// star will be computed; the pulse will be 2/3 of this
        /// value at the end ...
        /// </summary>
        public static readonly float TwinkleSpeed = 0.2f;
    }
}
