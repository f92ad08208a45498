/*
 * Runs the rules and input handling for a dot-and-line solitaire on a 200-by-200 grid, where each
 * move fills one empty point that completes a straight run of VariantDistance+1 occupied points in
 * one of four line directions. Board cells carry a score and direction bits for the line segments
 * leaving them; MakeMove writes those bits and IsLegalMove reads them, while CalcTargetRanges
 * bounds the area that CalcLegalMoves scans. Update advances the play clock and idle prompts, then
 * UpdateInput drives a state machine of aiming, moving the cursor, cycling candidate moves at the
 * cursor, and committing or undoing them. After any board change, CalcTargetRanges must run before
 * CalcLegalMoves. Initialize must run before Update or PlaySave because it fetches the audio,
 * screen and random services.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices; 
using ValviLor.GameLib; 
using ValviLor.GameLib.Managers;
using ValviLor.GameLib.Config;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;

namespace ValviLor.AutoMorpion
{
    /* This game component manages everything that goes on between the control input and the display output.
     * In GameState terminology, this is the state between graphics and output. 
     * There are no output Sprites Here, so there Graphics is empty.
     */
    public class PlayHost
    : GameComponent
    {
        /* The GameState is usually expressed as a context.
         */
        public const byte InitialScore = 255;
        /// <summary>
        /// Score given to candidates in Legal; being one below InitialScore lets UpdateInput's Yo
        /// test, which requires a score above 0 and below this, pick out only cells filled by
        /// played moves.
        /// </summary>
        public const byte WhateverScore = InitialScore-1;
        public const byte EmptyScore = 0;
        /// <summary>
        /// IsLegalMove accepts only points 6..194, so line scans that reach at most 4 cells from a
        /// point stay inside the array.
        /// </summary>
        public const int BoardSize = 200;
        
        public GameVariant Variant;

        /// <summary>
        /// Milliseconds from local DateTime ticks; set on creation, restored from a save, and
        /// renewed when undo drops more than six moves below HighestMoves.
        /// </summary>
        public long GameID;
        public int HighestMoves;

        /// <summary>
        /// 3 for T4 and D4, otherwise 4; a line spans VariantDistance+1 points.
        /// </summary>
        public int VariantDistance;
        /// <summary>
        /// True for D4 and D5; IsLegalMove then also forbids a line that touches a parallel line
        /// end to end.
        /// </summary>
        public bool VariantDisjoint;

        /* Current State of the Board. Where there is a cell, it 
         * has either the score 0 for empty and 1 or higher for an occupied Cell. Only occupied Cells have Directions recorded.
         */
        public Cell[,] Board;
        /// <summary>
        /// Every legal move CalcLegalMoves finds inside the scan box; one point can appear several
        /// times with different directions or offsets.
        /// </summary>
        public List<Move> Legal;
        /// <summary>
        /// Played moves in order; replaying them through MakeMove rebuilds the board for undo and
        /// resume.
        /// </summary>
        public List<Move> Moves;
        /// <summary>
        /// Recounted whenever the cursor or the board changes; Fire cycling takes LInx modulo this
        /// value.
        /// </summary>
        public byte TargetLegalMoveCount; // number of legal moves at the Target point
        /// <summary>
        /// The candidate selected in Fire state, which the next direction input commits.
        /// </summary>
        public Move TargetLegalMove;  // best starting point to look for the target legal move

        /// <summary>
        /// Bounding box of occupied cells widened by 4 and clamped to 6..194; it limits both the
        /// legal-move scan and cursor travel.
        /// </summary>
        public Point TargetMin; // bounding box of subtle clues for the location of the target location
        public Point TargetMax;
        public Point Target; // current target location
        /// <summary>
        /// Cue names passed to the audio manager's PlayCue.
        /// </summary>
        const string TargetMove = "TargetMove";
        const string TargetChange = "TargetChange";
        const string TargetNoLegal = "TargetNoLegal";
        const string FireCommit = "FireCommit";
        const string FireUndo = "FireUndo";
        const string Yo = "Yo";
        const string Slow = "Slow";
        /// <summary>
        /// Number of starting dots; Update uses it to set the length of the opening animation
        /// period.
        /// </summary>
        public int InitialMoveTotalCount;
        public float SecondsGameTime;
        public bool ClockRunning;

        /// <summary>
        /// Indexed by the byte value of a single direction; only the eight single-bit entries are
        /// filled, and every other index holds None.
        /// </summary>
        public static Direction[] OppositeDir;

	public static void InitOppositeDir()
	{
            OppositeDir = new Direction[256];
            OppositeDir[(byte)Direction.North] = Direction.South;
            OppositeDir[(byte)Direction.NorthEast] = Direction.SouthWest;
            OppositeDir[(byte)Direction.East] = Direction.West;
            OppositeDir[(byte)Direction.SouthEast] = Direction.NorthWest;
            OppositeDir[(byte)Direction.South] = Direction.North;
            OppositeDir[(byte)Direction.SouthWest] = Direction.NorthEast;
            OppositeDir[(byte)Direction.West] = Direction.East;
            OppositeDir[(byte)Direction.NorthWest] = Direction.SouthEast;
        }
        

        /// <summary>
        /// One bit per direction, so one byte records every segment direction at a cell.
        /// </summary>
        [Flags]
        public enum Direction : byte
        {
            None = 0,
            North      = 1,
            NorthEast  = 2,
            East       = 4,
            SouthEast  = 8,
            South      = 16,
            SouthWest  = 32,
            West       = 64,
            NorthWest  = 128             
        }
        /// <summary>
        /// The eight single directions clockwise from North, used to split a combined value in
        /// ToString.
        /// </summary>
        public static Direction[] SingleDir = { 
            Direction.North, Direction.NorthEast, Direction.East, Direction.SouthEast, 
            Direction.South, Direction.SouthWest, Direction.West, Direction.NorthWest };
        /// <summary>
        /// Four directions suffice because each line in the other four is the same line read from
        /// its other end; offsets 0..VariantDistance cover every position the new point can take
        /// along it.
        /// </summary>
        public static Direction[] LegalDir = { 
            Direction.East, Direction.South, Direction.NorthEast, Direction.SouthEast };
        /// <summary>
        /// Joins the names of the set bits with '+', e.g. North|East gives "North+East"; with no
        /// bits set it gives "None".
        /// </summary>
        public static string ToString(Direction dir)
        {
	    string S = "";
            foreach (Direction single in SingleDir)
                if ((single & dir) != 0)
                {
                    S += single.ToString() + "+";
                }
            if (S == "") S = "None";
            else S = S.Trim(new char[] { '+' } );
            return S;
        }
        /// <summary>
        /// Unit grid step for a single direction, with y growing southward; None or a combination
        /// of bits leaves both offsets at 0.
        /// </summary>
        internal static void DirectionOffsets(Direction dir, out int offsX, out int offsY)
        {
	    offsX = 0;
            offsY = 0;
            if (dir == Direction.North) offsY = -1;
                else if (dir == Direction.NorthEast) { offsY = -1; offsX = +1; }
                else if (dir == Direction.East) offsX = +1;
                else if (dir == Direction.SouthEast) { offsY = +1; offsX = +1; }
                else if (dir == Direction.South) offsY = +1;
                else if (dir == Direction.SouthWest) { offsY = +1; offsX = -1; }
                else if (dir == Direction.West) offsX = -1;
                else if (dir == Direction.NorthWest) { offsY = -1; offsX = -1; }
        }

        /* Strucutural define of a game state. No references to elements outside the game. */
        public struct SaveStruct {
            public long GameID { get ; set ; }
            public string GamerTag { get ; set ; }
            public GameVariant GameVariant  { get ; set ; }
            public float SecondsGame  { get ; set ; }
            public int MoveCount  { get ; set ; }
            /// <summary>
            /// The whole move list; loading replays it, so board cells are not stored.
            /// </summary>
            public Move[] Moves { get ; set ; }
            public DateTime SavedTime { get ; set ; }
        }
	
	public enum GameVariant { T5 = 0, D5 = 1, T4 = 2, D4 = 3 }

        /// <summary>
        /// Score is 0 when empty, InitialScore for a starting dot, or the 1-based number of the
        /// move that placed it. An interior point of a line carries both the line's direction bit
        /// and its opposite.
        /// </summary>
        public struct Cell
        {
            public byte Score;
            public Direction Directions;
            public Cell(byte Score, Direction Directions)
            {
                this.Score = Score;
                this.Directions = Directions;
            }
            public override string ToString()
            {
                return "Cell(" + Score + "," + Directions.ToString() + ")";
            }
        }
        /* A legal or played move */
        public struct Move
        {
            public byte Score;
            public Direction Direction;
            /// <summary>
            /// Points of the line before the new point: the line runs from Offset steps back to
            /// VariantDistance-Offset steps ahead in Direction.
            /// </summary>
            public byte Offset;
            public Point Location;
 
            /// <summary>
            /// LookUpMove overwrites this with the index among the Legal moves at Target, not the
            /// position in Legal.
            /// </summary>
            public byte LInx; // scratch. index into Legal array.
            public Move(int X, int Y, byte Score, Direction Direction, byte Offset, byte LInx) 
            {
                this.Score = Score;
                this.Direction = Direction;
                this.Offset = Offset;
                this.Location = new Point(X,Y);
                this.LInx = LInx;
            }
            public override string ToString()
            {
                // Produces text such as 4(1 East)@104,102.
                return Score.ToString() + "("+Offset+" " + PlayHost.ToString(this.Direction) + ")@" + Location.X + "," + Location.Y ;
            }
            /// <summary>
            /// Left out of XML so a move's position is stored only once, through Location.
            /// </summary>
            [XmlIgnore]
            public int X { get { return Location.X; } set { Location.X = value; } }
            [XmlIgnore]
            public int Y { get { return Location.Y; } set { Location.Y = value; } }
            public bool At(Point p)
            {
                return Location == p;
            }
            public bool At(int x, int y)
            {
                return (x == Location.X && y == Location.Y);
            }
        }

        /// <summary>
        /// Declaration order matters: comparisons with GameOver treat Initial, NotMe and GameOver
        /// as non-playing and every later state as active.
        /// </summary>
        public enum InputState
        {
            Initial,
            NotMe,  // watching another, not my game
            GameOver, // end of game, can do no more, reason must be stored as text for later display
            Debug,
            Aim,
            Move,
            Fire,
        }
        public delegate void OneCell(int x, int y);      
        public InputState GetInputState() { return stateCurrent; }
        public InputState GetInputState(out float SinceLastChange) 
        { SinceLastChange = stateSinceLastChange; return stateCurrent; }
        /// <summary>
        /// Enables the controller-disconnect manager when moving from a non-playing state into an
        /// active one and disables it on the reverse move. The constructor's Initial-to-Initial
        /// call crosses nothing, so the still-unset cdm is not touched.
        /// </summary>
        public void SetInputState(InputState newState)
        {
            if (stateCurrent <= InputState.GameOver && InputState.GameOver < newState) cdm.Enabled = true;
            if (InputState.GameOver < stateCurrent && newState <= InputState.GameOver) cdm.Enabled = false;
            stateCurrent = newState;
            stateSinceLastChange = 0.0f;
        }
        InputState stateCurrent;
        float stateSinceLastChange;
        /// <summary>
        /// Seconds without a state change before the Slow cue; it starts at 60 and is redrawn
        /// between 160 and 200 after each cue.
        /// </summary>
        float SlowSpeak = 60;
        float SlowTime;
	
        /// <summary>
        /// am, screen and random are fetched in Initialize rather than in the constructor.
        /// </summary>
        AudioManager am;
        Random random;
        PlayScreen screen;
        ControllerDisconnectManager cdm;

        /* Costruct the PlayHost. Two alternative forms - either a new game of the given variant
	 * or a resumed game.
	 */
        public PlayHost(Game game, GameVariant Variant)
            : base(game)
        {
	    this.Variant = Variant;
            Board = new Cell[BoardSize,BoardSize];
            Legal = new List<Move>(BoardSize);
            Moves = new List<Move>(BoardSize);
	    InitOppositeDir();
            VariantDistance   = Variant == GameVariant.D4 || Variant == GameVariant.T4 ? 3 : 4;
            VariantDisjoint = Variant == GameVariant.D4 || Variant == GameVariant.D5;

            // Order matters: CalcLegalMoves scans only inside the ranges and counts the candidates
            // at Target, so the board, the cursor and the ranges must be set first.
            SetInitialBoard();
            CenterTarget();
            CalcTargetRanges();
            CalcLegalMoves();
            SetInputState(InputState.Initial);
            // Registers this host as a game service; Dispose removes the registration.
            game.Services.AddService(typeof(PlayHost), this);
            cdm = GameHelper.GetService<ControllerDisconnectManager>(game.Services);
            GameID = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            HighestMoves = 0;
        }

        /// <summary>
        /// Chains to the new-game constructor, which lays out the starting dots, then replaces
        /// Moves with the saved list and replays it.
        /// </summary>
        public PlayHost(Game game, SaveStruct saved)
            : this(game, saved.GameVariant)
        {
            SecondsGameTime = saved.SecondsGame;
            Moves = new List<Move>(saved.Moves);
            ReconstructBoard();
            GameID = saved.GameID;
            HighestMoves = Moves.Count;

            // ReconstructBoard leaves the state at Fire, so a resumed game is switched to Aim.
            SetInputState(InputState.Aim);
            // MakeMove set this flag for each replayed move; it is cleared so that only moves made
            // after loading set it again.
            StandardGameOptions.SaveIsInteresting = false;
        }

        /// <summary>
        /// Copies the move list into an array; GamerTag comes from the screen fetched in
        /// Initialize.
        /// </summary>
        public SaveStruct PlaySave()
        {
            SaveStruct S = new SaveStruct() 
	    {
		GameVariant = Variant,
		SecondsGame = SecondsGameTime,
                MoveCount = Moves.Count,
		Moves = Moves.ToArray(),
                GamerTag = screen.GetGamertag(),
                SavedTime = DateTime.Now,
                GameID = this.GameID
            };
            return S;
        }

        void SetInitialBoard()
        {
            Cell free = new Cell(EmptyScore, Direction.None);
            ForAllSquare(delegate(int x, int y) { Board[x, y] = free; }  );
            Cell inital = new Cell(InitialScore, Direction.None);
            int n;
	    int M = 100;
	    // Lines of five use a cross in a 10-by-10 box: rows and columns 3 and 6, plus the edge
	    // caps from 3 to 6. After overlaps this leaves 36 dots at 100..109.
	    if (VariantDistance == 4)
	    {
                for (n = 0; n <= 3; n++)
                {
		    Board[n+M,3+M] = Board[n+M,6+M] = Board[9-n+M,3+M] = Board[9-n+M,6+M] = inital;
		    Board[3+M,n+M] = Board[6+M,n+M] = Board[3+M,9-n+M] = Board[6+M,9-n+M] = inital;
                }
                for (n = 3; n <= 6; n++)
                {
		    Board[M,n+M] = Board[n+M,M] = Board[9+M,n+M] = Board[n+M,9+M] = inital;
                }
            }
            else
            {
                // Lines of four use the same shape in a 7-by-7 box: rows and columns 2 and 4, plus
                // the middle point of each edge. This gives 24 dots at 100..106.
                for (n = 0; n <= 2; n++)
                {
		    Board[n+M,2+M] = Board[+n+M,4+M] = Board[6-n+M,2+M] = Board[-n+6+M,4+M] = inital;
		    Board[2+M,n+M] = Board[+4+M,n+M] = Board[2+M,6-n+M] = Board[4+M,6-n+M] = inital;
                }
                Board[M,3+M] = Board[3+M,M] = Board[6+M,3+M] = Board[3+M,6+M] = inital;
	    }
            InitialMoveTotalCount = 0;
            ForAllSquare(delegate(int x, int y) { InitialMoveTotalCount += (Board[x, y].Score == InitialScore) ? 1 : 0; });
        }
        /// <summary>
        /// Puts the cursor at (105,105), inside the starting cross for both sizes.
        /// </summary>
        public void CenterTarget()
        {
            Target = new Point(105, 105);
        }
        public override void Initialize()
        {
            base.Initialize();
            am = GameHelper.GetService<AudioManager>(Game.Services);
            screen = GameHelper.GetService<PlayScreen>(Game.Services);
            random = GameHelper.GetService<Random>(Game.Services);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                GameHelper.RemoveService(Game.Services, typeof(PlayHost), this);
                // XNA's Dispose took a component out of the game; MonoGame's leaves it running.
                Game.Components.Remove(this);
            }
        }

        /// <summary>
        /// Scans each point from TargetMin up to but not including TargetMax, in each LegalDir and
        /// with each offset. Every passing combination becomes a separate candidate. LInx takes the
        /// count of Target candidates found so far, so at Target it runs 0, 1, 2, and so on.
        /// </summary>
        void CalcLegalMoves()
        {
            Legal.Clear();
            TargetLegalMoveCount = 0;
            for (int x = TargetMin.X; x < TargetMax.X; x++)
            {
                for (int y = TargetMin.Y; y < TargetMax.Y; y++)
                {
                    foreach (Direction dir in LegalDir)
                    {
                        for (byte o = 0; o <= VariantDistance; o++)
                        {
                            if (IsLegalMove(x,y,dir,o))
                            {
                                Move M = new Move(x, y, WhateverScore, dir, o, TargetLegalMoveCount);
                                Legal.Add(M);
				if (Target.X == x && Target.Y == y)
                                    TargetLegalMoveCount++;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The widening of 4 matches the farthest a line reaches from its new point. Example: the
        /// five-point start at 100..109 gives TargetMin (96,96) and TargetMax (113,113). On an
        /// empty board the seeds 190 and 10 yield an inverted box, so nothing is scanned.
        /// </summary>
        void CalcTargetRanges()
        {
            int minY = 190; int minX = minY;
            int maxY = 10;  int maxX = maxY;
            ForAllSquare(delegate(int x, int y) 
	    {
                if (Board[x, y].Score != EmptyScore)
                {
                    if (x < minX) minX = x;
                    if (y < minY) minY = y;
                    if (maxX < x) maxX = x;
                    if (maxY < y) maxY = y;               
                }
            });
            TargetMin = new Point(MathHelp.Clamp(minX - 4, 6, 194),
                                  MathHelp.Clamp(minY - 4, 6, 194));
            TargetMax = new Point(MathHelp.Clamp(maxX + 4, 6, 194),
                                  MathHelp.Clamp(maxY + 4, 6, 194));
        }
        /// <summary>
        /// Recounts the candidates at Target from the existing Legal list without rescanning the
        /// board.
        /// </summary>
        void CountLegalMoves()
        {
            TargetLegalMoveCount = 0;
            foreach (Move M in Legal)
            {
                if (M.At(Target))
	            TargetLegalMoveCount++;
            }
        }
        /// <summary>
        /// Checks the line from offs steps back to VariantDistance-offs steps ahead in dir.
        /// Example: East with offs 1 and distance 4 at (x,y) tests x-1..x+2 in the loop, then x+3.
        /// </summary>
        public bool IsLegalMove(int x, int y, Direction dir, byte offs)
        {
            int offsX;
	    int offsY;
            if (x < 6 || 194 < x || y < 6 || 194 < y) return false;
            if (Board[x, y].Score != EmptyScore) return false;
            DirectionOffsets(dir, out offsX, out offsY);

            int n;
            // non-dots and directional flags in the right direction.
            for (n = -offs; n < -offs + VariantDistance; n++)
            {
                Cell Next = Board[x + n * offsX, y + n * offsY];
                // Each of the first VariantDistance points must be occupied, except the new point
                // at n 0. A set dir bit on one of them means that segment already belongs to
                // another line.
                if ( (Next.Score == EmptyScore && n != 0) ||(Next.Directions & dir) != Direction.None)
                    return false;
            }
            // The loop leaves n at the far end of the line. That point needs a dot unless it is
            // the new point itself, which happens when offs equals VariantDistance. Its dir bit is
            // not tested because no segment of this line leaves it.
            if (n != 0 && Board[x + n * offsX, y + n * offsY].Score == EmptyScore)
                return false;
            // disjoint
            if (VariantDisjoint)
            {
                // The first point must not end a same-direction line arriving from behind (the
                // opposite bit), and the last must not start one going on (the dir bit).
                Cell Next;
                n = -offs;
                Next = Board[x + n*offsX, y + n*offsY];
                if ((Next.Directions & OppositeDir[(byte)dir])!= 0) return false;
                n = VariantDistance-offs;
                Next = Board[x + n * offsX, y + n * offsY];
                if ((Next.Directions & dir)!= 0) return false;
            }
            return true;
        }
        /// <summary>
        /// Marks the dir bit on points -Offset to VariantDistance-Offset-1 and the opposite bit on
        /// points VariantDistance-Offset down to -Offset+1. Example: East, Offset 1, distance 4
        /// sets East on x-1..x+2 and West on x..x+3.
        /// </summary>
        public void MakeMove(Move M)
        {
            //Note: You must calculate all the legal moves after this.
            Board[M.X, M.Y].Score = M.Score;
            int offsX, offsY;
            DirectionOffsets(M.Direction, out offsX, out offsY);
            for (int N = -M.Offset; N < -M.Offset + VariantDistance; N++)
            {
                Board[M.X + N*offsX, M.Y + N*offsY].Directions |= M.Direction;
            }
            for (int N = -M.Offset + VariantDistance; -M.Offset < N; N--)
            {
                Board[M.X + N*offsX, M.Y + N*offsY].Directions |= OppositeDir[(byte)M.Direction];
            }
	    StandardGameOptions.SaveIsInteresting = true;
        }

        /// <summary>
        /// Visits all 40,000 cells, with x in the outer loop.
        /// </summary>
        public void ForAllSquare(OneCell func)
        {
            for (int x = 0; x < BoardSize; x++)
            {
                for (int y = 0; y < BoardSize; y++)
                {
                    func(x, y);
                }
            }
        }

        /// <summary>
        /// Real time of the previous Update; negative until the first call, so the first delta is
        /// zero.
        /// </summary>
        double prevGTTRT = -1;
        public override void Update(GameTime gameTime)
        {
            /* Update the Target Position, the Move Position and the Game Clock.
             * Also do History Management, allowing Undo and Redo
             */
            base.Update(gameTime);
            float prevGameTime = SecondsGameTime;

            {
		if (prevGTTRT < 0) prevGTTRT = gameTime.TotalRealTime.TotalSeconds;
                double seconds = gameTime.TotalRealTime.TotalSeconds - prevGTTRT;
                prevGTTRT = gameTime.TotalRealTime.TotalSeconds;
                // The clock runs only while moves remain, the opening is over and the input is not
                // below Idle, which UpdateInput maps to NotMe.
                if (0 < Legal.Count && GetInputState() != InputState.Initial && PlayScreen.MInput.Idle <= screen.Input)
                    SecondsGameTime += (float)seconds;
                stateSinceLastChange += (float)seconds;
                // The opening lasts one interval per starting dot plus two, e.g. 38 intervals for
                // the 36-dot start.
                if (GetInputState() == InputState.Initial && Config.TimeInitialMovesAnimInterval * (InitialMoveTotalCount+2) < stateSinceLastChange)
                {
                    SetInputState(InputState.Aim);
                }
                UpdateInput(gameTime);
                // Calls Shill in the update where play time goes from below to above 240 seconds.
                if (prevGameTime < 4 * 60 && 4 * 60 < SecondsGameTime)
                {
                        Shill();
                }
                
                // seconds since final move. 
                if (stateSinceLastChange < 2) SlowTime = (float)gameTime.TotalGameTime.TotalSeconds;

                // SlowTime is refreshed while the last state change is under 2 s old, so the wait
                // counts from then. The cue needs more than 3 legal moves and more than 5 played.
                if (SlowTime + SlowSpeak < gameTime.TotalGameTime.TotalSeconds && 3 < Legal.Count && 5 < Moves.Count)
                {
                    SlowSpeak = (float)(random.NextDouble() * 40 + 160);
                    am.PlayCue(Slow);
                    SlowTime = (float)gameTime.TotalGameTime.TotalSeconds;
                }
            }
        }

        /// <summary>
        /// Handles one screen.Input value per frame; several branches return early, skipping the
        /// later ones.
        /// </summary>
        private void UpdateInput(GameTime gameTime)
        {
            if (GetInputState() == InputState.Initial) 
                return;
 
            if (GetInputState() == InputState.NotMe && PlayScreen.MInput.Idle <= screen.Input)
            {
                    SetInputState(InputState.Move);
            }

            // Idle input returns Move or Debug to Aim; Fire keeps its selection across idle
            // frames.
            if (screen.Input == PlayScreen.MInput.Idle)
            {
                if (GetInputState() == InputState.Move || GetInputState() == InputState.Debug)
                {
                    SetInputState(InputState.Aim);
                    return;
                }

            }
            // Input below Idle puts the game in NotMe and ignores all other handling this frame.
            if (screen.Input < PlayScreen.MInput.Idle) {
                if (GetInputState() != InputState.NotMe) 
                    SetInputState(InputState.NotMe);
                return;
            }
            // Runs only on entering GameOver; if no HighScore service is registered, nothing is
            // recorded.
            if (Legal.Count == 0 && GetInputState() != InputState.GameOver)
            { // when game comes to an end, ensure its recorded  in the highscore
                    SetInputState(InputState.GameOver);
                    HighScore HS = GameHelper.GetService<HighScore>(Game.Services);
                    if (HS != null)
                    {
                        HS.Load();
                        HS.Update();
                        HS.Save();
                    }

            }
            // Example: Hint at 5 s with no candidates at the cursor adds 15 s to the clock, and
            // the timer is then forced to 20.
            if (screen.Input == PlayScreen.MInput.Hint && GetInputState() == InputState.Aim && 0 < Legal.Count)
            { // give the player a hint by speeding up the slow time
		if (stateSinceLastChange < 20 && TargetLegalMoveCount == 0)
		{
		    SecondsGameTime += 20 - stateSinceLastChange;
		}
                stateSinceLastChange = 20; // expire it
            }
            // The cursor moves only in active states and stops at the scan box, inclusive. Hitting
            // an edge plays TargetNoLegal and skips everything after, including a pending commit.
            if (screen.Input == PlayScreen.MInput.Left && InputState.GameOver < GetInputState())
            {
                /*robustness*/    
                if (Target.X <= TargetMin.X) { am.PlayCue(TargetNoLegal); return; }
               --Target.X;
            }
            else if (screen.Input == PlayScreen.MInput.Right && InputState.GameOver < GetInputState())
            {
                /*robustness*/
                if (TargetMax.X <= Target.X) { am.PlayCue(TargetNoLegal); return; }
                ++Target.X;
            }
            else if (screen.Input == PlayScreen.MInput.Up && InputState.GameOver < GetInputState())
            {
                /*robustness*/
                if (Target.Y <= TargetMin.Y) { am.PlayCue(TargetNoLegal); return; }
                --Target.Y;
            }
            else if (screen.Input == PlayScreen.MInput.Down && InputState.GameOver < GetInputState())
            {
                /*robustness*/
                if (TargetMax.Y <= Target.Y) { am.PlayCue(TargetNoLegal); return; }
                ++Target.Y;
            }
            // In Fire, any direction input commits the selection, numbered Moves.Count+1, and
            // rebuilds ranges and candidates. The cursor has already moved, but the commit uses
            // the move's own location.
            if (PlayScreen.MInput.Up <= screen.Input && screen.Input <= PlayScreen.MInput.Right)
            {
                if (GetInputState() == InputState.Fire)
                {
                    am.PlayCue(FireCommit);
                    TargetLegalMove.Score = (byte)(Moves.Count + 1);
                    Moves.Add(TargetLegalMove);
                    MakeMove(TargetLegalMove);
                    CalcTargetRanges();
                    CalcLegalMoves();
                    if (HighestMoves < Moves.Count)
                        HighestMoves = Moves.Count;
                }
                CountLegalMoves();
                SetInputState(InputState.Move);
                // Yo plays only on cells filled by played moves; starting dots and empty cells get
                // TargetMove.
                if (0 < Board[Target.X, Target.Y].Score && Board[Target.X, Target.Y].Score < WhateverScore) 
                    am.PlayCue(Yo);
                else
                    am.PlayCue(TargetMove);
            }
            // The first Fire selects candidate 0, and later ones cycle: with 3 candidates, LInx
            // goes 0, 1, 2, 0.
            if (screen.Input == PlayScreen.MInput.Fire)
            {
                if (TargetLegalMoveCount == 0) { am.PlayCue(TargetNoLegal); SetInputState(InputState.Aim);  return; }
                if (GetInputState() == InputState.Fire)
                {   
                    TargetLegalMove.LInx++;
                    TargetLegalMove.LInx %= TargetLegalMoveCount;
                }
                else
                {
                    TargetLegalMove.LInx = 0 ;
                }
                TargetLegalMove = LookUpMove(TargetLegalMove.LInx);
                am.PlayCue(TargetChange);
                SetInputState(InputState.Fire);
            }
            // Hint after game over leaves for the main menu.
            if (screen.Input == PlayScreen.MInput.Hint && GetInputState() == InputState.GameOver)
            {
                ValviLor.GameLib.Managers.GuideManager.QuitAbruptly(Game, (Game g)=>{MainMenu.LoadMainMenu(g);return true;});
            }
            // In Fire, Undo only cancels the selection. Otherwise it pops the last move and sets
            // Target before rebuilding, so the rebuild counts candidates at that point. The popped
            // move becomes the selection, and a direction input commits it again.
            if (screen.Input == PlayScreen.MInput.Undo)
            {
	        if (GetInputState() == InputState.GameOver) SetInputState(InputState.Aim);
                if (GetInputState() == InputState.Fire)
                {
                    SetInputState(InputState.Aim);
                    am.PlayCue(FireUndo);
                    return;
                }

                if (Moves.Count == 0) { am.PlayCue(TargetNoLegal); return; }
		Move oldM = Moves[Moves.Count-1];
		Target = oldM.Location;
		Moves.RemoveAt(Moves.Count - 1);
                ReconstructBoard();
		TargetLegalMove = oldM;
                SetInputState(InputState.Fire);
                am.PlayCue(FireUndo);
                // Example: HighestMoves 20 with 13 moves left gives 19 < 20, so a new GameID is
                // taken.
                if (Moves.Count+6 < HighestMoves) 
		{
                    HighestMoves = Moves.Count;
                    GameID = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                }
            }
            if (screen.Input == PlayScreen.MInput.Pause)
            {
                Game.Components.Add(new PauseScreen(Game, null));
            }
            // Enters Debug state after a screenshot; the next Idle input returns to Aim.
            if (screen.Input == PlayScreen.MInput.Debug)
            {
		screen.ScreenSnap(gameTime, "Debug");
                SetInputState(InputState.Debug);
                OneCell checkCellContents = delegate(int x, int y) 
		{ 
                    if (Board[x, y].Score != 0) 
                    { }
		};
                ForAllSquare(checkCellContents); // no effect
            }
        }
        /// <summary>
        /// Only in trial mode, adds a storage prompt and a purchase screen as components.
        /// </summary>
        void Shill()
        {
            if (Guide.IsTrialMode)
            {
                Game.Components.Add(new ValviLor.GameLib.Managers.GuideManager.StorageScreen(Game,null,GameLibText.PromptHighScoreStorage));
                Game.Components.Add(new StandardPurchaseScreen(Game));
            }
        }
        /// <summary>
        /// Replays Moves onto a fresh starting layout and leaves the state at Fire; callers change
        /// it where needed.
        /// </summary>
        private void ReconstructBoard()
        {
            SetInitialBoard();
            foreach (Move M in Moves)
            {
                MakeMove(M);
            }
            CalcTargetRanges();
            CalcLegalMoves();
            SetInputState(InputState.Fire);
        }
        /// <summary>
        /// Returns a copy of the index-th candidate at Target, walking Legal in order. Example:
        /// with matches at positions 2, 5 and 7, index 1 returns Legal[5]. Throws if the index is
        /// not below the match count.
        /// </summary>
        private Move LookUpMove(byte TargetLegalMoveInx)
        {
            int n = 0;
            for (int i = 0; i < Legal.Count; i++)
            {
                if (Legal[i].At(Target))
                    n++;
                if (TargetLegalMoveInx < n)
                {
                    Move M = Legal[i];
                    M.LInx = TargetLegalMoveInx;
                    return M;
                }
            }
            throw new ArgumentException("LookUpMove inx too large");
        }
    }
}
