/*
 * A news slideshow cell that shows the season number from the news payload when the payload and
 * the text field exist.
 */
using TMPro;
using UnityEngine;

namespace Hail.UI
{
    public class VisualAdsSeasonCellController : VisualAdsCellController
    {
        [SerializeField] private TextMeshProUGUI _SeasonNumber;

        public override void Init(VisualAdConfig config)
        {
            base.Init(config);

            if (_config.News != null && _config.News.Payload != null && _SeasonNumber != null)
            {
                _SeasonNumber.text = _config.News.Payload.Season.ToString();
            }
        }
    }
}
