/*
 * Background scene with nothing to load; Load invokes the callback at once.
 */
using UnityEngine;
using System;

namespace Obnedor {
public class ModelBgAScene : ModelBgSceneBase {

	public override void Load(Action callback)
	{
		if (callback != null) {
			callback();
		}
	}

	
}
}
