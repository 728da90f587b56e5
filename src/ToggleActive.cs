/*
 * Whenever ActiveFlg changes, ObjectA is shown and ObjectB hidden, or the reverse. The flag is
 * checked every frame, in the editor too, and either object may be left unassigned.
 */
using UnityEngine;



[ExecuteInEditMode]
public class ToggleActive : MonoBehaviour {

    public GameObject ObjectA;
    public GameObject ObjectB;
    public  bool ActiveFlg = true;
    private bool OldActiveFlg = true;

	
	private void Awake() 
    {
	}
	
	
	private void Update() 
    {
		if( ActiveFlg != OldActiveFlg ) {
			SwitchActive(ActiveFlg);
		}
		// OldActiveFlg starts true, so a flag left true causes no switch at first, and the objects
		// keep their scene state until the flag changes.
		OldActiveFlg = ActiveFlg;
	}


	private void Activate() {
		ActiveFlg = true;
	}
	
	
	private void Deactivate() {
		ActiveFlg = false;
	}
	
	
	private void Toggle() {
		ActiveFlg = !ActiveFlg;
	}

	private void SwitchActive( bool flg ) {
		NullCheckSetActive( ObjectA, flg );
		NullCheckSetActive( ObjectB, !flg );
	}


	private void ScaleActive( GameObject go, bool flg ) {
		if (go != null) {
			TweenScale.Begin(go, 0.1f, flg ? Vector3.one : Vector3.zero);
		}
	}


    private void NullCheckSetActive( GameObject go, bool flg ) {
        if (go != null) {
            go.SetActive(flg);
        }
    }
}
