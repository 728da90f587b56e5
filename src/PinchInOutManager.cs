/*
 * Turns two-finger touches into pinch events. Update raises onPinchStart when two touches appear
 * and onPinchEnd when they go. In between it raises onPinchGesture with the change in finger
 * distance. Positions are scaled into VirtualScreenSize before distances are taken, and each
 * change is scaled by frame time against StandardTime. OnDestroy removes every handler from the
 * three events.
 */
using System;
using UnityEngine;
using MiniJSON;

public class PinchInOutManager : MonoBehaviour
{
	const int DEFAULT_SCREEN_WIDTH1 = 960;
	const int DEFAULT_SCREEN_WIDTH2 = 1136;
	const int DEFAULT_SCREEN_HEIGHT = 640;
	const int DEFAULT_SCREEN_WIDTH3 = 1200;
	const int DEFAULT_SCREEN_HEIGHT3 = 800;
	const int TEST_RATE_VALUE = 500;

	//='ADD '11.11.14'
	//VirtualScreenSize:仮想解像度
	//⇒表示デバイスの解像度が変わってもこの仮想解像度に対する位置で
	//タッチ位置を取得する
	public Vector2		VirtualScreenSize = new Vector2(DEFAULT_SCREEN_WIDTH1, 
													  DEFAULT_SCREEN_HEIGHT);

	/// <summary>
	/// Each event wraps a private field, so OnDestroy can walk its invocation list and remove each
	/// handler.
	/// </summary>
	public delegate void PinchGesture(float deltaLength);
	private event PinchGesture _onPinchGesture;
	public event PinchGesture onPinchGesture
	{
		add{_onPinchGesture += value;}
		remove{_onPinchGesture -= value;}
	}

	public delegate void PinchStartDelegate();
	private event PinchStartDelegate _onPinchStart;
	public event PinchStartDelegate onPinchStart
	{
		add{_onPinchStart += value;}
		remove{_onPinchStart -= value;}
	}

	public delegate void PinchEndDelegate();
	private event PinchEndDelegate _onPinchEnd;
	public event PinchEndDelegate onPinchEnd
	{
		add{_onPinchEnd += value;}
		remove{_onPinchEnd -= value;}
	}

	/// <summary>
	/// Midpoint of the two touches in raw screen pixels, relative to the screen centre and not
	/// scaled to the virtual size. firstCenter keeps the value from the frame the pinch started.
	/// </summary>
	public Vector2 centerPos
	{
		get{return mCenterPos;}
	}
	public Vector2 firstCenter
	{
		get{return mFirstCenterPos;}
	}	

	private bool mInitFlag = false;
	private bool mPinchStartFlag = false;
	private float mLength;
	private float mOldLength;
	private float mDeltaTime;
	private Vector2 mScreenSize;
	private Vector2 mCenterPos;
	private Vector2 mFirstCenterPos;
	/// <summary>
	/// Virtual-to-real scale, fixed on the first Update. For example, a virtual 960x640 on a
	/// 1920x1280 screen gives 0.5 on each axis.
	/// </summary>
	private Vector2 mNowScreenRate;	//='ADD '11.11.15'
	
	public float StandardTime = 1000f; // 倍率計算の基準時間 [msec]
	
	void OnDestroy()
	{
		//destroy callback set
		Delegate[] desArray;
		
		if(_onPinchGesture != null){
			desArray = _onPinchGesture.GetInvocationList();
			
			if(desArray != null && desArray.Length > 0){
				foreach(Delegate myDes in desArray){
					_onPinchGesture -= (myDes as PinchGesture);
					
					if(_onPinchGesture == null)
						break;
				}
			}
		}		
		
		if(_onPinchStart != null){
			desArray = _onPinchStart.GetInvocationList();
			
			if(desArray != null && desArray.Length > 0){
				foreach(Delegate myDes in desArray){
					_onPinchStart -= (myDes as PinchStartDelegate);
					
					if(_onPinchStart == null)
						break;
				}
			}
		}				
		
		if(_onPinchEnd != null){
			desArray = _onPinchEnd.GetInvocationList();
			
			if(desArray != null && desArray.Length > 0){
				foreach(Delegate myDes in desArray){
					_onPinchEnd -= (myDes as PinchEndDelegate);
					
					if(_onPinchEnd == null)
						break;
				}
			}
		}						
	}

	void Start()
	{
		mScreenSize = new Vector2(Screen.width, Screen.height);

		// A virtual size of zero on either axis falls back to the real screen size, which makes
		// the scale 1.
		if (VirtualScreenSize.x == 0 || VirtualScreenSize.y == 0)
		{
			VirtualScreenSize = mScreenSize;
		}
	}

	void Update () 
	{
		int touchCount = Input.touchCount;
		mDeltaTime = Time.deltaTime;
		
		//='ADD '11.11.15'
		if(mInitFlag == false){
			mInitFlag = true;
			
			mNowScreenRate = new Vector2(VirtualScreenSize.x / Screen.width,
										 VirtualScreenSize.y / Screen.height);
		}

		if (touchCount == 2)
		{
			Touch t0 = Input.GetTouch(0);
			Touch t1 = Input.GetTouch(1);

			mCenterPos = new Vector2((t0.position.x + t1.position.x) / 2.0f - mScreenSize.x / 2.0f,
									 (t0.position.y + t1.position.y) / 2.0f - mScreenSize.y / 2.0f);

			Vector2 pos0 = new Vector2(t0.position.x * mNowScreenRate.x,
									   t0.position.y * mNowScreenRate.y	);
			
			Vector2 pos1 = new Vector2(t1.position.x * mNowScreenRate.x,
									   t1.position.y * mNowScreenRate.y	);

			// On the first two-finger frame mOldLength is 0, because the else branch cleared it.
			// No gesture fires until the second frame.
			mOldLength = mLength;

			// ピンチ開始
			if (!mPinchStartFlag)
			{
				mFirstCenterPos = new Vector2(mCenterPos.x, mCenterPos.y);

				if (_onPinchStart != null)
				{
					_onPinchStart();
				}

				mPinchStartFlag = true;
			}
			
			float dx = pos1.x - pos0.x;
			float dy = pos1.y - pos0.y;
			// Squared distance; the square roots are taken in GetPinchGesture.
			mLength = dx * dx + dy * dy;
			
			if (mOldLength > 0)
			{
				GetPinchGesture();
			}
		}
		else
		{
			// Resetting both lengths makes the next pinch start from scratch.
			mLength = 0f;
			mOldLength = 0f;

			// ピンチ終了
			if (mPinchStartFlag)
			{
				if (_onPinchEnd != null)
				{
					_onPinchEnd();
				}
				
				mPinchStartFlag = false;
			}
		}
	}

	private void GetPinchGesture()
	{
		// Converts the per-frame change into a change per StandardTime milliseconds. At 60 fps
		// deltaTime is about 0.0167 s, so rate is 1000 / 16.7 ≈ 60, and a distance gain of 2 in
		// that frame gives deltaLength ≈ 120.
		float rate = StandardTime / (mDeltaTime * 1000.0f); // 基準時間 [msec]にかかる計算
		float deltaLength = (Mathf.Sqrt(mLength) - Mathf.Sqrt(mOldLength)) * rate;
		
		// Changes this close to zero are dropped, so handlers are not called while the fingers
		// hold still.
		if (deltaLength < 0.00001f && deltaLength > -0.00001f)
		{
			return;
		}
		
		if (_onPinchGesture != null)
		{
			_onPinchGesture(deltaLength);
		}
	}
}
