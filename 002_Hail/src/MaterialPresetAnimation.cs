/*
 * Swaps the shared font material of a TextMeshPro label between serialized presets.
 * SetTextMaterial maps a style to a slot in _materialIndex and that slot to an entry of
 * _materialPresets. StateToStyle turns a ButtonState into a style.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using System;
using BELNEZA.Keystone.UI;

public class MaterialPresetAnimation : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI _tm;

	public enum MaterialStyles {
		IDLE = 0,
		DISABLED,
		INVALID
	}

	[SerializeField]
	private Material[] _materialPresets = new Material[1];
	private string[] _materialPresetNames = new string[1];

	[SerializeField]
	private int[] _materialIndex = new int[System.Enum.GetNames(typeof(ButtonState)).Length];

	public void SetTextMaterial(MaterialStyles style)
	{
		// An out-of-range style or preset index leaves the current material unchanged instead of
		// throwing.
		if ((int)style >= _materialIndex.Length)
		{
			return;
		}

		if (_materialIndex[(int)style] >= _materialPresets.Length)
		{
			return;
		}

		_tm.fontSharedMaterial = _materialPresets[_materialIndex[(int)style]];
	}

    public static MaterialStyles StateToStyle(ButtonState state)
    {
        // Every ButtonState except DISABLED maps to IDLE, so INVALID is never produced here.
        switch (state)
        {
            case ButtonState.DISABLED:
                return MaterialStyles.DISABLED;
            default:
                return MaterialStyles.IDLE;
        }
    }

	public static Material[] FindMaterialReferences(TMP_FontAsset fontAsset)
	{
		List<Material> mats = new List<Material>();
		return mats.ToArray();
	}

	public bool Render()
	{
		return true;
	}
}
