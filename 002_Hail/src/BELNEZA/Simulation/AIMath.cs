/*
 * Integer helpers for simulation geometry and timing: percentages, gaps between sized bodies,
 * knockback direction, projectile lead and tick conversion. Inputs and outputs are ints, but the
 * arithmetic in between runs on the FInt fixed-point type and comes back through IntValue. Sizes
 * and ranges share one scale. A size or range unit is 1000 grid units of diameter, so
 * GetSizeRadius, RangeToGrid and the radius terms in GridDistance and GetProjectileRadiusIntersect
 * all halve a ×1000 value.
 */
using System;

namespace BELNEZA.Simulation
{
    public static class AIMath
    {
        /// <summary>
        /// Serves both as the base of 100 in the percent helpers and as the extra margin that
        /// GridDistance subtracts, so changing it alters both kinds of result.
        /// </summary>
        public const int RANGE_BUFFER_RADIUS = 100;

        /// <summary>
        /// Gives a1 as a percentage of a2: (30, 120) gives 25.
        /// </summary>
        public static FInt FIntDivide(int a1, int a2)
        {
            FInt f = (FInt)a1 * (FInt)RANGE_BUFFER_RADIUS / (FInt)a2;
            return f;
        }

        /// <summary>
        /// Takes percent out of 100 of the input: (250, 40) gives 100.
        /// </summary>
        public static FInt FIntPercent(int input, int percent)
        {
            FInt f = ((FInt)input * (FInt)percent / (FInt)RANGE_BUFFER_RADIUS);
            return f;
        }

        public static int IntDivide(int a1, int a2)
        {
            return FIntDivide(a1,a2).IntValue;
        }

        public static int IntPercent(int input, int percent)
        {
            return FIntPercent(input, percent).IntValue;
        }

        /// <summary>
        /// Raises the input by the percentage: (200, 15) gives 230. IntSubtractMult lowers it
        /// instead, so (200, 15) gives 170 there.
        /// </summary>
        public static int IntAddMult(int input, int percent)
        {
            return ((((FInt)input * (FInt)percent / (FInt)RANGE_BUFFER_RADIUS) + (FInt)input).IntValue);
        }

        public static int IntSubtractMult(int input, int percent)
        {
            return ((FInt)input - ((FInt)input * (FInt)percent / (FInt)RANGE_BUFFER_RADIUS)).IntValue;
        }

        public static int Clamp(int value, int min, int max)
        {
            return (value < min) ? min : (value > max) ? max : value;
        }

        public static FInt Clamp(FInt value, FInt min, FInt max)
        {
            return (value < min) ? min : (value > max) ? max : value;
        }

        /// <summary>
        /// Halves range × 1000 to a radius and squares it. For example, range 3 gives 1500², which
        /// is 2,250,000, for comparison against squared grid distances.
        /// </summary>
        public static int RangeToGridSquared(int range)
        {
            FInt r = (FInt)(range * 1000);
            FInt y = r * r / (FInt)4;
            return y.IntValue;
        }

        /// <summary>
        /// The target's position moves by its per-tick velocity (tMx, tMy) for startTick ticks.
        /// Only a moving target is then pushed ahead again by the projectile's flight time to that
        /// point, in a single estimate that is not repeated. Example: target at (1000, 0) moving
        /// (10, 0), startTick 0, shooter at the origin and speed 100 gives 10 ticks, with the aim
        /// at (1100, 0). A speed of zero or less leaves ticks at 0 and the aim at the startTick
        /// position.
        /// </summary>
        public static void PredictProjectileTargetCoordinate(int sX, int sY, int tPx, int tPy, int tMx, int tMy,
            int startTick, int projectileSpeed, out int ticks, out int x, out int y)
        {
            ticks = 0;
            x = tPx + (tMx * startTick);
            y = tPy + (tMy * startTick);
            if(projectileSpeed > 0)
            {
                //If the target is moving, we use the lerp.
                if (tMx != 0 || tMy != 0)
                {
                    int dX = x - sX;
                    int dY = y - sY;

                    // The squares are summed as long before FInt.Create, so offsets beyond about
                    // 46,340 don't overflow int.
                    FInt fd = FPoint.Sqrt(FInt.Create((long)dX * dX + (long)dY * dY, true));
                    ticks = GetDistanceProjectileDelay(fd.IntValue, projectileSpeed);

                    //add the ticks to this location
                    x = x + (ticks * tMx);
                    y = y + (ticks * tMy);
                }
                else
                {
                    //just base it on the current position
                    int dX = tPx - sX;
                    int dY = tPy - sY;

                    FInt fd = FPoint.Sqrt(FInt.Create((long)dX * dX + (long)dY * dY, true));
                    ticks = GetDistanceProjectileDelay(fd.IntValue, projectileSpeed);
                }
            }
        }

        /// <summary>
        /// Gets the composite vectors for the player knockback.
        /// </summary>
        /// <param name="sX">starting x position</param>
        /// <param name="sY">starting y position</param>
        /// <param name="tX">target x position</param>
        /// <param name="tY">target y position</param>
        /// <param name="force">the force to knockback by</param>
        /// <param name="x">resulting x force </param>
        /// <param name="y">resulting y force</param>
        public static void GetKnockbackComponents(int sX, int sY, int tX, int tY, int force, out int x, out int y)
        {
            x = 0;
            y = 0;

            FInt f = FInt.Create(force, true);
            FInt dX = FInt.Create(tX - sX, true);
            FInt dY = FInt.Create(tY - sY, true);

            FInt a = dX * dX + dY * dY;
            // When start and target coincide there is no direction, so both outputs stay 0 instead
            // of dividing by zero.
            if (a == FInt.ZeroF) return;

            a = FPoint.Sqrt2(a);

            // The direction is scaled to the force's length: an offset of (3, 4) with force 10
            // gives a magnitude of 5 and components (6, 8).
            FInt xForce = dX * f / a;
            FInt yForce = dY * f / a;

            x = xForce.IntValue;
            y = yForce.IntValue;
        }

        /// <summary>
        /// Counts 33 ms per tick and keeps the integer part, so 100 ms gives 3 ticks.
        /// </summary>
        public static int MilisecondsToTicks(int miliseconds)
        {
            if (miliseconds == 0) return 0;
            return (FInt.Create(miliseconds, true) / FInt.Create(33, true)).IntValue;
        }

        /// <summary>
        /// Gets returns new x and y coordinates for where a projectile should hit an object of diameter targetDiameter.
        /// </summary>
        public static void GetProjectileRadiusIntersect(int sX, int sY, int tX, int tY, int targetDiameter, out int newX, out int newY)
        {
            // The diameter becomes a radius in grid units (×1000 / 4, so diameter 2 gives 500).
            // The target and source are passed in swapped order, so the point is measured from the
            // target's center toward the shooter and lands on the target's edge.
            FInt fD2 = (FInt)targetDiameter * (FInt)1000 / (FInt)2 / (FInt)2;
            GetPosFromSource(tX,tY,sX,sY,fD2.IntValue, out newX, out newY);
        }

        /// <summary>
        /// Returns a new position based on the source location, the target location and distance
        /// </summary>
        public static void GetPosFromSource(int sX, int sY, int tX, int tY, int distance, out int newX, out int newY)
        {
            int dX = tX - sX;
            int dY = tY - sY;

            // Moves the given distance from the source toward the target: from (0, 0) toward (300,
            // 400) by 100 gives (60, 80). A zero distance, or a target on the source, returns the
            // source unchanged.
            FInt fD = FInt.Create((long)dX * dX + (long)dY * dY, true);
            fD.RawValue = Math.Abs(fD.RawValue);
            FInt Mag = FPoint.Sqrt2(fD);
            FInt fDis = FInt.Create(distance, true);
            FInt fsX = FInt.Create(sX, true);
            FInt fsY = FInt.Create(sY, true);
            FInt ftX = FInt.Create(dX, true);
            FInt ftY = FInt.Create(dY, true);

            FInt nX, nY;
            if (Mag.RawValue != 0 && fDis.RawValue != 0)
            {
                // Working on raw values, the product of the two scaled numbers divided by the
                // scaled magnitude stays at the FInt scale.
                nX.RawValue = fsX.RawValue + ((ftX.RawValue * fDis.RawValue) / Mag.RawValue);
                nY.RawValue = fsY.RawValue + ((ftY.RawValue * fDis.RawValue) / Mag.RawValue);
            }
            else
            {
                nX.RawValue = fsX.RawValue;
                nY.RawValue = fsY.RawValue;
            }

            newX = nX.IntValue;
            newY = nY.IntValue;
        }

        public static int GridDistance(int sX, int sY, int sD, int tX, int tY, int tD, bool debug = false)
        {
            return GridDistance(sX - tX, sY - tY, sD, tD, debug);
        }

        public static int GridDistance(int dX, int dY, int sD, int tD, bool debug = false)
        {
            FInt fD;
            // The value is the raw form of an FInt square, so it is stored straight into RawValue
            // rather than converted again.
            fD.RawValue = GridDistanceSq(dX, dY);//because the distance is multiplied by 1000

            FInt root= FPoint.Sqrt2(fD);
            // Each diameter over 4 is a radius in size units. Example: offset (3000, 4000) with
            // sizes 2 and 2 gives a center distance of 5000, minus radii of 500 and 500, minus
            // 100, which is 3900. Overlapping bodies give a negative result.
            FInt soD = (FInt)tD / (FInt)2 / (FInt)2 + (FInt)sD / (FInt)2 / (FInt)2;
            return root.IntValue - (soD * (FInt)1000).IntValue - RANGE_BUFFER_RADIUS;
        }

        public static long GridDistanceSq(int dX, int dY)
        {
            //https://math.stackexchange.com/questions/506742/distance-between-circles
            FInt fX = FInt.Create((long)Math.Abs(dX), true);
            FInt fY = FInt.Create((long)Math.Abs(dY), true);
            // Every branch yields dX² + dY², because with one axis zero, (fX + fY)² equals the
            // other axis squared: (0, 7) gives 49 and (3, 4) gives 25.
            if (fX == FInt.ZeroF && fY == FInt.ZeroF) return 0;

            FInt dis;
            if (fX == FInt.ZeroF)
            {
                dis = (fX + fY) * (fX + fY);
            }
            else if (fY == FInt.ZeroF)
            {
                dis = (fX + fY) * (fX + fY);
            }
            else
            {
                dis = fX * fX + fY * fY;
            }
           return dis.RawValue;
        }

        /// <summary>
        /// A quarter of size × 1000, matching the radius term GridDistance derives from sD and tD:
        /// size 2 gives 500.
        /// </summary>
        public static int GetSizeRadius(int size)
        {
            return size * 250;
        }

        /// <summary>
        /// Converts a diameter into a grid radius: 3 gives 1500. A diameter of zero is not treated
        /// as no range; it gets a radius of 250.
        /// </summary>
        public static int RangeToGrid(int rangeDiameter)
        {
            FInt fr;
            if (rangeDiameter == 0)
            {
                fr = ((FInt)500) / ((FInt)2);
            }
            else
            {
                fr = (FInt)rangeDiameter * ((FInt)1000) / ((FInt)2);
            }
            return fr.IntValue;
        }

        /// <summary>
        /// The flight time in ticks is distance over speed: 1000 at speed 100 gives 10. A zero
        /// speed returns 0 instead of dividing by zero.
        /// </summary>
        public static int GetDistanceProjectileDelay(int distance, int projectileSpeed)
        {
            if (projectileSpeed == 0) return 0;

            FInt fX = FInt.Create(distance, true);
            FInt fY = FInt.Create(projectileSpeed, true);

            return (fX / fY).IntValue;
        }
    }
}
