using UnityEngine;

/// <summary>
/// Specialization of the UIItemSlot that treats the source inventory as the equipment.
/// </summary>

[AddComponentMenu("NGUI/Examples/UI Equipment Slot")]
public class UIEquipmentSlot : UIItemSlot
{
	public InvEquipment equipment;
	public InvBaseItem.Slot slot;

	protected override InvGameItem observedItem
	{
		get
		{
			// Without equipment the slot reports itself as empty.
			return (equipment != null) ? equipment.GetItem(slot) : null;
		}
	}

	/// <summary>
	/// Note that this function is optional. You can drag and drop items between item slots just fine.
	/// This function is only needed if you want to set some rules, such as "Head slot only accepts Helmets".
	/// This is also where you would implement your "swapping" code. For example if the item can't be placed in
	/// the slot due to mismatching types, you can place that item into the source inventory, or send out a
	/// message letting some other code handle this in some other way.
	/// </summary>

	protected override InvGameItem Replace (InvGameItem item)
	{
		// Without equipment the offered item is handed back unchanged and nothing is equipped.
		return (equipment != null) ? equipment.Replace(slot, item) : item;
	}
}
