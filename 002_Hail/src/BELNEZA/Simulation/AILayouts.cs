/*
 * Turns a named formation into absolute positions around an anchor point. GetLayout picks a fixed
 * list of grid offsets by id and mirrors it through the origin when AISystem.SlotToTeam reports
 * team 1. ApplyLayout then multiplies every offset by Spacing and adds the anchor. Each Get*
 * helper builds a new list on every call, so changing a returned list never affects a later
 * layout. An id with no case returns the anchor alone.
 */
using System.Collections.Generic;

namespace BELNEZA.Simulation
{
    public static class AILayouts
    {
        /// <summary>
        /// Example: id "two" for a slot on team 1 with anchor (1000, 500). The offsets (2,0) and
        /// (-2,0) flip to (-2,0) and (2,0), then scale by 333, giving (334, 500) and (1666, 500).
        /// </summary>
        public static List<IntVector2> GetLayout(string id, int x, int y, int slot)
        {
            List<IntVector2> vectors;
            switch (id)
            {
                case "three_forward":
                    vectors = GetThreeForward();
                    break;

                case "line":
                    vectors = GetLine();
                    break;

                case "three":
                    vectors = GetThree();
                    break;

                case "three_backward":
                    vectors = GetThreeBackward();
                    break;

                case "two_forward":
                    vectors = GetTwoForward();
                    break;

                case "two":
                    vectors = GetTwo();
                    break;

                case "two_backward":
                    vectors = GetTwoBackward();
                    break;

                case "one_spawn":
                    vectors = GetOneSpawn();
                    break;

                case "two_spawn":
                    vectors = GetTwoSpawn();
                    break;

                case "three_spawn":
                    vectors = GetThreeSpawn();
                    break;

                case "four_forward":
                    vectors = GetFourForward();
                    break;

                case "four":
                    vectors = GetFour();
                    break;

                case "four_backward":
                    vectors = GetFourBackward();
                    break;

                case "five":
                    vectors = GetFive();
                    break;

                case "six":
                    vectors = GetSix();
                    break;

                case "triangle":
                    vectors = GetTriangle();
                    break;

                case "mummyhorde":
                    vectors = GetHorde();
                    break;

                // An unknown id skips both the flip and the spacing and yields exactly one
                // position, the anchor itself. The string match is case-sensitive, so "Line" also
                // lands here.
                default:
                    return new List<IntVector2>()
                    {
                        new IntVector2(x, y)
                    };
            }

            // The flip must come before ApplyLayout, because negating afterwards would also negate
            // the anchor. For team 1, the offsets with positive Y therefore end up on the
            // negative-Y side of the anchor.
            if (AISystem.SlotToTeam(slot) == 1) vectors = FlipLayout(vectors);
            vectors = ApplyLayout(x, y, vectors);

            return vectors;
        }

        /// <summary>
        /// One point four rows ahead, which is 1332 units along Y after spacing.
        /// </summary>
        private static List<IntVector2> GetOneSpawn()
        {
            List<IntVector2> vectors = new List<IntVector2>
            {
                new IntVector2(0, 4),
            };
            return vectors;
        }

        /// <summary>
        /// Three units in a column one, two and three rows ahead; no unit stands on the anchor
        /// itself.
        /// </summary>
        private static List<IntVector2> GetLine()
        {
            List<IntVector2> vectors = new List<IntVector2>
            {
                new IntVector2(0, 1),
                new IntVector2(0, 2),
                new IntVector2(0, 3)
            };
            return vectors;
        }

        /// <summary>
        /// Same spawn row as one_spawn, with the units two columns to each side of center.
        /// </summary>
        private static List<IntVector2> GetTwoSpawn()
        {
            List<IntVector2> vectors = new List<IntVector2>
            {
                new IntVector2(2, 4),
                new IntVector2(-2, 4)
            };
            return vectors;
        }

        /// <summary>
        /// Spawn row again, with a center unit and side units widened to three columns.
        /// </summary>
        private static List<IntVector2> GetThreeSpawn()
        {
            List<IntVector2> vectors = new List<IntVector2>
            {
                new IntVector2(0, 4),
                new IntVector2(3, 4),
                new IntVector2(-3, 4)
            };
            return vectors;
        }

        /// <summary>
        /// two_forward, two and two_backward share the x offsets of ±2 and differ only in their
        /// row: +2, 0 and -2.
        /// </summary>
        private static List<IntVector2> GetTwoForward()
        {
            List<IntVector2> vectors = new List<IntVector2>
            {
                new IntVector2(2, 2),
                new IntVector2(-2, 2)
            };
            return vectors;
        }

        private static List<IntVector2> GetTwo()
        {
            List<IntVector2> vectors = new List<IntVector2>
            {
                new IntVector2(2, 0),
                new IntVector2(-2, 0)
            };
            return vectors;
        }

        private static List<IntVector2> GetTwoBackward()
        {
            List<IntVector2> vectors = new List<IntVector2>
            {
                new IntVector2(2, -2),
                new IntVector2(-2, -2)
            };
            return vectors;
        }

        /// <summary>
        /// The three-unit trio mirrors the two-unit trio: x of 0 and ±3, in rows +2, 0 and -2.
        /// </summary>
        private static List<IntVector2> GetThreeForward()
        {
            List<IntVector2> vectors = new List<IntVector2>
            {
                new IntVector2(0, 2),
                new IntVector2(3, 2),
                new IntVector2(-3, 2)
            };
            return vectors;
        }

        private static List<IntVector2> GetThree()
        {
            List<IntVector2> vectors = new List<IntVector2>
            {
                new IntVector2(0, 0),
                new IntVector2(3, 0),
                new IntVector2(-3, 0)
            };
            return vectors;
        }

        private static List<IntVector2> GetThreeBackward()
        {
            List<IntVector2> vectors = new List<IntVector2>
            {
                new IntVector2(0, -2),
                new IntVector2(3, -2),
                new IntVector2(-3, -2)
            };
            return vectors;
        }

        /// <summary>
        /// four_forward, four and four_backward are the same 2-by-2 box, four rows tall and four
        /// columns wide, shifted by two rows each time: rows 4/0, 2/-2 and 0/-4.
        /// </summary>
        private static List<IntVector2> GetFourForward()
        {
            List<IntVector2> vectors = new List<IntVector2>()
            {
                new IntVector2(2, 4),
                new IntVector2(-2, 4),
                new IntVector2(2, 0),
                new IntVector2(-2, 0)
            };
            return vectors;
        }

        private static List<IntVector2> GetFour()
        {
            List<IntVector2> vectors = new List<IntVector2>()
            {
                new IntVector2(2, 2),
                new IntVector2(-2, 2),
                new IntVector2(2, -2),
                new IntVector2(-2, -2)
            };
            return vectors;
        }

        private static List<IntVector2> GetFourBackward()
        {
            List<IntVector2> vectors = new List<IntVector2>()
            {
                new IntVector2(2, 0),
                new IntVector2(-2, 0),
                new IntVector2(2, -4),
                new IntVector2(-2, -4)
            };
            return vectors;
        }

        /// <summary>
        /// A center unit plus four corners three steps out on both axes.
        /// </summary>
        private static List<IntVector2> GetFive()
        {
            List<IntVector2> vectors = new List<IntVector2>()
            {
                new IntVector2(0, 0),
                new IntVector2(3, 3),
                new IntVector2(-3, 3),
                new IntVector2(3, -3),
                new IntVector2(-3, -3)
            };
            return vectors;
        }

        /// <summary>
        /// Two units on the vertical axis three rows out, and two pairs three columns to each side,
        /// one row above and below center.
        /// </summary>
        private static List<IntVector2> GetSix()
        {
            List<IntVector2> vectors = new List<IntVector2>()
            {
                new IntVector2(0, 3),
                new IntVector2(0, -3),
                new IntVector2(3, 1),
                new IntVector2(3, -1),
                new IntVector2(-3, 1),
                new IntVector2(-3, -1)
            };
            return vectors;
        }

        /// <summary>
        /// The apex is two rows ahead and the base one row behind, so the triangle is not centered
        /// on the anchor in Y.
        /// </summary>
        private static List<IntVector2> GetTriangle()
        {
            List<IntVector2> vectors = new List<IntVector2>()
            {
                new IntVector2(0, 2),
                new IntVector2(2, -1),
                new IntVector2(-2, -1),
            };
            return vectors;
        }

        /// <summary>
        /// Sixteen offsets, none on the anchor. Every offset has even coordinates, and the X mirror
        /// of every offset is also in the list. The outermost units reach eight steps, which is
        /// 2664 units, to each side.
        /// </summary>
        private static List<IntVector2> GetHorde()
        {
            List<IntVector2> vectors = new List<IntVector2>()
            {
                new IntVector2(0, 2),
                new IntVector2(0, -2),
                new IntVector2(2, 0),
                new IntVector2(-2, 0),
                new IntVector2(2, 4),
                new IntVector2(-2, 4),
                new IntVector2(2, -4),
                new IntVector2(-2, -4),
                new IntVector2(4, 2),
                new IntVector2(-4, 2),
                new IntVector2(4, -2),
                new IntVector2(-4, -2),
                new IntVector2(6, 0),
                new IntVector2(-6, 0),
                new IntVector2(8, 0),
                new IntVector2(-8, 0)
            };
            return vectors;
        }

        /// <summary>
        /// Rotates each offset 180 degrees, so (3, 2) becomes (-3, -2). It builds a new list and
        /// leaves the input untouched.
        /// </summary>
        public static List<IntVector2> FlipLayout(List<IntVector2> vectors)
        {
            List<IntVector2> newVectors = new List<IntVector2>();
            for (int i = 0; i < vectors.Count; i++)
            {
                newVectors.Add(new IntVector2(-vectors[i].X, -vectors[i].Y));
            }
            return newVectors;
        }

        /// <summary>
        /// World units per grid step, so the spawn row at 4 lies 1332 units from the anchor.
        /// </summary>
        private static int Spacing { get { return 333; } }
        /// <summary>
        /// Example: anchor (0, 0) with offset (-3, 2) gives (-999, 666). The offsets are treated as
        /// grid steps, so passing positions that are already scaled would multiply them by 333
        /// again.
        /// </summary>
        public static List<IntVector2> ApplyLayout(int x, int y, List<IntVector2> vectors)
        {
            List<IntVector2> newVectors = new List<IntVector2>();
            for (int i = 0; i < vectors.Count; i++)
            {
                newVectors.Add(new IntVector2(x + (vectors[i].X * Spacing), y + (vectors[i].Y * Spacing)));
            }
            return newVectors;
        }
    }
}
