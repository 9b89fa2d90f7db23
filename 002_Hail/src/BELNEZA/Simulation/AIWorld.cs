/*
 * Converts between simulation units (1000 per grid cell on an 18 by 32 cell board) and grid cells,
 * and keeps positions on the field: inside the board, across the river band only at the two bridge
 * spans, and inside a team's spawn region, which widens depending on the objective code. Spawn
 * placement starts at SnapInSpawnableArea: a cell that fails IsInBounds is pulled in by
 * SnapIntoBounds, and a cell that overlaps the king tower block or a stored building is replaced
 * by the nearest cell found by FindNearestValidPoint, which tests each candidate with
 * CheckValidGrid. Team 1 positions are mirrored into team 0's frame, checked or clamped with the
 * same rules, and mirrored back. The constructor publishes the object through the static Instance,
 * and the occupied-building list lives on that object, filled by AddBuildingToOccupied and emptied
 * by RemoveBuildingFromOccupied.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELNEZA.Simulation
{
    public class AIWorld
    {
        public bool DrawPaths;
        public bool OnlyPathWhenObstructed;

        #region Constants
        /// <summary>
        /// Simulation units per grid cell; SnapToGrid places the centre of cell n at n*1000+500.
        /// </summary>
        public const int GRID_RESOLUTION = 1000;
        public const int SIZE_TO_GRID_RADIUS = GRID_RESOLUTION/4;
        public const int GRID_HALF_RESOLUTION = GRID_RESOLUTION/2;
        public const int GRID_WIDTH = 18;
        public const int GRID_HEIGHT = 32;
        /// <summary>
        /// The board is 18000 by 32000 simulation units, and its halves are 9000 and 16000.
        /// </summary>
        public const int SIM_WIDTH = GRID_WIDTH * GRID_RESOLUTION;
        public const int SIM_HEIGHT = GRID_HEIGHT * GRID_RESOLUTION;
        public const int GRID_HALF_WIDTH = GRID_WIDTH / 2;
        public const int GRID_HALF_HEIGHT = GRID_HEIGHT / 2;
        public const int SIM_HALF_WIDTH = SIM_WIDTH/2;
        public const int SIM_HALF_HEIGHT = SIM_HEIGHT/2;

        /// <summary>
        /// Grid rows that OverrideSnap uses for the king tower and black hole labels, both at
        /// column GRID_HALF_WIDTH (9).
        /// </summary>
        public const int GRID_KING_TOWER_POSITION_Y = 3;
        public const int GRID_BLACK_HOLE_POSITION_Y = 21;

        public const int GRID_LANE_A_X_LEFT = 3;
        public const int GRID_LANE_A_X_RIGHT = 4;
        public const int GRID_LANE_B_X_LEFT = 14;
        public const int GRID_LANE_B_X_RIGHT = 15;

        /// <summary>
        /// Simulation versions of the lane columns; each centre is the left edge plus half a cell,
        /// e.g. 3000 + 500 = 3500.
        /// </summary>
        public const int SIM_LANE_A_X_LEFT = 3000;
        public const int SIM_LANE_A_X_CENTER = 3500;
        public const int SIM_LANE_A_X_RIGHT = 4000;
        public const int SIM_LANE_B_X_LEFT = 14000;
        public const int SIM_LANE_B_X_CENTER = 14500;
        public const int SIM_LANE_B_X_RIGHT = 15000;

        public const int SIM_KING_TOWER_POSITION_Y = 3000;


        public const int GRID_TOWER_TEAM_0_Y = 6;
        /// <summary>
        /// Mirror of row 6 about the board's height: 32 - 6 - 1 = 25, so SIM_TOWER_TEAM_1_Y is
        /// 25000.
        /// </summary>
        public const int GRID_TOWER_TEAM_1_Y = GRID_HEIGHT - GRID_TOWER_TEAM_0_Y - 1;

        public const int SIM_TOWER_TEAM_0_Y = 6000;
        public const int SIM_TOWER_TEAM_1_Y = GRID_TOWER_TEAM_1_Y * GRID_RESOLUTION;

        public const int SIM_TOWER_A_X = 3500;
        public const int SIM_TOWER_B_X = 14500;

        public const int SIM_TOWER_TEAM0_Y = 6500;
        /// <summary>
        /// 32000 - 6500 = 25500, the mirror of SIM_TOWER_TEAM0_Y.
        /// </summary>
        public const int SIM_TOWER_TEAM1_Y = SIM_HEIGHT - SIM_TOWER_TEAM0_Y;

        public const int GRID_BRIDGE_WIDTH = 3;
        /// <summary>
        /// Three cells give 3000 units and a half width of 1500; the bridge spans used below are
        /// 1500..5500 and 12500..16500.
        /// </summary>
        public const int SIM_BRIDGE_WIDTH = GRID_BRIDGE_WIDTH * GRID_RESOLUTION;
        public const int SIM_BRIDGE_HALF_WIDTH = SIM_BRIDGE_WIDTH / 2;
        public const int SIM_BRIDGE_A_X_LEFT = 1500;
        public const int SIM_BRIDGE_A_X_RIGHT = 5500;
        public const int SIM_BRIDGE_B_X_LEFT = 12500;
        public const int SIM_BRIDGE_B_X_RIGHT = 16500;

        public const int GRID_RIVER_Y_BOTTOM = 15;
        /// <summary>
        /// 15*1000 - 500 = 14500, so the river band in simulation units lies strictly between 14500
        /// and SIM_RIVER_Y_TOP (17500), while grid rows 15 and 16 form the river on the grid.
        /// </summary>
        public const int SIM_RIVER_Y_BOTTOM = GRID_RIVER_Y_BOTTOM*GRID_RESOLUTION-GRID_HALF_RESOLUTION;
        public const int GRID_RIVER_Y_TOP = GRID_RIVER_Y_BOTTOM+1;
        public const int SIM_RIVER_Y_TOP = 17500;


        public const int GRID_BRIDGE_A_X = 3;
        public const int GRID_BRIDGE_B_X = 14;

        public const string POSITION_CENTER = "center";
        public const string POSITION_MAIN_TOWER = "maintower";
        public const string POSITION_BLACK_HOLE = "blackhole";

        /// <summary>
        /// OPPONENT_NORMAL_Y is also used below as the horizontal mirror constant: 17 - x maps
        /// column 0 to 17 and column 17 to 0, matching GRID_WIDTH - 1. OPPONENT_EXPANDED_Y (10) is
        /// also used as a column bound in CheckKingTowerInterference.
        /// </summary>
        const int PLAYER_NORMAL_Y = 15; //y can't be above that.
        const int PLAYER_EXPANDED_Y = 22; //y can't be above that.
        const int OPPONENT_NORMAL_Y = 17;
        const int OPPONENT_EXPANDED_Y = 10;
        const int SNAP_RESOLUTION = GRID_HEIGHT;

        #endregion
        #region Static info
        /// <summary>
        /// Set by the constructor and cleared by CleanUp, so building a second AIWorld replaces the
        /// reference held here.
        /// </summary>
        public static AIWorld Instance { get; private set; }

        public AIWorld()
        {
            Instance = this;
        }

        /// <summary>
        /// Not random: the offset comes from AISystem.Instance.AgentIndex, so each agent index gets
        /// a fixed point with |dx|+|dy| = size/2 cells from the centre cell, the quadrant picked by
        /// AgentIndex % 4. cX and cY are in simulation units and the result is a cell centre in
        /// simulation units. Example: size 8, AgentIndex 6, centre (9000,5000), team 0 gives xPart
        /// 2, zPart -2, cell (8,4)+(2,-2) = (10,2), returned as (10500,2500). A size below 2 halves
        /// to 0 and the modulo throws DivideByZeroException.
        /// </summary>
        public static IntVector2 GetRandomPointInArea(int team, int size, int cX, int cY)
        {
            size /= 2;
            int xPart = AISystem.Instance.AgentIndex % size;
            int zPart = size - xPart;
            int q = AISystem.Instance.AgentIndex % 4;
            if (q == 1)
            {
                xPart = -xPart;
            }
            else if (q == 2)
            {
                zPart = -zPart;
            }
            else if (q == 3)
            {
                xPart = -xPart;
                zPart = -zPart;
            }

            // GridToSnap turns the simulation centre into a cell index so the offset is applied in
            // whole cells.
            IntVector2 pos = GridToSnap(new IntVector2(cX, cY));
            // Team 1 gets the opposite offset, so both teams place agents toward the same side as
            // seen from their own end.
            if (team == 0)
            {
                pos.X += xPart;
                pos.Y += zPart;
            }
            else
            {
                pos.X -= xPart;
                pos.Y -= zPart;
            }

            IntVector2 target = SnapToGrid(pos);
            return new IntVector2(target.X, target.Y);
        }
        #endregion
        #region Constraints
        public bool InBounds(IntVector2 p)
        {
            return InBounds(p.X, p.Y);
        }
        /// <summary>
        /// Compared against the simulation limits SIM_WIDTH and SIM_HEIGHT, so the arguments are in
        /// simulation units.
        /// </summary>
        public bool InBounds(int gridX, int gridY)
        {
            return gridX < SIM_WIDTH && gridY >= 0 && gridY < SIM_HEIGHT;
        }
        /// <summary>
        /// Both upper limits are inclusive here, e.g. (-300, 40000) becomes (0, 32000), and x 19000
        /// becomes 18000.
        /// </summary>
        public static void ClampInBounds(ref int posX, ref int posY)
        {
            posX = Math.Max(Math.Min(posX, SIM_WIDTH), 0);
            posY = Math.Max(Math.Min(posY, SIM_HEIGHT), 0);
        }

        /// <summary>
        /// Splits at x = 9000: anything below goes to lane A's centre (3500), and 9000 or more goes
        /// to lane B's centre (14500).
        /// </summary>
        public static int GetClosestCenterLaneXOffset(int posX)
        {
            if (posX < SIM_HALF_WIDTH)
            {
                return SIM_LANE_A_X_CENTER;
            }
            else
            {
                return SIM_LANE_B_X_CENTER;
            }
        }

        /// <summary>
        /// Clamps x into the bridge span on its half of the board, e.g. 7000 becomes 5500 and 12000
        /// becomes 12500; values already inside a span are returned unchanged.
        /// </summary>
        public static int GetClosestLaneXOffset(int posX)
        {
            if (posX < SIM_HALF_WIDTH)
            {
                return Math.Max(Math.Min(posX, SIM_BRIDGE_A_X_RIGHT), SIM_BRIDGE_A_X_LEFT);
            }
            else
            {
                return Math.Max(Math.Min(posX, SIM_BRIDGE_B_X_RIGHT), SIM_BRIDGE_B_X_LEFT);
            }
        }

        /// <summary>
        /// Team 0 defends y below 16000 and team 1 y above it; a unit at exactly 16000 is in
        /// neither end.
        /// </summary>
        public static bool InDefensiveEnd(int team, int posX, int posY)
        {
            if (team == 0)
            {
                return posY < SIM_HALF_HEIGHT;
            }
            else
            {
                return posY > SIM_HALF_HEIGHT;
            }
        }
        /// <summary>
        /// The margins differ by team: team 0 counts as before the enemy towers while y &lt; 24000
        /// (25000 - 1000), team 1 while y &gt; 8000 (6000 + 2000).
        /// </summary>
        public static bool BeforeEnemyTowers(int team, int posX, int posY)
        {
            if (team == 0)
            {
                return posY < SIM_TOWER_TEAM_1_Y - 1000;
            }
            else
            {
                return posY > SIM_TOWER_TEAM_0_Y + 2000;
            }
        }

        /// <summary>
        /// Team 0's zone is 0 &lt; y &lt; 7000 and team 1's is 25000 &lt; y &lt; 32000, with both
        /// ends exclusive.
        /// </summary>
        public static bool BeforeAllyTowers(int team, int posX, int posY)
        {
            if (team == 0)
            {
                return posY > 0 && posY < SIM_TOWER_TEAM_0_Y + 1000;
            }
            else
            {
                return posY < SIM_HEIGHT && posY > SIM_TOWER_TEAM_1_Y;
            }
        }

        /// <summary>
        /// Strict comparisons, so x exactly on a span edge (1500, 5500, 12500, 16500) is not in a
        /// lane.
        /// </summary>
        public static bool InLane(int posX)
        {
            return (posX > SIM_BRIDGE_A_X_LEFT && posX < SIM_BRIDGE_A_X_RIGHT) || (posX > SIM_BRIDGE_B_X_LEFT && posX < SIM_BRIDGE_B_X_RIGHT);
        }
        /// <summary>
        /// True only inside the open band 14500 &lt; y &lt; 17500 and away from both bridge spans.
        /// </summary>
        public static bool OnRiver(int posX, int posY)
        {
            return (!InLane(posX) && posY < SIM_RIVER_Y_TOP && posY > SIM_RIVER_Y_BOTTOM);
        }
        #region Navigation
        /// <summary>
        /// Acts only while posY is inside the river band. Near a bridge (its span plus 250 units
        /// either side) a unit outside the span is moved onto the span edge and back to the bank on
        /// its current half, e.g. (1300, 15000) becomes (1500, 14500); a unit already on the span
        /// keeps its position and can cross. Away from both bridges only y changes, and prevPosY
        /// picks the bank the unit came from, so it cannot step over the water.
        /// </summary>
        public static void ClampToBridges(ref int posX, ref int posY, int prevPosY)
        {
            if (posY < SIM_RIVER_Y_TOP && posY > SIM_RIVER_Y_BOTTOM)
            {
                if (posX >= SIM_BRIDGE_A_X_LEFT - 250 && posX <= SIM_BRIDGE_A_X_RIGHT + 250)
                {
                    int cX = Math.Max(Math.Min(posX, SIM_BRIDGE_A_X_RIGHT), SIM_BRIDGE_A_X_LEFT);
                    if (posX != cX)
                    {
                        posX = cX;
                        if (posY > SIM_HALF_HEIGHT)
                        {
                            posY = SIM_RIVER_Y_TOP;
                        }
                        else
                        {
                            posY = SIM_RIVER_Y_BOTTOM;
                        }
                    }
                }
                else if (posX >= SIM_BRIDGE_B_X_LEFT - 250 && posX <= SIM_BRIDGE_B_X_RIGHT + 250)
                {
                    int cX = Math.Max(Math.Min(posX, SIM_BRIDGE_B_X_RIGHT), SIM_BRIDGE_B_X_LEFT);
                    if (posX != cX)
                    {
                        posX = cX;
                        if (posY > SIM_HALF_HEIGHT)
                        {
                            posY = SIM_RIVER_Y_TOP;
                        }
                        else
                        {
                            posY = SIM_RIVER_Y_BOTTOM;
                        }
                    }
                }
                else
                {
                    if (prevPosY < SIM_HALF_HEIGHT)
                    {
                        posY = SIM_RIVER_Y_BOTTOM;
                    }
                    else
                    {
                        posY = SIM_RIVER_Y_TOP;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a push in simulation units and (0,0) whenever x is over a bridge span. The x
        /// part is non-zero only within 25 units outside a span edge while in the river band, and
        /// points back to that edge. The y part pushes toward the nearer bank by halves: y 15200
        /// gives -700 (to 14500) and y 17000 gives +500 (to 17500).
        /// </summary>
        public static IntVector2 GetRiverAvoidVector(int posX, int posY, int radius)
        {
            int ax = 0;
            int ay = 0;
            if (!InLane(posX))
            {
                if (posY < SIM_RIVER_Y_TOP && posY > SIM_RIVER_Y_BOTTOM)
                {
                    if (posX < SIM_BRIDGE_A_X_LEFT && posX > SIM_BRIDGE_A_X_LEFT - 25)
                    {
                        ax = SIM_BRIDGE_A_X_LEFT - posX;
                    }
                    else if (posX < SIM_BRIDGE_A_X_RIGHT + 25 && posX > SIM_BRIDGE_A_X_RIGHT)
                    {
                        ax = SIM_BRIDGE_A_X_RIGHT - posX;
                    }
                    else if (posX < SIM_BRIDGE_B_X_LEFT && posX > SIM_BRIDGE_B_X_LEFT - 25)
                    {
                        ax = SIM_BRIDGE_B_X_LEFT - posX;
                    }
                    else if (posX < SIM_BRIDGE_B_X_RIGHT + 25 && posX > SIM_BRIDGE_B_X_RIGHT)
                    {
                        ax = SIM_BRIDGE_B_X_RIGHT - posX;
                    }
                }

                // Both y ranges lie inside the river band, so the y push applies even where the x
                // push stays zero.
                if (posY > SIM_RIVER_Y_BOTTOM && posY < SIM_HALF_HEIGHT)
                {
                    ay = SIM_RIVER_Y_BOTTOM - posY;
                }
                else if (posY < SIM_RIVER_Y_TOP && posY >= SIM_HALF_HEIGHT)
                {
                    ay = SIM_RIVER_Y_TOP - posY;
                }
            }
            return new IntVector2(ax, ay);
        }
        #endregion
        #endregion
        #region Snapping
        /// <summary>
        /// Takes a position in simulation units and returns its cell index: 3500, 3999 and 4499 all
        /// give 3. C# integer division truncates toward zero, so any value from -499 to 1499 gives
        /// 0.
        /// </summary>
        public static IntVector2 GridToSnap(IntVector2 gridPoint)
        {
            int x = (gridPoint.X - GRID_HALF_RESOLUTION) / GRID_RESOLUTION;
            int y = (gridPoint.Y - GRID_HALF_RESOLUTION) / GRID_RESOLUTION;
            return new IntVector2(x, y);
        }
        /// <summary>
        /// Inverse direction: cell 3 becomes 3500, its centre, so SnapToGrid followed by GridToSnap
        /// returns the same cell.
        /// </summary>
        public static IntVector2 SnapToGrid(IntVector2 snapPoint)
        {
            int x = snapPoint.X * GRID_RESOLUTION + GRID_HALF_RESOLUTION;
            int y = snapPoint.Y * GRID_RESOLUTION + GRID_HALF_RESOLUTION;
            return new IntVector2(x, y);
        }

        /// <summary>
        /// Labels return fixed grid cells: (9,16), (9,3) or (9,21). Any other label, null included,
        /// matches no case and returns the position unchanged.
        /// </summary>
        public static IntVector2 OverrideSnap(IntVector2 position, string snapLabel)
        {
            switch (snapLabel)
            {
                case POSITION_CENTER: return new IntVector2(GRID_HALF_WIDTH, GRID_HALF_HEIGHT);
                case POSITION_MAIN_TOWER: return new IntVector2(GRID_HALF_WIDTH, GRID_KING_TOWER_POSITION_Y);
                case POSITION_BLACK_HOLE: return new IntVector2(GRID_HALF_WIDTH, GRID_BLACK_HOLE_POSITION_Y);
                default: return position;
            }
        }

        /// <summary>
        /// Grid cells of placed buildings, in absolute board coordinates (not mirrored per team);
        /// CheckBuildingInterference scans it linearly on each call.
        /// </summary>
        List<IntVector2> _occupiedCoords = new List<IntVector2>();
        public void AddBuildingToOccupied(IntVector2 pos)
        {
            // The Contains check keeps each cell in the list once, which lets a single Remove
            // clear it later.
            if (_occupiedCoords.Contains(pos)) return;
            _occupiedCoords.Add(pos);
        }
        public void RemoveBuildingFromOccupied(IntVector2 pos)
        {
            if (_occupiedCoords.Contains(pos))
            {
                _occupiedCoords.Remove(pos);
            }
        }

        /// <summary>
        /// Clears only the static reference; the occupied list stays on this object.
        /// </summary>
        public void CleanUp()
        {
            Instance = null;
        }

        /// <summary>
        /// Checks the start cell, then walks outward in diamond rings (cells at Manhattan distance
        /// 1, then 2, and so on), testing each with CheckValidGrid and returning the first that
        /// passes. After 1000 tests (about 21 full rings) it returns the last cell reached without
        /// a final check.
        /// </summary>
        private IntVector2 FindNearestValidPoint(int x, int y, int slot, int cardType, int objective, bool freeSpawn = false)
        {
            if (CheckValidGrid(x, y, slot, cardType, objective, freeSpawn))
            {
                return new IntVector2(x, y);
            }
            int dir = 0;

            // On an edge row or column the first ring starts at another point of the same diamond,
            // left of the cell for y 0 or above it for x 0, so the first steps head onto the
            // board; when both are 0 the x rule wins.
            if (y == 0)
            {
                dir = 1;
            }

            if (x == 0)
            {
                dir = 2;
            }

            int tempX = x;
            int tempY = y;

            tempX = (dir == 1) ? (tempX - 1) : ((dir == 3) ? (tempX + 1) : tempX);
            tempY = (dir == 0) ? (tempY - 1) : ((dir == 2) ? (tempY + 1) : tempY);

            for (int i = 0; i < GRID_RESOLUTION; i++)
            {
                if (CheckValidGrid(tempX, tempY, slot, cardType, objective, freeSpawn))
                {
                    return new IntVector2(tempX, tempY);
                }

                // Ring r walks four diagonals: dir 0 goes from (x, y-r) to (x-r, y), dir 1 to (x,
                // y+r), dir 2 to (x+r, y), and dir 3 back toward (x, y-r).
                switch (dir)
                {
                    case 0:
                        tempX--;
                        tempY++;
                        if (tempY == y)
                        {
                            dir = 1;
                        }
                        break;
                    case 1:
                        tempX++;
                        tempY++;
                        if (tempX == x)
                        {
                            dir = 2;
                        }
                        break;
                    case 2:
                        tempX++;
                        tempY--;
                        if (tempY == y)
                        {
                            dir = 3;
                        }
                        break;
                    case 3:
                        tempX--;
                        tempY--;
                        if (tempX == x)
                        {
                            // Closing a ring: the extra step down moves from (x, y-r) to (x,
                            // y-(r+1)), so the next ring is one cell wider and no cell is tested
                            // twice.
                            dir = 0;
                            tempY--;
                        }
                        break;
                }
            }

            return new IntVector2(tempX, tempY);
        }

        #region Spawning
        /// <summary>
        /// Works in simulation units. Team 1 is mirrored through the board centre (x to 18000 - x,
        /// y to 32000 - y), so the caps below are written for team 0 and undone at the end. With
        /// cardType 0 the caps come to 21000 and 14000; with cardType 1 they are 22000 and 15000,
        /// because (1 - cardType) * 1000 is subtracted.
        /// </summary>
        public static void ClampInSpawnableArea(ref int posX, ref int posY, int team, int cardType, int objective)
        {
            if (team == 1)
            {
                posX = SIM_WIDTH - posX;
                posY = SIM_HEIGHT - posY;
            }

            //objective = 0: normal
            //objective = 1: main - cathedral side
            //objective = 2: main - observatory side
            //objective = 3: black hole
            switch (objective)
            {
                case 1:
                    #region Main - cathedral side
                    // For objective 1 the part left of x = 11000 may reach the far cap; a point
                    // there that also sits right of centre beyond the lower cap is moved to x =
                    // 9000 - (1 - cardType) * 1000.
                    if (posX < 11 * GRID_RESOLUTION)
                    {
                        //if shrink, background spawning is reduced
                        if (posY > 22000 - (1 - cardType) * GRID_RESOLUTION)
                        {
                            posY = 22000 - (1 - cardType) * GRID_RESOLUTION;
                        }
                        //can't spawn across
                        if (posY > GRID_LANE_B_X_RIGHT * GRID_RESOLUTION && posX >= SIM_HALF_WIDTH)
                        {
                            posX = SIM_HALF_WIDTH - (1 - cardType) * GRID_RESOLUTION;
                        }
                    }
                    else
                    {
                        // Right of x = 11000 only the lower cap holds, except that a point beyond
                        // the far cap is pulled back to it and shifted to the left-of-centre
                        // column.
                        if (posY > 22000 - (1 - cardType) * GRID_RESOLUTION)
                        {
                            if (posY > 22000 - (1 - cardType) * GRID_RESOLUTION)
                            {
                                posY = 22000 - (1 - cardType) * GRID_RESOLUTION;
                            }
                            posX = SIM_HALF_WIDTH - (1 - cardType) * GRID_RESOLUTION;
                        }
                        else if (posY > GRID_LANE_B_X_RIGHT * GRID_RESOLUTION - (1 - cardType) * GRID_RESOLUTION)
                        {
                            posY = GRID_LANE_B_X_RIGHT * GRID_RESOLUTION - (1 - cardType) * GRID_RESOLUTION;
                        }
                    }
                    #endregion
                    break;
                case 2:
                    #region Main - observatory side
                    // Objective 2 mirrors objective 1: the expanded region is on the right, the
                    // split is at x = 7000, and points are pushed to x = 9000 + cardType * 1000.
                    if (posX < 7000)
                    {
                        if (posY > 22000 - (1 - cardType) * GRID_RESOLUTION)
                        {
                            if (posY > 22000 - (1 - cardType) * GRID_RESOLUTION)
                            {
                                posY = 22000 - (1 - cardType) * GRID_RESOLUTION;
                            }
                            posX = SIM_HALF_WIDTH + cardType * GRID_RESOLUTION;
                        }
                        else if (posY > GRID_LANE_B_X_RIGHT * GRID_RESOLUTION - (1 - cardType) * GRID_RESOLUTION)
                        {
                            posY = GRID_LANE_B_X_RIGHT * GRID_RESOLUTION - (1 - cardType) * GRID_RESOLUTION;
                        }
                    }
                    else
                    {
                        if (posY > 22000 - (1 - cardType) * GRID_RESOLUTION)
                        {
                            posY = 22000 - (1 - cardType) * GRID_RESOLUTION;
                        }
                        if (posY > GRID_LANE_B_X_RIGHT * GRID_RESOLUTION && posX <= SIM_HALF_WIDTH)
                        {
                            posX = SIM_HALF_WIDTH + cardType * GRID_RESOLUTION;
                        }
                    }
                    #endregion
                    break;
                case 3:
                    #region Black hole
                    // Objective 3 applies only the far cap, across the full width.
                    if (posY > 22000 - (1 - cardType) * GRID_RESOLUTION)
                    {
                        posY = 22000 - (1 - cardType) * GRID_RESOLUTION;
                    }
                    #endregion
                    break;
                default:
                    #region Normal
                    // Any other objective caps y at 14000 for cardType 0 and 15000 for cardType 1.
                    if (posY > GRID_LANE_B_X_RIGHT * GRID_RESOLUTION - (1 - cardType) * GRID_RESOLUTION)
                    {
                        posY = GRID_LANE_B_X_RIGHT * GRID_RESOLUTION - (1 - cardType) * GRID_RESOLUTION;
                    }
                    #endregion
                    break;
            }
            // Mirrors team 1 back so the caller gets board coordinates again.
            if (team == 1)
            {
                posX = SIM_WIDTH - posX;
                posY = SIM_HEIGHT - posY;
            }
        }

        /// <summary>
        /// Grid-cell version of spawn placement: bounds first, then overlap. The nearest-point
        /// search runs only when the cell overlaps the king tower block or a building, and since it
        /// uses CheckValidGrid its result also has to lie in the spawn area.
        /// </summary>
        public IntVector2 SnapInSpawnableArea(int x, int y, int slot, int cardType, int objective, bool freeSpawn = false)
        {
            if (!IsInBounds(x, y, slot, cardType, objective, freeSpawn))
            {
                IntVector2 snap = SnapIntoBounds(x, y, slot, cardType, objective, freeSpawn);
                x = snap.X;
                y = snap.Y;
            }

            if (CheckKingTowerInterference(x, y, slot, cardType) || CheckBuildingInterference(x, y, cardType))
            {
                IntVector2 np = FindNearestValidPoint(x, y, slot, cardType, objective, freeSpawn);
                x = np.X;
                y = np.Y;
            }

            return new IntVector2(x, y);
        }
        /// <summary>
        /// cardType is reduced to a 0 or 1 edge margin here, so cardType 1 keeps one cell clear of
        /// each board edge; example: (-2, 40) with cardType 1 becomes (-2 raised to 1, 40 capped to
        /// 30) before the objective clamps.
        /// </summary>
        private IntVector2 SnapIntoBounds(int x, int y, int slot, int cardType, int objective, bool freeSpawn = false)
        {
            cardType = (cardType == 1) ? 1 : 0;

            if (x <= cardType)
            {
                x = cardType;
            }

            if (y <= cardType)
            {
                y = cardType;
            }

            // Upper x limit is 17 - cardType, i.e. the last column minus the margin.
            if (x > OPPONENT_NORMAL_Y - cardType)
            {
                x = OPPONENT_NORMAL_Y - cardType;
            }

            if (y == 15)
            {
                if (x != 3 || x != 14)
                {
                    y = 14;
                }
            }

            if (y == 16)
            {
                if (x != 3 || x != 14)
                {
                    y = OPPONENT_NORMAL_Y;
                }
            }

            // Last row is 31, so the far limit is 31 - cardType.
            if (y > 31 - cardType)
            {
                y = 31 - cardType;
            }

            // With freeSpawn only the edge limits above apply; the team territory clamps below are
            // skipped.
            if (!freeSpawn)
            {
                // Same 17 - x, 31 - y mirror used by the other grid methods, done here and undone
                // after the switch.
                if (AISystem.SlotToTeam(slot) == 1)
                {
                    x = OPPONENT_NORMAL_Y - x;
                    y = 31 - y;
                }

                //objective = 0: normal
                //objective = 1: cathedral side
                //objective = 2: amusement side
                //objective = 3: black hole
                switch (objective)
                {
                    case 1:
                        #region Main - cathedral side
                        // Objective 1 left part: rows up to 21 - cardType are allowed, but columns
                        // 9 and 10 are moved to 8 - cardType; e.g. (10, 18) with cardType 0
                        // becomes (8, 18).
                        if (x < 11)
                        {
                            //if shrink, background spawning is reduced
                            if (y > 21 - cardType)
                            {
                                y = 21 - cardType;
                            }
                            //can't spawn across
                            if (x >= 9)
                            {
                                x = 9 - 1 - cardType;
                            }
                        }
                        else
                        {
                            // Columns 11 and up: a cell past row 21 - cardType is pulled back and
                            // moved to column 8 - cardType, and any other cell past row 14 -
                            // cardType is capped there.
                            if (y > 21 - cardType)
                            {
                                if (y > 21 - cardType)
                                {
                                    y = 21 - cardType;
                                }
                                x = 9 - 1 - cardType;
                            }
                            else if (y > 14 - cardType)
                            {
                                y = 14 - cardType;
                            }
                        }
                        #endregion
                        break;
                    case 2:
                        #region Main - observatory side
                        // Objective 2 mirrors the rule: columns below 7 are capped at row 14 -
                        // cardType, or moved to column 9 + cardType if they are past row 21 -
                        // cardType.
                        if (x < 7)
                        {
                            if (y > (21 - cardType))
                            {
                                if (y > 21 - cardType)
                                {
                                    y = 21 - cardType;
                                }
                                x = 9 + cardType;
                            }
                            else if (y > 14 - cardType)
                            {
                                y = 14 - cardType;
                            }
                        }
                        else
                        {
                            if (y > 21 - cardType)
                            {
                                y = 21 - cardType;
                            }
                            // On the expanded side the column is raised to at least 9 + cardType;
                            // e.g. column 8 with cardType 0 becomes 9.
                            if (x <= 9 + cardType)
                            {
                                x = 9 + cardType;
                            }
                        }
                        #endregion
                        break;
                    case 3:
                        #region Black hole
                        if (y > 21 - cardType)
                        {
                            y = 21 - cardType;
                        }
                        #endregion
                        break;
                    default:
                        #region Normal
                        // Default territory ends at row 14 - cardType, just short of the river
                        // rows.
                        if (y > 14 - cardType)
                        {
                            y = 14 - cardType;
                        }
                        #endregion
                        break;
                }
                if (AISystem.SlotToTeam(slot) == 1)
                {
                    x = OPPONENT_NORMAL_Y - x;
                    y = 31 - y;
                }
            }
            return new IntVector2(x, y);
        }

        /// <summary>
        /// Checks run in this order: board margin, river rows, king tower block, spawn area, then
        /// buildings; the first failure returns false.
        /// </summary>
        private bool CheckValidGrid(int x, int y, int slot, int cardType, int objective, bool freeSpawn = false)
        {
            if (cardType >= 2)
                if (x >= 0 || y >= 0 || x < GRID_WIDTH || y < 32)
                {
                    return true;
                }

            // cardType works as an edge margin: 1 excludes the outer ring of cells, e.g. column 17
            // or row 31.
            if (x < cardType || y < cardType || x >= GRID_WIDTH - cardType || y >= 32 - cardType)
            {
                return false;
            }

            // Rows 15 and 16 are the river; only the bridge columns 3 and 14 are allowed there.
            if (y >= GRID_RIVER_Y_BOTTOM && y <= GRID_RIVER_Y_TOP)
            {
                if (x != GRID_BRIDGE_A_X && x != GRID_BRIDGE_B_X)
                {
                    return false;
                }
            }

            if (CheckKingTowerInterference(x, y, slot, cardType))
            {
                return false;
            }

            if (!IsInSpawnArea(x, y, slot, cardType, objective, freeSpawn))
            {
                return false;
            }

            if (CheckBuildingInterference(x, y, cardType))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// With freeSpawn the margin is reduced to 0 or 1; otherwise the raw cardType is the
        /// margin, so cardType 2 keeps two cells from every edge. Cells inside the margin still
        /// have to pass IsInSpawnArea.
        /// </summary>
        private bool IsInBounds(int x, int y, int slot, int cardType, int objective, bool freeSpawn = false)
        {
            if (freeSpawn)
            {
                int cardOffset = (cardType == 1) ? 1 : 0;
                if (x < cardOffset || y < cardOffset || x >= GRID_WIDTH - cardOffset || y >= 32 - cardOffset)
                {
                    return false;
                }
            }
            else if (x < cardType || y < cardType || x >= GRID_WIDTH - cardType || y >= 32 - cardType)
            {
                return false;
            }

            return IsInSpawnArea(x, y, slot, cardType, objective, freeSpawn);
        }

        /// <summary>
        /// Coordinates are mirrored into team 0's frame so one table serves both king towers.
        /// cardType 2 or more never collides. cardType 1 is blocked in rows 0 to 5, columns 6 to
        /// 11; any other cardType in rows 1 to 4, columns 7 to 10.
        /// </summary>
        private bool CheckKingTowerInterference(int x, int y, int slot, int cardType)
        {
            if (AISystem.SlotToTeam(slot) == 1)
            {
                x = OPPONENT_NORMAL_Y - x;
                y = 31 - y;
            }

            if (cardType >= 2)
                return false;

            if (cardType == 1)
            {
                if (y <= GRID_TOWER_TEAM_0_Y - 1)
                {
                    if (x > GRID_TOWER_TEAM_0_Y - 1 && x < 9)
                    {
                        return true;
                    }
                    if (x < 12 && x >= 9)
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (y == GRID_TOWER_TEAM_0_Y - 5 && x >= GRID_TOWER_TEAM_0_Y + 1 && x <= OPPONENT_EXPANDED_Y)
                {
                    return true;
                }
                if (y >= GRID_TOWER_TEAM_0_Y - 4 && y <= 3 && x >= GRID_TOWER_TEAM_0_Y + 1 && x <= OPPONENT_EXPANDED_Y)
                {
                    if (x < 9)
                        return true;
                    else
                        return true;
                }
                if (y == GRID_TOWER_TEAM_0_Y - 2 && x >= GRID_TOWER_TEAM_0_Y + 1 && x <= OPPONENT_EXPANDED_Y)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Overlap uses the larger of the two axis distances: a cell is blocked when both |dx| and
        /// |dy| are below 2 + cardType, i.e. a 3 by 3 block around each building for cardType 0 and
        /// 5 by 5 for cardType 1. The slot is not consulted, so buildings of both teams block.
        /// </summary>
        public bool CheckBuildingInterference(int x, int y, int cardType)
        {
            for (int i = 0; i < _occupiedCoords.Count; i++)
            {
                if (Math.Abs(_occupiedCoords[i].X - x) < 2 + cardType)
                {
                    if (Math.Abs(_occupiedCoords[i].Y - y) < 2 + cardType)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// River rows and the board's height are checked for everyone. Otherwise, unless freeSpawn,
        /// the cell is mirrored into team 0's frame and the objective decides which half may reach
        /// row 21 - cardType (PLAYER_EXPANDED_Y is exclusive) instead of row 14 - cardType.
        /// Example, objective 1 with cardType 0: (5, 20) passes since 20 &lt; 22, but (12, 20)
        /// fails since 20 is not below 15. The split here is column 9, while SnapIntoBounds splits
        /// at columns 11 and 7.
        /// </summary>
        private bool IsInSpawnArea(int x, int y, int slot, int cardType, int objective, bool freeSpawn = false)
        {
            //bridge
            if (y >= GRID_RIVER_Y_BOTTOM && y <= GRID_RIVER_Y_TOP)
            {
                if (x != GRID_BRIDGE_A_X && x != GRID_BRIDGE_B_X)
                {
                    return false;
                }
            }

            if (y >= GRID_HEIGHT)
            {
                return false;
            }

            // freeSpawn accepts any cell that passed the river and height checks, with no team
            // territory limit.
            if (!freeSpawn)
            {
                if (AISystem.SlotToTeam(slot) == 1)
                {
                    x = OPPONENT_NORMAL_Y - x;
                    y = 31 - y;
                }

                switch (objective)
                {
                    case 1:
                        //Cathedral/defenders
                        if (x < GRID_HALF_WIDTH)
                        {
                            if (y < PLAYER_EXPANDED_Y - cardType)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (y < PLAYER_NORMAL_Y - cardType)
                            {
                                return true;
                            }
                        }
                        break;
                    case 2:
                        //Observatory/amusement
                        if (x < GRID_HALF_WIDTH)
                        {
                            if (y < PLAYER_NORMAL_Y - cardType)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (y < PLAYER_EXPANDED_Y - cardType)
                            {
                                return true;
                            }
                        }
                        break;
                    case 3:
                        //Surp baj/black hole
                        if (y < PLAYER_EXPANDED_Y - cardType)
                        {
                            return true;
                        }
                        break;
                    default:
                        //other
                        if (y < PLAYER_NORMAL_Y - cardType)
                        {
                            return true;
                        }
                        break;
                }
                // Every case that did not return true ends here, so a cell past its objective's
                // row limit is outside the spawn area.
                return false;
            }
            return true;
        }

        #endregion
        #endregion
    }
}
