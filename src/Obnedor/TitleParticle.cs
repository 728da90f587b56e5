/*
 * Animates one title particle by moving its parent. Initialize maps the parent's z through
 * SingleParameterRate to size, rise speed and gray level, and draws random sine settings. Update
 * then sways and lifts the parent and pulses the BaseScale transform. TransObject holds one value
 * that starts between two bounds and changes at a randomly chosen rate. Nothing moves before
 * Initialize has run, or at all when the parent has no Element_Gravity.
 */
using UnityEngine;

namespace Obnedor {
	[System.Serializable]
	public class TransObject
	{
		public Transform TransformObj;
		public float InitValueA;
		public float InitValueB;
		public float AddPerSecA;
		public float AddPerSecB;
		public bool bRotationDegree;
		private float InitValue;
		private float AddPerSec;
		private float fNow;

		public void Initialize()
		{
			InitValue = InitValueA + ObnedorTools.random10000(InitValueB-InitValueA);
			AddPerSec = AddPerSecA + ObnedorTools.random10000(AddPerSecB-AddPerSecA);
			fNow = InitValue;
		}

		public void Update()
		{
			fNow += AddPerSec*Time.deltaTime;
			// In degree mode the value is wrapped into 0..360, e.g. 370 becomes 10 and -30 becomes
			// 330.
			if( bRotationDegree )
			{
				while ( fNow < 0.0f )
				{
					fNow += 360.0f;
				}
				while ( fNow > 360.0f )
				{
					fNow -= 360.0f;
				}
			}
		}

		public float getNow(){return fNow;}
		public float getNowRot2Scale()
		{
			return Mathf.Cos(ObnedorTools.Degree2Radian(getNow()));
		}
	}


	[System.Serializable]
	public class SingleParameterRate
	{
		public float SrcFrom;
		public float SrcTo;
		public float DestFrom;
		public float DestTo;

		private float parameter;
		public float getParameter(){return parameter;}
		/// <summary>
		/// Linear map from the Src range to the Dest range, stored for getParameter. For example,
		/// Src 0..10 and Dest 100..200 turn 5 into 150, and values outside the Src range
		/// extrapolate instead of clamping.
		/// </summary>
		public float calcParameter(float src)
		{
			float srcDiff = SrcTo - SrcFrom;
			float src_from = src - SrcFrom;
			float rate = src_from/srcDiff;

			float dstDiff = DestTo - DestFrom;

			parameter = DestFrom + dstDiff*rate;

			return parameter;
		}
	}

	public class TitleParticle : MonoBehaviour
	{
		public TransObject BaseScale;
		public TransObject BaseRotateZ;
		public TransObject RotateX;
		public TransObject RotateZ;
		[SerializeField] private UISprite SpriteObj;
		[SerializeField] private UISprite DoubleSpriteObj;

		public float AddY;

		public SingleParameterRate Scale;
		public SingleParameterRate Move;
		public SingleParameterRate Col;

		public SingleParameterRate XSinT;
		public SingleParameterRate XSinA;
		public SingleParameterRate SSinT;
		public SingleParameterRate SSinA;

		private float StartTime;

		private Vector3 FirstPos;
		private Transform MoveObj;
		private Element_Gravity eg;
		private bool bMove = true;

		// Use this for initialization
		void Start () {
		}
	
		// Update is called once per frame
		void Update () {
		
			if (bMove && (null != MoveObj) )
			{
				BaseScale.Update();

				// x swings around the starting x with amplitude XSinA times Scale, while y keeps
				// its current value and climbs by Move per second.
				MoveObj.localPosition = new Vector3(	FirstPos.x+XSinA.getParameter()*Scale.getParameter()*Mathf.Sin((Time.time-StartTime)*XSinT.getParameter()),
				                                    	MoveObj.localPosition.y+Move.getParameter()*Time.deltaTime,
				                                    	MoveObj.localPosition.z);
				
				setParameters();
				// Past local y 1000 the parent's Element_Gravity is flagged finished; the movement
				// here continues while bMove stays true.
				if( MoveObj.localPosition.y > 1000.0f ) {
					eg.isFinish = true;
				}
			}
		}

		public void Initialize()
		{
			MoveObj = transform.parent.transform;
			eg = MoveObj.GetComponent<Element_Gravity>();
			if( null == eg )
			{
				bMove = false;
				return;
			}
			
			StartTime= Time.time;
			FirstPos = ObnedorTools.copyVector3(MoveObj.localPosition);
			
			float fZ = MoveObj.localPosition.z ;
			
			Scale.calcParameter(fZ);
			Move.calcParameter(fZ);
			Col.calcParameter(fZ);
			
			XSinT.calcParameter(ObnedorTools.random10000(1.0f));
			XSinA.calcParameter(ObnedorTools.random10000(1.0f));
			SSinT.calcParameter(ObnedorTools.random10000(1.0f));
			SSinA.calcParameter(ObnedorTools.random10000(1.0f));
			
			MoveObj.localScale = new Vector3((Scale.getParameter()),(Scale.getParameter()),1.0f);
			
			fZ = Col.getParameter();
			SpriteObj.color = new Color(1.0f*fZ,1.0f*fZ,1.0f*fZ,1.0f);
			
			BaseScale.Initialize();
			
			setParameters();

		}

		private void setParameters(){
			float inSin = Mathf.Sin((Time.time-StartTime)*SSinT.getParameter());
			float outSin = 0.0f;

			// Only the sine's positive half sets the DoubleSpriteObj alpha, and the BaseScale
			// transform gets now times (1 + SSinA times the sine). For example, now 1, SSinA 0.2
			// and sine 0.5 give scale 1.1 and alpha 0.5, while sine -0.5 gives scale 0.9 and alpha
			// 0.
			if( inSin > 0.0f )
			{
				outSin = inSin;
			}

			inSin = BaseScale.getNow()*SSinA.getParameter()*inSin;
			inSin = inSin + BaseScale.getNow();
			BaseScale.TransformObj.localScale = new Vector3(inSin,inSin,1.0f);

			float fAlpha = Col.getParameter();
			DoubleSpriteObj.color = new Color( 1.0f*fAlpha, 1.0f*fAlpha, 1.0f*fAlpha, outSin );
		}
	}
}
