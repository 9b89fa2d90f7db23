//Simple header for a scroll cell
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace Hail.UI
{
    /// <summary>
    /// Cells that are just for headers. Text mesh and deleate at the base. Extend to add more
    /// </summary>
    public class LoadoutHeaderController : ScrollViewCell
    {
        /// <summary>
        /// Label that Init fills with the localized header text.
        /// </summary>
        public TMPro.TextMeshProUGUI Header;

        /// <summary>
        /// Init the header with a name
        /// </summary>
        /// <param name="headerText"></param>
        public virtual void Init(string headerText)
        {
            // headerText is a localization key, not display text.
            Header.text = LocalizationProvider.Localize(headerText);
        }

        public new class Config : CardCollectionScrollViewController.CellConfig
        {
            public string Header;
            public string Prefab;
            /// <summary>
            /// The defaults let a plain header cell be built without arguments; the prefab path
            /// chooses which layout is loaded.
            /// </summary>
            public Config(string header = "Header", string prefab = "Hail/3.0_DeckManagement/Header")
            {
                Header = header;
                Prefab = prefab;
                CellType = CellTypes.Header;
            }
        }
    }
}
