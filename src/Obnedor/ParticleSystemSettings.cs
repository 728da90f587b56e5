/*
 * Applies the inspector-set render queue to the particle renderer's material at Start.
 */
using UnityEngine;

namespace Obnedor
{
	[RequireComponent( typeof( ParticleSystem ) )]
	public sealed class ParticleSystemSettings : MonoBehaviour
	{
		[SerializeField]
		int renderQueue;
		
		void Start()
		{
			renderer.material.renderQueue = renderQueue;
		}
	}
}
