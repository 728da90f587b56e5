using System;
using UnityEngine;

/// <summary>
/// ラムダをNGUIのEventDelegate.Callbackにする。 Lives on the owner object, so the call is dropped
/// once the owner is gone; a one-shot callback removes itself after its first call.
/// </summary>
public class LambdaCallback : MonoBehaviour
{
	private Action action;
	private bool oneShot;

	public static LambdaCallback Create(GameObject owner, Action action, bool oneShot = true)
	{
		LambdaCallback callback = owner.AddComponent<LambdaCallback>();
		callback.action = action;
		callback.oneShot = oneShot;
		return callback;
	}

	public void Exec()
	{
		if (this == null || action == null) { return; }
		Action run = action;
		if (oneShot) {
			action = null;
			Destroy(this);
		}
		run();
	}
}
