/*
 * Repeatedly fades the KirariObj sprite in and out at a random spot. SetStartParam picks a delay,
 * duration, scale, position and color pair from random10000 draws. Update plays the fade inside
 * that time window and calls SetStartParam again once the window ends.
 */
using UnityEngine;

namespace Obnedor {
	public class TitleKirarin : MonoBehaviour {

		//------------------------------------------------------------------------------------------------
		// 変数
		//------------------------------------------------------------------------------------------------


		//きらりんオブジェクト
		public UISprite KirariObj; 

		//開始時間～消滅時間
		private float fStartTime = -1.0f;
		private float fKirariStart;
		private float fKirariEnd;

		//色の遷移係数
		private Vector3 ColA;
		private Vector3 ColB;


		// Use this for initialization
		void Start () {
			SetStartParam();
		}

		// Update is called once per frame
		void Update () {
		
			float fNowTime = Time.time;
			float fRate;
			Vector3 ColNow = new Vector3(0.0f,0.0f,0.0f);

			//開始終了時間を再取得する条件
			if( fNowTime >= fKirariEnd )
			{
				SetStartParam();
			}
			else if( fNowTime >= fKirariStart )
			{
				//経過時間
				fRate = ( fNowTime - fKirariStart ) / ( fKirariEnd - fKirariStart );
				
				// The window splits into quarters of fRate. First ColA fades in with rising alpha,
				// then ColA blends into ColB at full alpha, then ColB fades out, and the last
				// quarter stays hidden. For example, fRate 0.375 mixes ColA and ColB half and
				// half.
				if ( fRate < 0.25f )
				{
					KirariObj.gameObject.SetActive(true);
					ColNow = ColA*(fRate*4.0f);
					KirariObj.color =  new Color(ColNow.x,ColNow.y,ColNow.z,fRate*4.0f);
				}
				else if ( fRate < 0.5f )
				{
					KirariObj.gameObject.SetActive(true);
					ColNow = ColB * ((fRate-0.25f)*4.0f) + ColA*(1.0f-(fRate-0.25f)*4.0f);
					KirariObj.color = new Color(ColNow.x,ColNow.y,ColNow.z,(1.0f));
				}
				else if ( fRate < 0.75f )
				{
					KirariObj.gameObject.SetActive(true);
					KirariObj.color = new Color(ColB.x,ColB.y,ColB.z,(1.0f-(fRate-0.5f)*4.0f));
				}
				else
				{
					KirariObj.gameObject.SetActive(false);
				}
			}
			else if( fNowTime >= fStartTime )
			{
				// Before fKirariStart both remaining branches hide the sprite, so it stays
				// invisible between windows.
				KirariObj.gameObject.SetActive(false);
			}
			else
			{
				KirariObj.gameObject.SetActive(false);
			}
		}


		//------------------------------------------------------------------------------------------------
		// 開始時点での値取得
		//------------------------------------------------------------------------------------------------
		private void SetStartParam()
		{

			//時間取得
			fStartTime = Time.time;
			fKirariStart = fStartTime + ObnedorTools.random10000(2.0f) + 1.0f;
			fKirariEnd = fKirariStart + ObnedorTools.random10000(1.0f) + 1.0f;

			//座標及び拡大係数の取得、
			//拡大とスケールを掛けて取得した値の左右上下ブレが画面端に引っかからない位置での開始とする
			float fScale = ObnedorTools.random10000(1.0f)+1.0f;
			transform.localScale = new Vector3(fScale,fScale,1.0f);
			// fScale becomes a margin of scale times 55, halved; e.g. scale 1.5 gives 41.25. The
			// margin trims the random range at the screen edges and widens the rejected box.
			fScale *= 55.0f;
			fScale /= 2.0f;
			float fX = Screen.width - fScale*2.0f;
			float fY = Screen.height - fScale*2.0f;
			Vector3 vecPos = new Vector3(0.0f,0.0f,0.0f);

			//取得した値が画像枠内に配置されないなら再取得
			while ( true )
			{
				vecPos.x = ObnedorTools.random10000(fX) - fX/2.0f;
				vecPos.y = ObnedorTools.random10000(fY/2.0f+200.0f) - 200.0f;
				// A position is kept only when it lies outside the box x -279..279, y -206..-119
				// grown by the margin; any point inside it is drawn again.
				if(( vecPos.x < -279 -fScale || vecPos.x >  279 +fScale || vecPos.y < -206 -fScale || vecPos.y >-119 + fScale))
					{
						break;
					}
			}

			transform.localPosition = vecPos;
		
			//時間を10に圧縮
			fStartTime /= 10.0f;
		
			//種類の取得
			int iColID = (int)ObnedorTools.random10000(2.0f);
			// random10000(2.0f) truncated to an int picks among the three color pairs. The last
			// branch has ColA equal to ColB, so its middle quarter shows a steady red.
			if ( iColID == 0 )
			{
				ColA = new Vector3(1.0f,1.0f,0.0f);
				ColB = new Vector3(1.0f,1.0f,1.0f);
			}
			else if( iColID == 1 )
			{
				ColA = new Vector3(0.1f,0.3f,1.0f);
				ColB = new Vector3(1.0f,1.0f,1.0f);
			}
			else
			{
				ColA = new Vector3(1.0f,0.0f,0.0f);
				ColB = new Vector3(1.0f,0.0f,0.0f);
			}

		}

	}
}
