/*
 * Generates a rectangular grid maze by opening walls between rooms in a randomized, zone-merging
 * pass, then measures each room's step distance to a chosen goal by breadth-first flooding. Each
 * room owns only its north and west walls, so every question about a wall is answered by the room
 * on its south or east side. The code expects rooms to be marked special first, then Build, then
 * CalcDistance; TowardsGoal, MaxDistance and PrintMaze read the distances afterwards. When
 * animation is on, each change is also appended as a copied Room tagged with an AnimStep, giving
 * an ordered replay of construction and distance solving.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValviLor.GameLib
{
    /// <summary>
    /// Owns the room grid and the optional animation list; all wall, zone and distance state lives
    /// in the room array, and the private helpers edit its elements in place.
    /// </summary>
    public class RectMaze
    {
        /// <summary>
        /// Tags a recorded Room copy with what a replay should show at that step; open, disregard
        /// and block steps carry the coordinates of the room that owns the wall.
        /// </summary>
        public enum AnimStep : int { create, openNorth, openWest, 
            disregardNorth, disregardWest, blockNorth, blockWest, 
            makeSpecial, changeZone,
            setExit, changeDistance}
        /// <summary>
        /// The numeric order matters: build code compares these with &lt;= and &lt;, so Unmodified
        /// and PostOpened count as ordinary when walls are listed, PreOpened rooms are always
        /// opened to each other, and Blocked rooms are never wall candidates.
        /// </summary>
        public enum Modification : int { Unmodified, PostOpened, PreOpened, Blocked};
        public enum Direction : int { North, South, East, West };

        /// <summary>
        /// Grid coordinate with value equality on x and y, used for flood starts, the goal and
        /// neighbor probes; it may hold off-grid values such as -1.
        /// </summary>
        public struct RoomInx
        {
            public int x { get; set; }
            public int y { get; set; }

            public RoomInx(int x, int y)
                : this()
            {
                this.x = x;
                this.y = y;
            }

            public static bool operator ==(RoomInx me, RoomInx other)
            {
                return (other.x == me.x && other.y == me.y);
            }
            public static bool operator !=(RoomInx me, RoomInx other)
            {
                return (other.x != me.x || other.y != me.y);
            }

            public override bool Equals(object obj)
            {
                if (obj is RoomInx)
                    return (this == (RoomInx)obj);
                return base.Equals(obj);
            }

            /// <summary>
            /// Sums the hashes of both coordinates, so equal indices always hash equally.
            /// </summary>
            public override int GetHashCode()
            {
                int h = this.x;
                return (h.GetHashCode() + this.y.GetHashCode()).GetHashCode();
            }

            public override string ToString()
            {
                string rt = "RoomInx(" + this.x.ToString() + "," + this.y.ToString() + ")";
                return rt;
            }
        }

        /// <summary>
        /// Per-room state; because it is a struct, every Room read out of the grid or added to the
        /// animation list is a snapshot that later grid edits do not change.
        /// </summary>
        public struct Room
        {
            public RoomInx inx;
            public int x
            {
                get
                {
                    return inx.x;
                }
                set
                {
                    inx.x = value;
                }
            }
            public int y
            {
                get
                {
                    return inx.y;
                }
                set
                {
                    inx.y = value;
                }
            }
            // first open to the north 
            public bool nOpen { get; set; }
            // then open to the west
            public bool wOpen { get; set; }
            // contains special modification
            public Modification special { get; set; }
            // distance to goal
            public int distance { get; set; }
            /// <summary>
            /// Label of the region this room is joined to during Build; starts unique per room and
            /// is rewritten when regions merge.
            /// </summary>
            internal int zone { get; set; }
            /// <summary>
            /// Room count of the zone, copied to every room of that zone by MaybeOpenWall so either
            /// side of a wall can be compared.
            /// </summary>
            internal int zoneSize { get; set; }
            // what animation should be done for this room
            // when "draw" is called
            public AnimStep anim { get; set; }

            /// <summary>
            /// Copies every field, anim included, so a caller can tag the copy with a new step
            /// without touching the grid.
            /// </summary>
            public Room(Room r)
            {
                this = r;
            }

            /// <summary>
            /// All other fields start at their defaults: walls closed, Unmodified, distance 0, zone
            /// 0.
            /// </summary>
            public Room(RoomInx inx)
                : this()
            {
                this.inx = inx;
            }
        }

        /// <summary>
        /// Set by DistanceStep to the flood origin; (-1,-1) means no distance has been computed,
        /// which PrintMaze checks.
        /// </summary>
        protected RoomInx goalPoint;
        protected int wide;
        protected int high;
        /// <summary>
        /// Indexed [x, y]; y 0 is the top (north) row and x 0 the west column.
        /// </summary>
        protected Room[,] room;
        // all of the rooms (s,t) visited by the
        // algorithm.  If s and t are in the same
        // zone before the visit, nothing is done.
        // otherwise, the zone of s and/or t is changed
        // along with the walls.  
        protected List<Room> animation;

        /// <summary>
        /// Cached result of MaxDistance; -1 means not yet computed, and CalcDistance resets it.
        /// </summary>
        protected int maxDistance = -1;

        /// <summary>
        /// Called once per dequeued pair; returning false stops the flood from expanding past that
        /// room.
        /// </summary>
        private delegate bool FloodStep(RoomInx start, RoomPair step);

        /// <summary>
        /// Receives the grid element by reference so edits land in the array rather than in a copy.
        /// </summary>
        private delegate void DoRoomThingVoid(ref Room r);


        /// <summary>
        /// Every room begins with north and west walls closed and a zone equal to its linear index,
        /// so no two rooms share a zone: with wide 5, room (2,3) starts in zone 17. Distances start
        /// at Int32.MaxValue, meaning unreached.
        /// </summary>
        public RectMaze(int width, int height, bool animate)
        {
            this.wide = width;
            this.high = height;
            this.room = new Room[wide, high];
            this.goalPoint = new RoomInx(-1, -1);
            this.maxDistance = -1;
            // Capacity allows about two steps per room; create steps are recorded in column order
            // because x is the outer loop.
            if (animate)
               
                animation = new List<Room>(width*height*2);

            for (int x = 0; x < wide; ++x)
            {
                for (int y = 0; y < high; ++y)
                {
                    room[x, y].x = x;
                    room[x, y].y = y;
                    room[x, y].special = Modification.Unmodified;
                    room[x, y].distance = Int32.MaxValue;
                    room[x, y].zone = x + y * wide;
                    room[x, y].zoneSize = 1;
                    room[x, y].nOpen = false;
                    room[x, y].wOpen = false;
                    room[x, y].anim = AnimStep.create;
                    if (animation != null)
                        animation.Add(room[x, y]);
                }
            }
        }

        /// <summary>
        /// Build reads special when listing walls, so this must come before Build to shape the
        /// maze. Coordinates outside the grid make the array access throw.
        /// </summary>
        public void SpecialRoom(int x, int y, Modification modify)
        {
            room[x, y].special = modify;
            if (animation != null)
            {
                Room anim = new Room(room[x, y]);
                anim.anim = AnimStep.makeSpecial;
                animation.Add(anim);
            }
        }

        /// <summary>
        /// Flood step used by MaybeOpenWall: relabels each room reachable from start through open
        /// walls into start's zone, growing start's zoneSize by one per relabeled room. The first
        /// pair has next equal to start, which only records a step and lets the flood expand. A
        /// room already in start's zone returns false, so the flood does not walk back through the
        /// region it is absorbing into.
        /// </summary>
        private bool ZoneFlood(RoomInx start, RoomPair next)
        {
            RoomInx newInx = next.next;
            if (newInx == start)
            {
                if (animation != null)
                {
                    Room anim = new Room(start);
                    anim.anim = AnimStep.changeZone;
                    anim.zone = room[start.x, start.y].zone;
                    animation.Add(anim);
                }
                return true;
            }
            if (room[newInx.x, newInx.y].zone == room[start.x, start.y].zone)
                return false;

            // its in a different zone, change the zone
            room[newInx.x, newInx.y].zone = room[start.x, start.y].zone;
            // and make bigger the zone size assigned to the start
            ++room[start.x, start.y].zoneSize;
            if (animation != null)
            {
                Room anim = new Room(newInx);
                anim.anim = AnimStep.changeZone;
                anim.zone = room[start.x, start.y].zone;
                animation.Add(anim);
            }
            return true;
        }


        /// <summary>
        /// Builds the candidate walls, each as a Room copy whose anim names the wall: openNorth for
        /// the wall to y-1, openWest for the wall to x-1. Ordinary rooms pair only with ordinary
        /// neighbors. A PreOpened room adds its walls to Unmodified neighbors on all four sides,
        /// taking the south or east neighbor's copy for those two so the wall stays with the room
        /// that owns it.
        /// </summary>
        private Room[] ListDestructableWalls()
        {
            List<Room> wallsL = new List<Room>(2 * wide * high);
            AllRooms(delegate(ref Room r)
                {
                    if (r.special <= Modification.PostOpened)
                    {
                        if (0 < r.y && room[r.x, r.y - 1].special <= Modification.PostOpened)
                            wallsL.Add(new Room(r) { anim = AnimStep.openNorth });
                        if (0 < r.x && room[r.x-1, r.y].special <= Modification.PostOpened)
                            wallsL.Add(new Room(r) { anim = AnimStep.openWest });
                    }
                    if (r.special == Modification.PreOpened)
                    { 
                        if (0 < r.y && room[r.x, r.y-1].special == Modification.Unmodified)
                            wallsL.Add(new Room(r) { anim = AnimStep.openNorth });
                        if (0 < r.x && room[r.x-1, r.y].special <= Modification.Unmodified)
                            wallsL.Add(new Room(r) { anim = AnimStep.openWest });
                        if (r.y < high - 1 && room[r.x, r.y + 1].special == Modification.Unmodified)
                            wallsL.Add(new Room(room[r.x, r.y + 1]) { anim = AnimStep.openNorth });
                        if (r.x < wide - 1 && room[r.x+1, r.y].special == Modification.Unmodified)
                            wallsL.Add(new Room(room[r.x + 1, r.y]) { anim = AnimStep.openWest });
                    }
                });
            return wallsL.ToArray();
        }

        /// <summary>
        /// For each Blocked room, opens its west and north walls where that neighbor is also
        /// Blocked, so a blocked area becomes one open block, and records block steps on walls
        /// facing non-blocked rooms, including the east and south ones owned by the neighbor. Block
        /// steps only record; they change no flag.
        /// </summary>
        private void AnimateBlockedWalls()
        {
            DoRoomThingVoid anim = null;
            // Runs whether or not the build is animated, so the walls between Blocked rooms are
            // the same either way; only the steps need the animation list.
            if (anim == null)
                anim = delegate(ref Room r)
                    {
                        if (r.special == Modification.Blocked)
                        {
                            // At the west edge (x 0) the else branch runs, so wOpen is set there;
                            // Connected and IsOpenTowards ignore edge walls through their bounds
                            // checks, and the same holds for nOpen at y 0.
                            if (0 < r.x && room[r.x - 1, r.y].special != Modification.Blocked)
                                animation?.Add(new Room(r) { anim = AnimStep.blockWest });
                            else
                            {
                                animation?.Add(new Room(r) { anim = AnimStep.openWest });
                                r.wOpen = true;
                            }
                            if (0 < r.y && room[r.x, r.y - 1].special != Modification.Blocked)
                                animation?.Add(new Room(r) { anim = AnimStep.blockNorth });
                            else
                            {
                                animation?.Add(new Room(r) { anim = AnimStep.openNorth });
                                r.nOpen = true;
                            }
                            if (r.x < wide - 1 && room[r.x + 1, r.y].special != Modification.Blocked)
                                animation?.Add(new Room() { anim = AnimStep.blockWest, x = r.x + 1, y = r.y });
                            if (r.y < high - 1 && room[r.x, r.y + 1].special != Modification.Blocked)
                                animation?.Add(new Room() { anim = AnimStep.blockNorth, x = r.x, y = r.y + 1 });
                        }
                    };
            AllRooms(anim);
        }

        /// <summary>
        /// Lists every wall between two adjacent PreOpened rooms in grid order; it returns a List
        /// so Build can append the shuffled candidates after it, making these walls the first
        /// processed.
        /// </summary>
        private List<Room> ListPreOpenWalls()
        {
            List<Room> wallsL = new List<Room>(2 * wide * high);
            AllRooms(delegate(ref Room r)
            {
                if (r.special == Modification.PreOpened)
                {
                    if (0 < r.x && room[r.x - 1, r.y].special == Modification.PreOpened)
                        wallsL.Add(new Room(r) { anim = AnimStep.openWest });
                    if (0 < r.y && room[r.x, r.y - 1].special == Modification.PreOpened)
                        wallsL.Add(new Room(r) { anim = AnimStep.openNorth });
                }
            });
            return wallsL;
        }

        /// <summary>
        /// Decides one candidate wall. A wall between two PreOpened rooms always opens; any other
        /// wall opens only when its two rooms lie in different zones, so those openings only join
        /// regions that were apart.
        /// </summary>
        private void MaybeOpenWall(Room wall)
        {
            // consider the wall at s,t
            // the "other" room is s-1,t for wOpen
            // or      s,t-1 for nOpen.
            // remember, we need to call "ZoneFlood" to the
            // side where its Zone has been so-far smaller
            // plus we need to run through all rooms and 
            // assign the zone from the larger room to 
            // any rooms that connect to the larger
            // room.

            Room other = wall;
            // other is read fresh from the grid, so its zone and zoneSize are current, while wall
            // is the snapshot taken when the list was built.
            if (wall.anim == AnimStep.openNorth)
                other = this.room[wall.x, wall.y - 1];
            else if (wall.anim == AnimStep.openWest)
                other = this.room[wall.x - 1, wall.y];
            bool open = (wall.special == Modification.PreOpened
                && other.special == Modification.PreOpened);
            // ok, once the "block" stuff is setup, things can be opened
            // multiple times.  This could cause a problem because they might
            // do weird things to the zoning, especially if everything
            // is preOpened.  So we only proceed if the zones are
            // different or special is less than blocked.
            if (wall.special <= Modification.PreOpened &&
                other.special <= Modification.PreOpened)
                open = open || (this.room[wall.x, wall.y].zone != other.zone);
            if (open)
            {
                if (this.animation != null)
                    this.animation.Add(wall);
                if (wall.anim == AnimStep.openNorth)
                    this.room[wall.x, wall.y].nOpen = true;
                else if (wall.anim == AnimStep.openWest)
                    this.room[wall.x, wall.y].wOpen = true;
                RoomInx start;
                // The flood starts on the side with the larger zoneSize (the wall's own room on a
                // tie), so the smaller region is relabeled. Example: wall room in a zone of 3,
                // other in a zone of 5: start is other, the flood relabels the 3 rooms, start's
                // zoneSize becomes 8, and the pass below gives all 8 rooms zoneSize 8.
                if (this.room[wall.x, wall.y].zoneSize < other.zoneSize)
                    start = other.inx;
                else
                    start = wall.inx;
                // this big zone might be connected to rooms previously
                // not connected.  Flood out to find these (and possibly
                // to join other zones).
                FloodFrom(start, ZoneFlood);
                // find all the rooms connected to the (point) room
                // that has the larger zone and assign them that zone
                AllRooms(delegate(ref Room r)
                {
                    if (r.zone == this.room[start.x, start.y].zone)
                        r.zoneSize = this.room[start.x, start.y].zoneSize;
                });
            }
            else if (this.animation != null)
            {
                // Rejected walls are still recorded, as disregard steps, so a replay shows every
                // candidate considered.
                Room anim = wall;
                if (wall.anim == AnimStep.openWest)
                    anim.anim = AnimStep.disregardWest;
                if (wall.anim == AnimStep.openNorth)
                    anim.anim = AnimStep.disregardNorth;
                animation.Add(anim);
            }
        }

        /// <summary>
        /// Runs after all candidate walls are decided. PreOpened rooms only get a makeSpecial step
        /// here. Each PostOpened room has all of its walls opened, grid edges excepted, the east
        /// and south ones through the neighbor that owns them. These openings change no zone or
        /// zoneSize, so they can link rooms already connected and add loops.
        /// </summary>
        private void PostBuildOperations()
        {
            AllRooms(delegate(ref Room r)
                { 
                    if (r.special == Modification.PreOpened)
                    {
                        if (animation != null)
                        {
                            Room tmp = new Room(r);
                            tmp.anim = AnimStep.makeSpecial;
                            animation.Add(tmp);
                        }
                    }
                    if (r.special == Modification.PostOpened)
                    {
                        if (animation != null)
                        {
                            Room tmp = new Room(r);
                            tmp.anim = AnimStep.makeSpecial;
                            animation.Add(tmp);
                        }
                        if (0 < r.x && !r.wOpen)
                        {
                            r.wOpen = true;
                            if (animation != null)
                                animation.Add(new Room(r) 
                                    { anim = AnimStep.openWest});
                        }
                        if (0 < r.y && !r.nOpen)
                        {
                            r.nOpen = true;
                            if (animation != null)
                                animation.Add(new Room(r)
                                    { anim = AnimStep.openNorth });
                        }
                        if (r.x < wide-1 && !room[r.x + 1, r.y].wOpen)
                        {
                            Room anim = new Room() { x = r.x + 1, y = r.y, anim = AnimStep.openWest };
                            if (animation != null)
                                animation.Add(anim);
                            room[r.x + 1, r.y].wOpen = true;
                        }
                        if (r.y < high - 1)
                        {
                            Room anim = new Room() { x = r.x, y = r.y+1, anim = AnimStep.openNorth};
                            if (animation != null)
                                animation.Add(anim);
                            room[r.x, r.y+1].nOpen = true;
                        }
                    }
                });
        }

        /// <summary>
        /// The candidate list is a snapshot taken before AnimateBlockedWalls runs; MaybeOpenWall
        /// takes zones and sizes from the live grid instead. No room state is reset here.
        /// </summary>
        public void Build(Random rnd)
        {
            // A null rnd gets a default-seeded Random, so passing a seeded one is how to repeat a
            // maze.
            if (rnd == null)
                rnd = new Random();
            Room[] destructableWalls = ListDestructableWalls();
            // The candidates go to MathHelp.Shuffle with rnd; this is the only use of rnd.
            MathHelp.Shuffle(destructableWalls, rnd);
            AnimateBlockedWalls();
            // Pre-opened walls go first, in grid order, followed by the shuffled candidates.
            List<Room> wL = ListPreOpenWalls();
            foreach (Room r in destructableWalls)
                wL.Add(r);
            destructableWalls = wL.ToArray();
            foreach (Room wall in destructableWalls)
                MaybeOpenWall(wall);
            PostBuildOperations();
        }


        /// <summary>
        /// Flood step used by CalcDistance. The first pair has next equal to start, which makes
        /// start the goal at distance 0. Each later pair lowers next's distance to prev's plus one
        /// when that is smaller and keeps expanding; otherwise the flood stops there. With goal
        /// (0,0) and open walls down column 0, room (0,2) gets 2 by way of (0,1).
        /// </summary>
        private bool DistanceStep(RoomInx start, RoomPair test)
        {
            RoomInx prev = test.prev;
            RoomInx next = test.next;
            if (next == start)
            {
                goalPoint = start;
                if (animation != null)
                {
                    animation.Add(new Room() { x = goalPoint.x, y = goalPoint.y, anim = AnimStep.setExit });
                    animation.Add(new Room() {
                        x = goalPoint.x, y = goalPoint.y, anim = AnimStep.changeDistance, distance = 0});
                }
                room[goalPoint.x, goalPoint.y].distance = 0;
                return true;
            }
            // prev always has a finite distance, since only rooms whose step returned true are
            // expanded, so adding one cannot overflow.
            if (room[prev.x, prev.y].distance + 1 < room[next.x, next.y].distance)
            {
                room[next.x, next.y].distance = room[prev.x, prev.y].distance + 1;
                if (animation != null)
                {
                    room[next.x, next.y].anim = AnimStep.changeDistance;
                    animation.Add(room[next.x, next.y]);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resets every distance to Int32.MaxValue before flooding from newGoal, so rooms not
        /// reachable through open walls keep that value. A list is created only when none exists;
        /// with animate false, an existing list still receives steps.
        /// </summary>
        public void CalcDistance(RoomInx newGoal, bool animate)
        {
            if (animate && animation == null)
                animation = new List<Room>(high * wide + 10);
            maxDistance = -1;
            AllRooms(delegate(ref Room r) { r.distance = Int32.MaxValue; });
            FloodFrom(newGoal, DistanceStep);
        }

        /// <summary>
        /// Finds a neighbor that is connected and strictly nearer the goal, trying west, east,
        /// north, south in that order. Returns false for a Blocked room, an unreached room or the
        /// goal itself. Connected rejects off-grid coordinates, so probing past an edge just fails
        /// that direction. On false, next and dir hold the last values tried, not a move.
        /// </summary>
        public bool TowardsGoal(RoomInx here, out RoomInx next, out Direction dir)
        {
            next = here;
            dir = Direction.North;
            Room r = room[here.x, here.y];
            if (r.special == Modification.Blocked || r.distance == Int32.MaxValue
                || r.distance == 0)
                return false;
            next = new RoomInx(here.x - 1, here.y);
            dir = Direction.West;
            if (this.Connected(here, next) && (room[next.x, next.y].distance < room[here.x, here.y].distance))
                return true;
            next = new RoomInx(here.x + 1, here.y);
            dir = Direction.East;
            if (this.Connected(here, next) &&
                (room[next.x, next.y].distance < room[here.x, here.y].distance))
                return true;
            next = new RoomInx(here.x, here.y - 1);
            dir = Direction.North;
            if (this.Connected(here, next) &&
                (room[next.x, next.y].distance < room[here.x, here.y].distance))
                return true;
            next = new RoomInx(here.x, here.y + 1);
            dir = Direction.South;
            if (this.Connected(here, next) &&
                (room[next.x, next.y].distance < room[here.x, here.y].distance))
                return true;
            return false;
        }

        /// <summary>
        /// Returns the largest finite distance, scanning once and caching until CalcDistance clears
        /// it. If no room has a finite distance, the result stays -1 and every call rescans.
        /// </summary>
        public int MaxDistance()
        {
            if (0 <= maxDistance)
                return this.maxDistance;
            this.maxDistance = -1;
            AllRooms(delegate(ref Room r) {
                if (maxDistance < r.distance && r.distance != Int32.MaxValue)
                    maxDistance = r.distance; });
            return maxDistance;
        }

        /// <summary>
        /// True only when both indices are on the grid, are orthogonal neighbors and share an open
        /// wall. The flag is read from the room that owns the wall: (3,4) to (3,5) reads
        /// room[3,5].nOpen, (4,2) to (3,2) reads room[4,2].wOpen. Equal or non-adjacent indices
        /// give false.
        /// </summary>
        public bool Connected(RoomInx from, RoomInx to)
        {
            if (from.x < 0 || wide <= from.x || from.y < 0 || high <= from.y)
                return false;
            if (to.x < 0 || wide <= to.x || to.y < 0 || high <= to.y)
                return false;
            if (from.x == to.x)
            {
                if (from.y == to.y - 1)
                    return room[to.x, to.y].nOpen;
                if (to.y == from.y - 1)
                    return room[from.x, from.y].nOpen;
                return false;
            }
            if (from.y == to.y)
            {
                if (from.x == to.x - 1)
                    return room[to.x, to.y].wOpen;
                if (to.x == from.x - 1)
                    return room[from.x, from.y].wOpen;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Grid-edge walls always report closed; east and south read the flag of the neighbor that
        /// owns the wall. x and y must be on the grid, or the array access throws unless an edge
        /// check returns first.
        /// </summary>
        public bool IsOpenTowards(int x, int y, Direction dir)
        {
            if (dir == Direction.West)
            {
                if (x <= 0)
                    return false;
                return room[x, y].wOpen;
            }
            if (dir == Direction.East)
            {
                if (this.Wide-1 <= x)
                    return false;
                return room[x+1, y].wOpen;
            }
            if (dir == Direction.North)
            {
                if (y <= 0)
                    return false;
                return room[x, y].nOpen;
            }
            if (dir == Direction.South)
            {
                if (High-1 <= y)
                    return false;
                return room[x, y + 1].nOpen;
            }
            return false;
        }

        public int Wide
        {
            get
            {
                return wide;
            }
        }

        public int High
        {
            get
            {
                return high;
            }
        }

        public RoomInx GoalPoint
        {
            get
            {
                return this.goalPoint;
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, or null when nothing is recorded.
        /// </summary>
        public List<Room> Animation
        {
            get
            {
                return this.animation;
            }
        }

        /// <summary>
        /// Later steps are skipped until CalcDistance is called with animate set, which starts a
        /// new list.
        /// </summary>
        public void DiscardAnimation()
        {
            this.animation = null;
        }

        /// <summary>
        /// Returns a copy of the room, so changes to the result do not reach the maze.
        /// </summary>
        public Room this[int x, int y]
        {
            get
            {
                return room[x, y];
            }
        }

        public Room this[RoomInx inx]
        {
            get
            {
                return room[inx.x, inx.y];
            }
        }

        /// <summary>
        /// Visits rooms column by column, x outer and y inner.
        /// </summary>
        private void AllRooms(DoRoomThingVoid drt)
        {
            for (int x = 0; x < this.wide; ++x)
                for (int y = 0; y < this.high; ++y)
                    drt(ref this.room[x, y]);
        }

        /// <summary>
        /// Breadth-first walk over open walls. Each dequeued pair goes to step, its next room is
        /// then marked visited, and only when step returns true are its connected, unvisited
        /// neighbors queued, west, east, north, south. Rooms are marked when dequeued, not queued,
        /// so one room can be queued twice; on the repeat ZoneFlood and DistanceStep return false
        /// because its zone or distance is already set.
        /// </summary>
        private void FloodFrom(RoomInx start, FloodStep step)
        {
            Queue<RoomPair> toDo = new Queue<RoomPair>();
            bool[,] visited = new bool[wide, high];
            // The seed pair has prev and next both equal to start, which is how the step callbacks
            // recognize the first call.
            toDo.Enqueue(new RoomPair() { prev=start, next=start });
            while (0 < toDo.Count)
            {
                RoomPair test = toDo.Dequeue();
                bool keepGoing = step(start, test);
                visited[test.next.x, test.next.y] = true;
                if (!keepGoing)
                    continue;
                RoomInx next = test.next;
                // prev holds each neighbor candidate in turn; Connected rejects off-grid ones
                // before visited is indexed with them.
                RoomInx prev =  new RoomInx(next.x-1, next.y);
                if (Connected(next, prev) && !visited[prev.x, prev.y])
                    toDo.Enqueue(new RoomPair() { prev = next, next = prev });
                prev = new RoomInx(next.x + 1, next.y);
                if (Connected(next, prev) && !visited[prev.x, prev.y])
                    toDo.Enqueue(new RoomPair() { prev = next, next = prev });
                prev = new RoomInx(next.x, next.y-1);
                if (Connected(next, prev) && !visited[prev.x, prev.y])
                    toDo.Enqueue(new RoomPair() { prev = next, next = prev });
                prev = new RoomInx(next.x, next.y + 1);
                if (Connected(next, prev) && !visited[prev.x, prev.y])
                    toDo.Enqueue(new RoomPair() { prev = next, next = prev });
            }
        }

        /// <summary>
        /// Writes the grid as text, three lines per row: north walls, zone labels, then zoneSize
        /// or, once a goal is set, distance. A room with its west wall open is prefixed by a space
        /// instead of '|'. With details false the format strings have no placeholder, so only walls
        /// are drawn.
        /// </summary>
        public void PrintMaze(System.IO.TextWriter tout, bool details)
        {
            string stem = " {0,3}";
            string gap = "|{0,3}";
            if (!details)
            {
                stem = "    ";
                gap = "|   ";
            }
            for (int y = 0; y < this.high; ++y)
            {
                for (int x = 0; x < this.wide; ++x)
                {
                    Room r = this[x, y];
                    if (r.nOpen)
                        tout.Write("+   ");
                    else
                        tout.Write("+---");
                }
                tout.WriteLine("+");
                for (int x = 0; x < this.wide; ++x)
                {
                    if (this[x, y].wOpen)
                        tout.Write(stem, room[x, y].zone);
                    else
                        tout.Write(gap, room[x, y].zone);
                }
                tout.WriteLine("|");
                for (int x = 0; x < this.wide; ++x)
                {
                    int val = room[x, y].zoneSize;
                    // goalPoint.x stays -1 until CalcDistance runs.
                    if (this.goalPoint.x != -1)
                        val = room[x, y].distance;
                    // Clamping to 999 keeps each value in the three-character field; unreached
                    // rooms (Int32.MaxValue) print as 999.
                    const int BIG = 999;
                    if (BIG < val)
                        val = BIG;
                    if (room[x, y].wOpen)
                        tout.Write(stem, val);
                    else
                        tout.Write(gap, val);
                }
                tout.WriteLine("|");
            }
            // The south edge is always drawn closed, like the east edge drawn by the '|' ending
            // each line.
            for (int x = 0; x < this.wide; ++x)
                tout.Write("+---");
            tout.WriteLine("+");
        }

        /// <summary>
        /// One flood move: prev is the room the flood came from and next the room being entered;
        /// both equal start on the first move.
        /// </summary>
        private struct RoomPair
        {
            public RoomInx prev { get; set; }
            public RoomInx next { get; set; }
            public RoomPair(RoomInx prev, RoomInx next)
                : this()
            {
                this.prev = prev;
                this.next = next;
            }

            public override string ToString()
            {
                return "RoomPair{prev=" + prev.x.ToString() + "," + prev.y.ToString() + 
                    " next=" + next.x.ToString() + "," + next.y.ToString() + "}";
            }
        }
    }
}
