using UnityEngine;

namespace Obnedor
{
	/// <summary>
	/// OLD版ステージセレクトの管理
	/// </summary>
	public class OldVersionStageSelectSceneManager : SceneBase 
	{
	}
}
