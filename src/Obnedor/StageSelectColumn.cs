using UnityEngine;

namespace Obnedor {
	public class StageSelectColumn : MonoBehaviour {
		public TextAsset datFile;
		public UILabel label;

		// Use this for initialization
		void Start () {
			// Columns without a dat file remove themselves.
			if (datFile == null) {
				Destroy(gameObject);
				return;
			}
			// The tile count is zero-padded to three digits, e.g. "[007]name".
			label.text = string.Format("[{0:D3}]{1}",ShanghaiLib.ShanghaiManager.getHaiNumFromDatFile(datFile.bytes),datFile.name);
		}

		void OnMyClick() {
			// The Shanghai scene reads its stage from the scene parameters: a stage of this dat file.
			CommonManager.GetInstance().nextSceneParm.Add(NextSceneParamKey.StageLevelParam, new StageDataColumn { DatFile = datFile });
			SceneLoader.Create("Shanghai", SceneLoader.LoadType.Change);
		}
	}
}
