using UnityEngine;

/// <summary>
/// Gives a unit's renderer its team's colours: each material is copied once per renderer and its
/// team colour set (team 0 blue, team 1 red).
/// </summary>
public static class MaterialOverrideMixer
{
	public const string TEAM_COLOR = "_TeamColor";

	public static void SetTeam(Renderer renderer, int team)
	{
		if (renderer == null)
			return;
		Color color = team == 0 ? UI.UIColorsHelper.PlayerColors.ImageColor : UI.UIColorsHelper.OpponentColors.ImageColor;
		Material[] materials = renderer.sharedMaterials;
		for (int i = 0; i < materials.Length; i++)
		{
			if (materials[i] == null)
				continue;
			materials[i] = new Material(materials[i]);
			materials[i].SetColor(TEAM_COLOR, color);
		}
		renderer.sharedMaterials = materials;
	}
}
