/*
 * Lays out a list of cells along one axis inside a ScrollRect's content, with the cell count,
 * prefab path, size and data binding all supplied by a delegate, and cell instances drawn from a
 * pool keyed by prefab path. SetUpScrollView computes every cell's top-left position and the
 * content size, and UpdateCells then places, activates and binds each cell. Update performs that
 * layout lazily whenever it is flagged as needed and eases the normalized position toward a target
 * set by ScrollToIndex. The other scroll calls animate the content's anchored position in
 * coroutines that first wait for layout to finish. A direction helper, chosen once in Awake, maps
 * every "scroll axis" and "cross axis" read or write onto x or y.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hail.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace BELNEZA.Keystone.UI
{

    /// <summary>
    /// Needs a ScrollRect and a RectTransform on the same GameObject, and optionally a
    /// UI_ScrollRectOcclusion, which is re-initialised after each layout.
    /// </summary>
    public class SimpleScrollView : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Read as leading padding (x, y) and trailing padding (z, w): x and y are added before the
        /// first cell and as the cell's cross-axis offset, and z and w are added after the last
        /// cell.
        /// </summary>
        public Vector4 Padding;
        /// <summary>
        /// The gap added after every cell on the scroll axis; the trailing gap after the last cell
        /// is removed again in SetUpScrollView.
        /// </summary>
        public Vector2 CellMargins;
        /// <summary>
        /// When true, cells with an AspectRatioFitter are stretched across the view minus padding,
        /// and GetCell writes the computed size onto every cell's sizeDelta.
        /// </summary>
        public bool ForceFitCells = true;
        /// <summary>
        /// Used per second in two ways: Update moves SnapSpeed * deltaTime of the remaining gap
        /// each frame, and ScrollToPositionInternal ends after about 1 / SnapSpeed seconds (0.1 s
        /// at 10).
        /// </summary>
        public float SnapSpeed = 10.0f;
        public float InertiaCutoff = 800.0f;
        public ScrollDirection Direction;
        /// <summary>
        /// Must be set before anything happens, because Update returns early while it is null and
        /// OnDestroy clears it.
        /// </summary>
        public ISimpleScrollViewDelegate Delegate { get; set;}

        /// <summary>
        /// True only after a layout has run and the cells have been placed for it.
        /// </summary>
        public bool Ready
        {
            get { return !_needsLayout && _setup;}
        }

        /// <summary>
        /// Created once in Awake from Direction; because of the null check there, changing
        /// Direction later does not swap the helper.
        /// </summary>
        private ScrollViewDirectionHelper _directionHelper;
        /// <summary>
        /// Holds released cells grouped by their ReuseId, which is the prefab path they were loaded
        /// from.
        /// </summary>
        private ScrollViewCellPool _cellPool = new ScrollViewCellPool();
        private ScrollRect _scrollRect;
        private RectTransform _rectTransform;

        /// <summary>
        /// Maps an index to the cell currently placed for it. UpdateCells adds entries and
        /// DeactivateCell removes them and returns the cell to the pool.
        /// </summary>
        private Dictionary<int, ScrollViewCell> _visibleCells = new Dictionary<int, ScrollViewCell>();
        /// <summary>
        /// The top-left anchored position of every index, rebuilt by each SetUpScrollView;
        /// UpdateCells and ScrollToIndexInternal index into it directly, so they rely on layout
        /// having run for the current count.
        /// </summary>
        private Dictionary<int, Vector2> _cellPosByIndex = new Dictionary<int, Vector2>();
        /// <summary>
        /// Starts true so the first Update with a delegate builds the layout.
        /// </summary>
        private bool _needsLayout = true;
        private bool _errorLogged;
        private Vector2 _newCellRange;
        private int _offset = 5;
        private int _firstVisibleIndex = -1;
        private int _lastVisibleIndex = -1;
        /// <summary>
        /// Sum of opposite paddings per axis, (left + right, top + bottom), computed once in Awake,
        /// so later Padding edits do not reach it.
        /// </summary>
        private Vector2 _totalBorders;
        /// <summary>
        /// Content position at the end of the last Update, compared each frame so that Update can
        /// return early when nothing has moved.
        /// </summary>
        private Vector2 _lastPosition;

        /// <summary>
        /// Set by ScrollToIndexInternal; Update eases toward _lerpTarget while it is set, then
        /// clears it and re-enables the ScrollRect.
        /// </summary>
        private bool _shouldLerp;
        private float _lerpTarget;

        /// <summary>
        /// Receives true from OnBeginDrag and false from OnEndDrag.
        /// </summary>
        public Action<bool> IsDragging;

        /// <summary>
        /// Cleared when Update rebuilds the layout, and set again once UpdateCells has placed the
        /// cells for it.
        /// </summary>
        private bool _setup;
        private UI_ScrollRectOcclusion _scrollOcclusion;

        /// <summary>
        /// The helper is chosen here from Direction, so Direction must be set before the component
        /// wakes.
        /// </summary>
        private void Awake()
        {
            _scrollRect = GetComponent<ScrollRect>();
            _rectTransform = GetComponent<RectTransform>();
            _totalBorders = new Vector2(Padding[0] + Padding[2], Padding[1] + Padding[3]);
            _scrollOcclusion = GetComponent<UI_ScrollRectOcclusion>();
            if (_directionHelper == null)
            {
                if (Direction == ScrollDirection.Horizontal)
                {
                    _directionHelper = new HorizontalScrollViewHelper(this);
                }
                else
                {
                    _directionHelper = new VerticalScrollViewHelper(this);
                }
            }
        }

        /// <summary>
        /// Walks the cells in order, summing the scroll-axis coordinate. Vertical example with top
        /// padding 10, bottom padding 10, heights 100 and 50 and margin 5: the cells land at y -10
        /// and -115, and the sum runs 10, 115, 170, then 165 after the trailing margin is removed
        /// and 175 after bottom padding. The cross-axis sum stays 0, so the clamps below raise it
        /// to the view size, and the scroll axis is raised to at least the view length.
        /// </summary>
        private void SetUpScrollView()
        {
            int cellCount = Delegate.CellCount();

            Vector2 view = _rectTransform.rect.size;
            Vector2 contentXY = Vector2.zero;
            contentXY = _directionHelper.AddCoordinate(contentXY, new Vector2(Padding.x, Padding.y));

            Vector2 smallestCell = view;

            if (cellCount > 0)
            {
                Vector2 cellSize = Vector2.one;
                _newCellRange = Vector2.zero;
                _cellPosByIndex.Clear();

                for (int i = 0; i < cellCount; i++)
                {
                    cellSize = GetCellSize(i);

                    if (_cellPosByIndex.ContainsKey(i) == false)
                    {
                        // y is negated because, under the top-left pivot, moving down the content
                        // means negative anchored y.
                        Vector2 cellPos = new Vector2(contentXY.x, -contentXY.y);
                        cellPos = _directionHelper.SetOffCoordinate(cellPos, new Vector2(Padding.x, Padding.y));

                        _cellPosByIndex.Add(i, cellPos);
                    }

                    contentXY = _directionHelper.AddCoordinate(contentXY, cellSize + CellMargins);

                    if (cellSize.x > _newCellRange.x)
                    {
                        _newCellRange.x = cellSize.x + CellMargins.x;
                    }
                    
                    if (cellSize.y > _newCellRange.y)
                    {
                        _newCellRange.y = cellSize.y + CellMargins.y;
                    }

                    if (cellSize.x < smallestCell.x)
                    {
                        smallestCell.x = cellSize.x + CellMargins.x;
                    }
                    
                    if (cellSize.y < smallestCell.y)
                    {
                        smallestCell.y = cellSize.y + CellMargins.y;
                    }
                }

                contentXY = _directionHelper.AddCoordinate(contentXY, -CellMargins);
            }

            contentXY = _directionHelper.AddCoordinate(contentXY, new Vector2(Padding.z, Padding.w));
            
            if (contentXY.x < view.x)
            {
                contentXY.x = view.x;
            }

            if (contentXY.y < view.y)
            {
                contentXY.y = view.y; 
            }

            _newCellRange = contentXY + view;

            _offset = Mathf.CeilToInt(_directionHelper.GetCoordinate(view) / (_directionHelper.GetCoordinate(smallestCell)));

            // The content is pinned top-left at offset zero, so cell positions are measured from
            // its top-left corner and scrolling restarts at the beginning.
            AlignTransformTopLeft(_scrollRect.content);

            _scrollRect.content.pivot = new Vector2(0,1);
            _scrollRect.content.anchoredPosition = new Vector3(0,0,0);
            _scrollRect.content.sizeDelta = contentXY;
            // Only the chosen axis is left scrollable.
            _scrollRect.horizontal = (Direction == ScrollDirection.Horizontal);
            _scrollRect.vertical =  (Direction == ScrollDirection.Vertical);

            if (_scrollOcclusion != null)
            {
                // Occlusion is re-initialised because the content size and cell set have just
                // changed.
                _scrollOcclusion.Init();
            }
        }

        /// <summary>
        /// Public relayout. The vertical argument goes through the helper to whichever axis
        /// scrolls, so it applies to horizontal lists too; wait delays the work until the end of
        /// the frame.
        /// </summary>
        public void Sort(float vertical = 0, bool wait = false)
        {
            StartCoroutine(SortRoutine(vertical, wait));
        }

        /// <summary>
        /// Writes only the scroll-axis component of the content position, leaving the cross axis
        /// unchanged.
        /// </summary>
        public void SetAnchoredPosition(float vertical)
        {
            var currentPos = _scrollRect.content.anchoredPosition;
            currentPos = _directionHelper.SetCoordinate(currentPos, vertical);
            _scrollRect.content.anchoredPosition = currentPos;
        }
        /// <summary>
        /// Releases all cells and rebuilds the layout, then clears _needsLayout so Update does not
        /// rebuild again. It places the cells one frame later and fires onValueChanged so listeners
        /// see the new position. During that yielded frame, Update may place cells first if the
        /// position changed, because _setup is still false; UpdateCells then reuses those cells
        /// from _visibleCells.
        /// </summary>
        private IEnumerator SortRoutine(float vertical, bool wait)
        {
            if (wait)
            {
                yield return new WaitForEndOfFrame();
            }
            
            SetDirty();
            SetUpScrollView();
            _needsLayout = false;
            SetAnchoredPosition(vertical);
            
            yield return null;
            
            var viewSize = _rectTransform.rect.size;
            var contentStartPosition = GetCoordinateAbs(_scrollRect.content.anchoredPosition);
            var contentEndPosition = contentStartPosition + GetCoordinateAbs(viewSize);

            UpdateCells(contentStartPosition, contentEndPosition);

            _setup = true;
            _scrollRect.onValueChanged.Invoke(_scrollRect.normalizedPosition);
            
            yield return null;
        }

        /// <summary>
        /// Releases every placed cell to the pool and flags a relayout for the next Update or
        /// SortRoutine.
        /// </summary>
        public void SetDirty()
        {
            _needsLayout = true;
            
            // The keys are copied first because DeactivateCell removes entries, and removing from
            // the dictionary while enumerating its Keys would throw.
            var cachedKeys = new List<int>();
            foreach (var key in _visibleCells.Keys)
            {
                cachedKeys.Add(key);
            }
            
            for (var i = 0; i < cachedKeys.Count; i++)
            {
                DeactivateCell(cachedKeys[i]);
            }
            
            _firstVisibleIndex = -1;
            _lastVisibleIndex = -1;
        }

        private void Update()
        {
            if (Delegate == null)
            {
                if (_errorLogged == false)
                {
                    _errorLogged = true;
                }
                return;
            }
            _errorLogged = false;

            // Exponential ease: each frame covers SnapSpeed * deltaTime of the remaining gap,
            // which is about a sixth at SnapSpeed 10 and 60 fps. It snaps off within 0.001 and
            // re-enables the ScrollRect that ScrollToIndexInternal disabled.
            if (_shouldLerp)
            {
                _lerpTarget = Mathf.Clamp(_lerpTarget, 0, 1);

                _directionHelper.SetNormalizedPosition(Mathf.Lerp(_directionHelper.GetNormalizedPosition(), _lerpTarget, this.SnapSpeed * Time.deltaTime));
                if (Mathf.Abs(_directionHelper.GetNormalizedPosition() - _lerpTarget) < 0.001f)
                {
                    _shouldLerp = false;
                    _scrollRect.enabled = true;
                }
            }
            
            // A rebuild also clears _setup so the block below places the cells. Without a rebuild,
            // an unchanged content position ends the frame early.
            if (_needsLayout)
            {
                _setup = false;
                SetUpScrollView();
                _needsLayout = false;
            }
            else
            {
                var position = _scrollRect.content.anchoredPosition;

                if (position == _lastPosition)
                {
                    return;
                }
            }

            // Cells are placed once per layout; later scroll movement only updates _lastPosition.
            if (_setup == false)
            {
                var viewSize = _rectTransform.rect.size;
                var contentStartPosition = GetCoordinateAbs(_scrollRect.content.anchoredPosition);
                var contentEndPosition = contentStartPosition + GetCoordinateAbs(viewSize);
                UpdateCells(contentStartPosition, contentEndPosition);
                
                _setup = true;
                
                var occlusion = gameObject.GetComponent<UI_ScrollRectOcclusion>();

                if (occlusion!=null)
                {
                    occlusion.Init();
                }
            }
            
            _lastPosition = _scrollRect.content.anchoredPosition;
        }

        /// <summary>
        /// Iterates every index from 0 to count - 1, so every cell is instantiated or taken from
        /// the pool, then positioned and bound. An empty or negative count leaves everything
        /// unchanged.
        /// </summary>
        private void UpdateCells(float contentStartPosition, float contentEndPosition)
        {
            var dataCount = Delegate.CellCount();
            
            if (dataCount <= 0)
            {
                return;
            }

            var firstVisible = 0;
            var lastVisible = dataCount - 1;

            for (int i = firstVisible; i <= lastVisible ; i++)
            {
                var prefabKey = Delegate.GetCellPath(i);
                var cellSize = GetCellSize(i);

                ScrollViewCell cell;

                if (_visibleCells.TryGetValue(i, out cell))
                {
                    // The cell already placed for this index is reused.
                }
                else if (i < firstVisible)
                {
                    cell = GetCell(prefabKey, cellSize, true);
                }
                else
                {
                    // New cells are moved to the first sibling slot, so each later index is drawn
                    // behind the earlier ones.
                    cell = GetCell(prefabKey, cellSize, false);
                }

                // Throws if the delegate's count has grown since the last SetUpScrollView, because
                // positions exist only for the indices laid out then.
                var cellPosition = _cellPosByIndex[i];

                cell.RectTransform.anchoredPosition = cellPosition;
                // anchoredPosition sets only x and y, so z is zeroed separately to keep the cell
                // on the content's plane.
                var cellPos =  cell.transform.localPosition;
                cellPos.z = 0;
                cell.transform.localPosition = cellPos;

                // Only newly added cells are activated, since pooled cells were hidden by
                // DeactivateCell.
                if (_visibleCells.ContainsKey(i) == false)
                {
                    _visibleCells.Add(i, cell);

                    cell.gameObject.SetActive(true);
                }

                // Binding runs on each pass, for reused cells as well as new ones.
                Delegate.SetCell(i, cell);
            }

            _firstVisibleIndex = firstVisible;
            _lastVisibleIndex = lastVisible;
        }

        /// <summary>
        /// Out-of-range indices give zero. A zero size from the delegate means "measure the
        /// prefab", which loads it and reads its RectTransform and AspectRatioFitter.
        /// </summary>
        private Vector2 GetCellSize(int pos)
        {
            var cellSize = Vector2.zero;

            if (pos < 0 || pos >= Delegate.CellCount())
            {
                return cellSize;
            }

            var prefabKey = Delegate.GetCellPath(pos);
            cellSize = Delegate.GetCellSize(pos);

            if (cellSize == Vector2.zero)
            {
                var go = UIPrefabsManager.Load(prefabKey, false, false, false, false);
                cellSize = CalculateCellSize(go);
            }

            return cellSize;
        }


        /// <summary>
        /// Vertical, forced-fit example: view width 400 with 20 padding on each side gives width
        /// 360, and with an aspect ratio of 1.8 the height is 200. Horizontal example: view height
        /// 300 minus 20 of borders gives 280, and with HeightControlsWidth and a ratio of 0.5 the
        /// width is 140.
        /// </summary>
        private Vector2 CalculateCellSize(GameObject cellPrefab)
        {
            var cellSize = Vector2.zero;
            
            var ratioFitter = cellPrefab.GetComponent<AspectRatioFitter>();
            var rectTransform = cellPrefab.GetComponent<RectTransform>();

            if (ratioFitter != null)
            {
                var ratio = ratioFitter.aspectRatio;

                if (ForceFitCells)
                {
                    var viewSize = _rectTransform.rect.size;
                    // The y part is negated here and negated again by the horizontal helper's
                    // SetOffCoordinate, so the cross-axis height comes out positive; the vertical
                    // helper copies only x and ignores y.
                    var intermediateSize = new Vector2(viewSize.x - _totalBorders.x, -(viewSize.y - _totalBorders.y));
                    cellSize = _directionHelper.SetOffCoordinate(cellSize, intermediateSize);
                }
                else
                {
                    // Without forced fit, the prefab's own sizeDelta is the base, and the aspect
                    // ratio below still overrides one side of it.
                    cellSize = rectTransform.sizeDelta;
                }

                if (ratioFitter.aspectMode == AspectRatioFitter.AspectMode.HeightControlsWidth)
                {
                    cellSize.x = cellSize.y * ratio;
                }
                else
                {
                    cellSize.y = cellSize.x / ratio;
                }

            }
            else
            {
                cellSize = rectTransform.sizeDelta;
            }

            return cellSize;
        }

        /// <summary>
        /// Takes a pooled cell for the path, or loads a new instance under the content and adds
        /// ScrollViewCell if it lacks one. ReuseId records the path so DeactivateCell returns the
        /// cell to the right pool bucket.
        /// </summary>
        private ScrollViewCell GetCell(string cellPath, Vector2 cellSize, bool isFirstGroup)
        {
            ScrollViewCell cell = _cellPool.GetCell(cellPath);

            if (cell == null)
            {
                GameObject instance = UIPrefabsManager.Load(cellPath, false, true, false, false);
                // Passing false keeps the prefab's local layout values instead of preserving its
                // world position.
                instance.transform.SetParent(_scrollRect.content, false);
                cell = instance.GetComponent<ScrollViewCell>();
                
                if (cell == null)
                {
                    cell = instance.AddComponent<ScrollViewCell>();
                }
            }

            if (cell != null)
            {
                cell.ReuseId = cellPath;

                RectTransform rectTransform = cell.GetComponent<RectTransform>();

                // The cell's pivot and anchors must match the content's top-left pivot for the
                // positions in _cellPosByIndex to land correctly.
                this.AlignTransformTopLeft(rectTransform);

                if (ForceFitCells)
                {
                    rectTransform.sizeDelta = cellSize;
                }
            }

            if (isFirstGroup)
            {
                cell.transform.SetAsLastSibling();
            }
            else
            {
                cell.transform.SetAsFirstSibling();
            }

            return cell;
        }

        /// <summary>
        /// Unknown indices do nothing; a known cell is removed from the map, released under its
        /// ReuseId and hidden.
        /// </summary>
        private void DeactivateCell(int cellIndex)
        {
            if (_visibleCells == null || _visibleCells.ContainsKey(cellIndex) ==false)
            {
                return;
            }

            var cell = _visibleCells[cellIndex];
            _visibleCells.Remove(cellIndex);

            if (cell != null)
            {
                if (_cellPool != null)
                {
                    _cellPool.ReleaseCell(cell.ReuseId, cell);
                }

                cell.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The absolute scroll-axis offset of the content, which is the distance scrolled from the
        /// start. The max bound adds the view length, so content at y 250 with a 600 view spans 250
        /// to 850.
        /// </summary>
        public float GetMinVisibleBound()
        {
            var contentStartPosition = GetCoordinateAbs(_scrollRect.content.anchoredPosition);
            return contentStartPosition;
        }

        public float GetMaxVisibleBound()
        {
            var contentStartPosition = GetCoordinateAbs(_scrollRect.content.anchoredPosition);
            return contentStartPosition + GetCoordinateAbs(_rectTransform.rect.size);
        }

        /// <summary>
        /// Aims at the full content length; ScrollToPositionInternal clamps it to content minus
        /// view, which lands at the end of either axis.
        /// </summary>
        public void ScrollToBottom(bool immediate = false, Action callback = null)
        {
            StartCoroutine(ScrollToPositionInternal(GetCoordinateAbs(_scrollRect.content.rect.size), immediate, callback));
        }

        /// <summary>
        /// Indices without a laid-out position return (-100, -100).
        /// </summary>
        public Vector2 GetCellPosition(int index)
        {
            if (_cellPosByIndex.ContainsKey(index))
            {
                return _cellPosByIndex[index];
            }
            
            return new Vector2(-100,-100);
        }

        /// <summary>
        /// The size is flipped on y because cell y positions grow negative downward. Example: a
        /// cell at y -300 with height 100 ends at -400, spanning 300 to 400, which lies inside a
        /// 250 to 850 view.
        /// </summary>
        public bool IsCellInView(int index)
        {
            var cellPos = GetCellPosition(index);
            var end = cellPos + Vector2.Scale(GetCellSize(index), new Vector2(1, -1));

            return IsRangeVisible(cellPos, end);
        }

        /// <summary>
        /// Returns false while a relayout is pending, and true only when the whole range lies
        /// within the view; a partly visible range gives false.
        /// </summary>
        public bool IsRangeVisible(Vector2 start, Vector2 end)
        {
            if (_needsLayout)
            {
                return false;
            }

            var viewStartPosition = GetCoordinateAbs(_scrollRect.content.anchoredPosition);
            var viewEndPosition = viewStartPosition + GetCoordinateAbs(_rectTransform.rect.size);

            var firstCell = GetCoordinateAbs(start);
            var lastCell = GetCoordinateAbs(end);

            if (firstCell >= viewStartPosition && lastCell <= viewEndPosition)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Centering is dropped for the first and last index and anything outside them, so those
        /// scroll to their own position.
        /// </summary>
        public void ScrollToIndex(int index, bool immediate = false, bool center = true, Action onComplete = null)
        {
            if (gameObject == null || Delegate == null)
            {
                return;
            }
            
            var dataCount = Delegate.CellCount();

            if (index <= 0 || index >= dataCount-1)
            {
                center = false;
            }

            StartCoroutine(this.ScrollToIndexInternal(index, immediate, center, onComplete));
        }

        /// <summary>
        /// Waits for a pending layout, then stops without calling onComplete if the index is out of
        /// range. Centering example: a cell at 1000 with length 100 in a 600 view gives 1000 + (100
        /// - 600) / 2 = 750, a view of 750 to 1350 whose center 1050 matches the cell's center.
        /// </summary>
        private IEnumerator ScrollToIndexInternal(int index, bool immediate, bool center, Action onComplete)
        {
            while (_needsLayout)
            {
                yield return null;
            }
            
            var cellCount = Delegate.CellCount();
            
            if (index < 0 || index >= cellCount)
            {
                yield break;
            }

            var position = GetCoordinateAbs(_cellPosByIndex[index]);
            var viewLength = GetCoordinateAbs(_rectTransform.rect.size);

            if (center)
            {
                position += (GetCoordinateAbs(GetCellSize(index)) - viewLength) * 0.5f;
            }
                
            // Turns the content offset into a 0..1 fraction of content minus view. Vertical
            // normalized position is 1 at the top, so the vertical helper flips it. Example: a cell
            // at 300 in 1500 of content with a 300 view gives 0.25, which becomes 0.75 vertically
            // and stays 0.25 horizontally.
            var scrollable = GetCoordinateAbs(_scrollRect.content.sizeDelta) - viewLength;
            _lerpTarget = _directionHelper.CalculateScrollTarget(scrollable > 0 ? position / scrollable : 0);

            if (immediate)
            {
                // For the last index, the end of the content is set directly instead of the
                // computed fraction.
                if (index == cellCount-1)
                {
                    _directionHelper.SetNormalizedPosition(_directionHelper.CalculateScrollTarget(1));
                }
                else
                {
                    _directionHelper.SetNormalizedPosition(_lerpTarget);    
                }
                
            }
            else
            {
                _shouldLerp = true;   
            }

            // Movement is stopped and the ScrollRect disabled so drag and inertia do not fight the
            // ease; Update re-enables it when the ease finishes.
            if (_shouldLerp)
            {
                _scrollRect.StopMovement();
                _scrollRect.enabled = false;    
            }

            // onComplete runs only after Update has cleared _shouldLerp.
            while (_shouldLerp)
            {
                yield return null;
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }

        public void ScrollToRange(Vector2 startPos, Vector2 endPos, bool immediate, Action onComplete = null)
        {
            var min = GetCoordinateAbs(startPos);
            var max = GetCoordinateAbs(endPos);
            
            
            var contentStartPosition = GetCoordinateAbs(_scrollRect.content.anchoredPosition);
            var contentEndPosition = contentStartPosition + GetCoordinateAbs(_rectTransform.rect.size);

            float distanceFromView = 0;
            
            var scrollPos = contentStartPosition;

            // Only the side that is out of view is scrolled toward, with one CellMargins gap
            // beyond it. If the range is already fully in view, scrollPos stays at the current position.
            if (min < contentStartPosition)
            {
                distanceFromView = contentStartPosition - min;
                // Example: view 400 to 1000, range starting at 300, margin 10 gives 400 - 100 - 10
                // = 290.
                scrollPos = contentStartPosition - distanceFromView - GetCoordinate(CellMargins);
            }
            else if (max > contentEndPosition)
            {
                distanceFromView = max - contentEndPosition;
                // Example: the same view with a range ending at 1100 gives 400 + 100 + 10 = 510,
                // so the view ends at 1110.
                scrollPos = contentStartPosition + distanceFromView + GetCoordinate(CellMargins);
            }

            // Only a coarse clamp to the content length; ScrollToPositionInternal clamps again to
            // content minus view.
            scrollPos = Mathf.Clamp(scrollPos, 0,
                GetCoordinateAbs(_scrollRect.content.sizeDelta));

            StartCoroutine(ScrollToPositionInternal(scrollPos, immediate, onComplete));
        }

        /// <summary>
        /// pos is an absolute scroll-axis distance from the start of the content.
        /// </summary>
        public void ScrollToPosition(float pos, bool immediate, Action onComplete = null)
        {
            StartCoroutine(ScrollToPositionInternal(pos, immediate, onComplete));
        }

        /// <summary>
        /// Waits for a pending layout, then clamps the target to 0 through content length minus
        /// view length; content of 2000 with a 600 view allows 0 to 1400.
        /// </summary>
        private IEnumerator ScrollToPositionInternal(float targetPos, bool immediate, Action onComplete)
        {
            while (_needsLayout)
            {
                yield return null;
            }

            var contentStartPosition = GetCoordinateAbs(_scrollRect.content.anchoredPosition);
            var maxTargetPos = GetCoordinateAbs(_scrollRect.content.rect.size) - GetCoordinateAbs(_rectTransform.rect.size);
            targetPos = Mathf.Clamp(targetPos, 0, maxTargetPos);
            // Horizontal content moves left as it scrolls, so its x is negative.
            var sign = Direction == ScrollDirection.Horizontal ? -1f : 1f;
            
            // Jumps straight to the target and notifies onValueChanged listeners in the same call.
            if (immediate)
            {
                var currentPos = _scrollRect.content.anchoredPosition;
                    currentPos = _directionHelper.SetCoordinate(currentPos, targetPos * sign);
                _scrollRect.content.anchoredPosition = currentPos;
                _scrollRect.onValueChanged.Invoke(_scrollRect.normalizedPosition);

            }
            else
            {
                // Linear move from the starting offset to the target; t rises by SnapSpeed *
                // deltaTime toward 1, so at 10 and 60 fps it takes about 6 frames, with
                // onValueChanged fired after each frame.
                var duration = 1.0f;
                var t = 0f;
                
                while (t < duration)
                {
                    t += this.SnapSpeed * Time.deltaTime;
                    var lerpAmount = Mathf.Clamp(t / duration, 0, 1);
                    var pos = Mathf.Lerp(contentStartPosition, targetPos, lerpAmount);
                    var anchoredPos = _scrollRect.content.anchoredPosition;
                    anchoredPos = _directionHelper.SetCoordinate(anchoredPos, pos * sign);

                    _scrollRect.content.anchoredPosition = anchoredPos;
                    yield return null;
                    _scrollRect.onValueChanged.Invoke(_scrollRect.normalizedPosition);
                }
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>
        /// Update sets enabled back to true when an index ease finishes, overriding a false set
        /// here during a ScrollToIndex.
        /// </summary>
        public void ToggleScrolling(bool enabled)
        {
            _scrollRect.enabled = enabled;
        }

        /// <summary>
        /// Pivot and both anchors at (0, 1) make anchoredPosition measure from the parent's
        /// top-left corner.
        /// </summary>
        private void AlignTransformTopLeft(RectTransform rectTransform)
        {
            rectTransform.pivot = new Vector2(0, 1);
            rectTransform.anchorMin = new Vector2(0, 1);
            rectTransform.anchorMax = new Vector2(0, 1);
        }

        private float GetCoordinate(Vector2 vector2)
        {
            return _directionHelper.GetCoordinate(vector2);
        }
        
        /// <summary>
        /// Absolute value because vertical cell positions are negative and horizontal content x
        /// goes negative as it scrolls, while the callers compare positive distances from the
        /// start.
        /// </summary>
        private float GetCoordinateAbs(Vector2 vector2)
        {
            return Mathf.Abs(_directionHelper.GetCoordinate(vector2));
        }


        /// <summary>
        /// Releases pooled cells through the pool and drops the delegate reference.
        /// </summary>
        private void OnDestroy()
        {
            if (_cellPool != null)
                _cellPool.Destroy();

            Delegate = null;
        }

        /// <summary>
        /// GetCellSize may return zero to have the size measured from the prefab at GetCellPath;
        /// SetCell is called each time a cell is placed for an index.
        /// </summary>
        public interface ISimpleScrollViewDelegate
        {
            int CellCount();
            string GetCellPath(int index);
            void SetCell(int index, ScrollViewCell cell);
            Vector2 GetCellSize(int index);
        }

        public enum ScrollDirection
        {
            Horizontal,
            Vertical
        }
        
        /// <summary>
        /// Separates the scroll axis (Get, Set and AddCoordinate) from the cross axis
        /// (SetOffCoordinate), and maps a 0..1 fraction from the start onto the ScrollRect's
        /// normalized position.
        /// </summary>
        public abstract class ScrollViewDirectionHelper
        {
            protected SimpleScrollView _scrollView;

            public abstract float GetCoordinate(Vector2 vector2);
            public abstract Vector2 SetCoordinate(Vector2 vector2, float value);

            public abstract Vector2 SetOffCoordinate(Vector2 vectorValue, Vector2 value);
            public abstract Vector2 AddCoordinate(Vector2 vectorValue, Vector2 valueToAdd);

            public abstract float GetNormalizedPosition();
            public abstract void SetNormalizedPosition(float normalizedPosition);

            public abstract float CalculateScrollTarget(float scrollTarget);
        }
        
        /// <summary>
        /// The scroll axis is y. The target is flipped because the ScrollRect's vertical normalized
        /// position is 1 at the top.
        /// </summary>
        public class VerticalScrollViewHelper : ScrollViewDirectionHelper
        {
            public VerticalScrollViewHelper(SimpleScrollView scrollView)
            {
                this._scrollView = scrollView;
            }
            
            public override float GetCoordinate(Vector2 vector2)
            {
                return vector2.y;
            }

            public override Vector2 SetCoordinate(Vector2 vector2, float value)
            {
                vector2.y = value;
                return vector2;
            }

            public override Vector2 SetOffCoordinate(Vector2 vectorValue, Vector2 value)
            {
                vectorValue.x = value.x;
                return vectorValue;
            }

            public override Vector2 AddCoordinate(Vector2 vectorValue, Vector2 valueToAdd)
            {
                vectorValue.y += valueToAdd.y;
                return vectorValue;
            }

            public override float GetNormalizedPosition()
            {
                return _scrollView._scrollRect.verticalNormalizedPosition;
            }

            public override void SetNormalizedPosition(float normalizedPosition)
            {
                _scrollView._scrollRect.verticalNormalizedPosition = normalizedPosition;
            }

            public override float CalculateScrollTarget(float scrollTarget)
            {
                return Mathf.Clamp(1 - scrollTarget, 0, 1);
            }
        }
        
        /// <summary>
        /// The scroll axis is x. SetOffCoordinate negates y because cross-axis offsets go downward
        /// under the top-left pivot.
        /// </summary>
        public class HorizontalScrollViewHelper : ScrollViewDirectionHelper
        {
            public HorizontalScrollViewHelper(SimpleScrollView scrollView)
            {
                this._scrollView = scrollView;
            }
            
            public override float GetCoordinate(Vector2 vector2)
            {
                return vector2.x;
            }

            public override Vector2 SetCoordinate(Vector2 vector2, float value)
            {
                vector2.x = value;
                return vector2;
            }
            
            public override Vector2 SetOffCoordinate(Vector2 vectorValue, Vector2 value)
            {
                vectorValue.y = -value.y;
                return vectorValue;
            }

            public override Vector2 AddCoordinate(Vector2 vectorValue, Vector2 valueToAdd)
            {
                vectorValue.x += valueToAdd.x;
                return vectorValue;
            }

            public override float GetNormalizedPosition()
            {
                return _scrollView._scrollRect.horizontalNormalizedPosition;
            }

            public override void SetNormalizedPosition(float normalizedPosition)
            {
                _scrollView._scrollRect.horizontalNormalizedPosition = normalizedPosition;
            }

            public override float CalculateScrollTarget(float scrollTarget)
            {
                return Mathf.Clamp(scrollTarget, 0, 1);
            }
        }

        /// <summary>
        /// Only forwards the start and end of a drag to IsDragging when a handler is attached; the
        /// ScrollRect does the dragging itself.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (IsDragging != null)
            {
                IsDragging(true);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (IsDragging != null)
            {
                IsDragging(false);
            }
        }
    }
}
