using UnityEngine;

/// <summary>
/// An empty component; only Mydata is serialized for the Inspector.
/// </summary>
public class TestJson : MonoBehaviour {

	public string Mydata;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
