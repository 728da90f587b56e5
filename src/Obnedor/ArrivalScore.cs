/*
 * Write-only Score property displays each assigned integer as text on the serialized label.
 */
using UnityEngine;
namespace Obnedor{
public class ArrivalScore : MonoBehaviour {
	[SerializeField]
	UILabel scoreLabel;
	public int Score {
		set{scoreLabel.text = value.ToString();}
	}
}
}
