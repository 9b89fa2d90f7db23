/*
 * Shows a scroll list of guild badges and reports the one the player taps. Init stores the
 * callback, collects badge names from the ui_bundle asset bundle and marks the scroll view dirty.
 * The view then fills itself through the IScrollViewDelegate members. Each cell receives
 * SelectIcon, which passes the chosen name to the callback and closes the window. Scroll inertia
 * is off from Start until the window intro finishes.
 */
using System.Collections.Generic;
using BELNEZA;
using BELNEZA.Client;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace Hail.UI
{
    public class GuildBadgeSelectionController : WindowController,
                                                 IScrollViewDelegate
    {
        [SerializeField] private ScrollView _ScrollView;

        private List<string> _iconsAvailable = new List<string>();

        private System.Action<string> _onBadgeSelected;

        #region Unity 
        protected override void Awake()
        {
            // Set in Awake so the delegate is in place before Init calls SetDirty.
            _ScrollView.Delegate = this;
        }
        #endregion

        public void Init(System.Action<string> onBadgeSelected)
        {
            _onBadgeSelected = onBadgeSelected;

            GetIconsAvailable();
            _ScrollView.SetDirty();
        }

        #region Overrides
        protected override void Start()
        {
            base.Start();

            // Disable inertia for a few frames so that the first portion of the list can be animated correctly.
            // We don't want the inertia to be moving the list while we are still showing intro animations. Enable it after
            if (_ScrollView != null && _ScrollView.ScrollRect != null)
            {
                _ScrollView.ScrollRect.inertia = false;
            }
        }

        protected override void OnWindowIntroComplete()
        {
            base.OnWindowIntroComplete();

            // Re-enable inertia.
            if (_ScrollView != null && _ScrollView.ScrollRect != null)
            {
                _ScrollView.ScrollRect.inertia = true;
            }
        }
        #endregion

        /// <param name="selectedId"> The asset name of the selected guild icon. </param>
        private void SelectIcon(string selectedId)
        {
            if (_onBadgeSelected != null)
            {
                _onBadgeSelected(selectedId);
            }

            // Closes even when no callback was set.
            this.Close();
        }

        private void GetIconsAvailable()
        {
            List<string> assetNames = AssetManager.Instance.GetAssetNamesFromBundle("ui_bundle", ".prefab");

            for (int i = 0; i < assetNames.Count; i++)
            {
                // Keeps only assets whose path contains /GuildIcons/, matched regardless of case.
                if (assetNames[i].IndexOf("/GuildIcons/", System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string fileName = System.IO.Path.GetFileNameWithoutExtension(assetNames[i]);
                    // Stores only file names starting with pf_guild_icon, without path or
                    // extension. GuildBadgeCell appends this name to its sprite path.
                    if (!string.IsNullOrEmpty(fileName) && fileName.StartsWith("pf_guild_icon"))
                    {
                        _iconsAvailable.Add(fileName);
                    }
                }
            }
        }

        #region UI Delegate
        int IScrollViewDelegate.CellCount()
        {
            return _iconsAvailable.Count;
        }

        string IScrollViewDelegate.GetCellPath(int index)
        {
            // Every cell uses the same prefab whatever its index.
            return "Hail/2.0_MainHub/Guilds/GuildBadgeCell";
        }

        void IScrollViewDelegate.SetCell(int index, ScrollViewCell cell)
        {
            GuildBadgeCell guildBadgeCell = cell.GetComponent<GuildBadgeCell>();
            if (guildBadgeCell != null)
            {
                // The index comes from the view and is expected to lie below CellCount.
                guildBadgeCell.Init(_iconsAvailable[index], SelectIcon);
            }
        }
        #endregion
    }
}
