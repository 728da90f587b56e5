/*
 * Each frame has a 1-in-60 chance to launch the first idle child Firework at a random spot in the
 * shot range bounds, with a random colour from the table; if all are alive, none launches.
 */
using UnityEngine;
using System;

namespace Obnedor {
public class FireworkManager : MonoBehaviour {

	[SerializeField]
	MeshRenderer shotRange;
	[SerializeField]
	GameObject fireworkRoot;	
	readonly Color[] starColorTable = new Color[]{Color.red, Color.yellow, Color.green };
	Firework[] fireworks;

	void Start () {
		fireworks = fireworkRoot.GetComponentsInChildren<Firework>();
	}
	void Update () {
		bool isCreate = UnityEngine.Random.Range(0, 60) == 0;
		if ( isCreate ) {
			CreateFirework();
		}
	}
	void CreateFirework () {
		foreach(Firework firework in fireworks ) {
			if ( firework.IsAlive ) { continue; }		
			firework.SetPosition(shotRange.bounds);
			firework.StarColor = starColorTable[UnityEngine.Random.Range(0, starColorTable.Length)];
			firework.Play();
			break;
		}
	}
}
}
