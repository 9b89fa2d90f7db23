/*
 * Shows a floating list of stat widgets near a world position, and tracks one tooltip as current
 * at a time. SetStats rebuilds the rows from stat info. The static ShowStatsTooltip closes any
 * current tooltip, adds the new one to a canvas layer, places it at the target plus YOffset,
 * clamps it inside the view and shifts its arrow back toward the target, then records it in
 * CURRENT_TOOLTIP. Any tap or left click seen by an active instance's Update hides the current
 * tooltip through HideStatsTooltip.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Hail.UI
{
    public class StatsTooltipController : MonoBehaviour
    {
        [SerializeField] private Transform _Container;
        [SerializeField] private RectTransform _Arrow;

        private RectTransform _rectTransform;
        /// <summary>
        /// Shared by all instances; it holds the tooltip currently shown, or null.
        /// </summary>
        private static StatsTooltipController CURRENT_TOOLTIP = null;

        /// <summary>
        /// Added to the target's y in UI space. A positive value also pivots the tooltip at its
        /// bottom centre and moves its arrow to the bottom edge.
        /// </summary>
        public float YOffset = 0.5f;

        public RectTransform RectTransform
        {
            get
            {
                if(_rectTransform == null) _rectTransform = GetComponent<RectTransform>();
                return _rectTransform;
            }
        }

        public void SetStats(List<StatInfoUtility.IStatInfo> statsList, bool upgradePreview = false, string prefabPath = "Hail/3.0_DeckManagement/TooltipStat")
        {
            if(statsList == null) return;

            // Old rows are destroyed before the new ones are added; Unity removes them at the end
            // of the frame.
            foreach(Transform child in _Container.transform)
            {
                Destroy(child.gameObject);
            }

            for(int i = 0; i < statsList.Count; i++)
            {
                StatInfoUtility.IStatInfo info = statsList[i];
                StatWidgetController.Config config = new StatWidgetController.Config();
                config.IconPath = info.GetIconPath();
                config.StatName = info.GetLocalizedName();
                config.Value = info.GetIntValue();
                // Each delta is the gain to the next value: a value of 100 with a next value of
                // 120 gives a Delta of 20.
                config.Delta = info.GetIntNextValue() - config.Value;
                config.SecondaryValue = info.GetSecondaryIntValue();
                config.SecondaryDelta = info.GetSecondaryIntNextValue() - config.SecondaryValue;
                config.ValueStr = info.GetStringValue();
                config.Upgradable = upgradePreview;
                config.StartHidden = false;
                config.ParsedName = info.GetParsedName();
                config.ParsedValue = info.GetParsedValue();
                config.ParsedDeltaValue = info.GetParsedDeltaValue();

                StatWidgetController widget = UIPrefabsManager.Load<StatWidgetController>(prefabPath);
                widget.Set(config);
                widget.transform.SetParent(_Container, false);
            }
        }

        /// <summary>
        /// Hides the open tooltip when the user taps or clicks.
        /// </summary>
        private void Update()
        {
            // Hides whichever tooltip is current, which may not be this instance.
            if((Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began || Input.GetMouseButtonDown(0)))
            {
                HideStatsTooltip();
            }
        }

        public static bool TooltipOpen
        {
            get
            {
                return CURRENT_TOOLTIP != null;
            }
        }

        public static void ShowStatsTooltip(StatsTooltipController tooltip, Vector3 targetPosition, UILayer layer = UILayer.OVERLAY)
        {
            if(CURRENT_TOOLTIP != null)
            {
                HideStatsTooltip();
            }

            if(tooltip == null)
            {
                return;
            }

            WindowsManager.AddToCanvas(tooltip.gameObject, layer);

            Vector2 localPositRectSpc = WindowsManager.ScreenPointToUIRect(WindowsManager.WorldToUIScreen(targetPosition));
            localPositRectSpc.y += tooltip.YOffset;

            // A bottom-centre pivot makes the tooltip grow upward from the point. The arrow's y is
            // mirrored and anchored to the bottom edge.
            if(tooltip.YOffset > 0)
            {
                tooltip.RectTransform.pivot = new Vector2(0.5f, 0);

                if(tooltip._Arrow != null)
                {
                    tooltip._Arrow.anchoredPosition = new Vector2(tooltip._Arrow.anchoredPosition.x, -tooltip._Arrow.anchoredPosition.y);
                    tooltip._Arrow.anchorMin = new Vector2(0.5f, 0);
                    tooltip._Arrow.anchorMax = new Vector2(0.5f, 0);
                    tooltip._Arrow.localScale = Vector3.one;
                }
            }

            tooltip.RectTransform.anchoredPosition = ClampTargetPosition(localPositRectSpc, tooltip.RectTransform);

            // Clamping may have slid the tooltip sideways, and moving the arrow by the same amount
            // keeps it under the target. For example, a target at x 300 clamped to 250 moves the
            // arrow 50 to the right.
            if(tooltip._Arrow != null)
            {
                float xDiff = localPositRectSpc.x - tooltip.RectTransform.anchoredPosition.x;

                Vector2 arrowAnchPosition = tooltip._Arrow.anchoredPosition;
                arrowAnchPosition.x += xDiff;
                tooltip._Arrow.anchoredPosition = arrowAnchPosition;
            }

            CURRENT_TOOLTIP = tooltip;
        }

        public static void HideStatsTooltip()
        {
            if(CURRENT_TOOLTIP != null)
            {
                WindowsManager.RemoveFromCanvas(CURRENT_TOOLTIP.gameObject);
                CURRENT_TOOLTIP = null;
            }
        }

        /// <summary>
        /// Each limit is half the view size minus the part of the tooltip that extends past its
        /// pivot. With a 1000 by 600 view and a 200 by 100 tooltip pivoted at its centre, x is kept
        /// in -400..400 and y in -250..250. With a bottom or top pivot the full height is reserved,
        /// giving y in -200..200.
        /// </summary>
        private static Vector2 ClampTargetPosition(Vector2 targetPosition, RectTransform rectTransform)
        {
            float pivotX = 0.5f;
            float pivotY = 0.5f;

            if(rectTransform.pivot.y == 0 || rectTransform.pivot.y == 1)
            {
                pivotY = 1f;
            }

            Vector2 clampedPosition = Vector2.zero;
            Vector2 anchorPosition = rectTransform.sizeDelta;
            Vector2 viewportSize = WindowsManager.Instance.ViewSize;
            Vector4 worldLimit = new Vector4((-viewportSize.x * pivotX), (viewportSize.y * pivotX), (viewportSize.x * pivotX), (-viewportSize.y * pivotX));
            Vector4 localLimit = new Vector4(worldLimit.x + anchorPosition.x * pivotX, worldLimit.y - anchorPosition.y * pivotY, worldLimit.z - anchorPosition.x * pivotX, worldLimit.w + anchorPosition.y * pivotY);

            clampedPosition = targetPosition;
            clampedPosition.x = Mathf.Clamp(clampedPosition.x, localLimit.x, localLimit.z);
            clampedPosition.y = Mathf.Clamp(clampedPosition.y, localLimit.w, localLimit.y);

            return clampedPosition;
        }
    }
}
