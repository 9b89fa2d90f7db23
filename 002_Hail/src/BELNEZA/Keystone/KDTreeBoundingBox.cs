/*
 * Axis-aligned integer rectangles that bound k-d tree subtrees during searches, handed out from a
 * static growable pool that BeginSearch rewinds. Every split copies the parent box and narrows one
 * axis, X on even compare indexes and Y on odd ones.
 */
using System;
using System.Collections.Generic;

namespace BELNEZA.Keystone
{
	public class KDTreeBoundingBox
	{
		private static bool Initialized = false;
		private static int KDBBIndex = 0;
		private static List<KDTreeBoundingBox> KDBBList = new List<KDTreeBoundingBox>();
		
		public int MinX;
		public int MaxX;
		public int MinY;
		public int MaxY;
		
		private KDTreeBoundingBox()
		{
			Init(0, 0, 0, 0);
		}
		
		public static void BeginSearch()
		{
			KDBBIndex = 0;
			
			if (!Initialized)
			{
				// preallocate 25 bounding boxes
				for (int i = 0; i < 25; i++)
				{
					KDBBList.Add(new KDTreeBoundingBox());
				}

				Initialized = true;
			}
		}

		public static KDTreeBoundingBox GetKDTreeBoundingBox(int minX, int maxX, int minY, int maxY)
		{
			KDTreeBoundingBox boundingBox = GetKDTreeBoundingBox();
			boundingBox.Init(minX, maxX, minY, maxY);

			return boundingBox;
		}

		private static KDTreeBoundingBox GetKDTreeBoundingBox(KDTreeBoundingBox box)
		{
			KDTreeBoundingBox boundingBox = GetKDTreeBoundingBox();
			boundingBox.Init(box.MinX, box.MaxX, box.MinY, box.MaxY);

			return boundingBox;
		}

		/// <summary>
		/// Takes the next pooled box and grows the list when the last one is used, so another index
		/// is always available; boxes are never returned one by one and stay valid only until the
		/// next BeginSearch.
		/// </summary>
		private static KDTreeBoundingBox GetKDTreeBoundingBox()
		{
			KDTreeBoundingBox boundingBox = KDBBList[KDBBIndex++];
			if (KDBBIndex >= KDBBList.Count)
			{
				KDBBList.Add(new KDTreeBoundingBox());
			}
			return boundingBox;
		}

		public void Init(int minX, int maxX, int minY, int maxY)
		{
			MinX = minX;
			MaxX = maxX;
			MinY = minY;
			MaxY = maxY;
		}
		
		/// <summary>
		/// Example: at index 0 with box X 0..100 and value 40, this returns X 40..100 and
		/// GetBoxLessThan returns X 0..40; both keep 40.
		/// </summary>
		public KDTreeBoundingBox GetBoxGreaterThan(int compareIndex, int minValue)
		{
			KDTreeBoundingBox newBox = GetKDTreeBoundingBox(this);
			
			if (compareIndex % 2 == 0)
			{
				newBox.MinX = minValue;
			}
			else
			{
				newBox.MinY = minValue;
			}
			
			return newBox;
		}
		
		public KDTreeBoundingBox GetBoxLessThan(int compareIndex, int maxValue)
		{
			KDTreeBoundingBox newBox = GetKDTreeBoundingBox(this);
						
			if (compareIndex % 2 == 0)
			{
				newBox.MaxX = maxValue;
			}
			else
			{
				newBox.MaxY = maxValue;
			}
			
			return newBox;
		}
	}
}
