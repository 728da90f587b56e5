using UnityEngine;

/// <summary>
/// Example script demonstrating how to equip a random item on click.
/// </summary>

[AddComponentMenu("NGUI/Examples/Equip Random Item")]
public class EquipRandomItem : MonoBehaviour
{
	public InvEquipment equipment;

	void OnClick()
	{
		if (equipment == null) return;
		
		// Picks only from the first database in InvDatabase.list.
		var list = InvDatabase.list[0].items;
		if (list.Count == 0) return;

		int maxQuality = 12;
		// The upper bound is exclusive, so the index is always inside the list.
		int index = Random.Range(0, list.Count);
		InvBaseItem bi = list[index];

		InvGameItem item = new InvGameItem(index, bi);
		item.quality = (InvGameItem.Quality)Random.Range(0, maxQuality);
		item.itemLevel = NGUITools.RandomRange(bi.minItemLevel, bi.maxItemLevel);
		equipment.Equip(item);
	}
}
