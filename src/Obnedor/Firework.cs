/*
 * Drives one firework: Play picks a random burst height and turns on the trail. Each frame, Update
 * then lifts the object until it reaches that height, fires the star, smoke and piece particle
 * systems once, and fades star particles toward transparent in StarColor. IsAlive stays true from
 * Play until the burst has run and the star particles are gone, which lets a manager reuse idle
 * instances.
 */
using UnityEngine;
using System;

namespace Obnedor {
[RequireComponent(typeof(TrailRenderer))]
public class Firework : MonoBehaviour {

	[SerializeField]
	protected GameObject starEffect;
	[SerializeField]
	protected GameObject smokeEffect;
	[SerializeField]
	protected GameObject pieceEffect;
	[SerializeField]
	float ballSpeed;
	[SerializeField]
	float minExplodeRangeY;
	[SerializeField]
	float maxExplodeRangeY;
	float explodePosY; 
	bool isExplode;
	public bool IsAlive { get; private set; }

	public Color StarColor {get;set;}
	/// <summary>
	/// Returns false when idle so an override can skip its own work; movement is ballSpeed per
	/// call, not scaled by frame time.
	/// </summary>
	protected virtual bool Update()
    { 
		if ( !IsAlive ) {
			return false; 
		}
		if ( transform.position.y < explodePosY ) {
			MoveBall();
		}
		else if ( !isExplode ) {
			Explode();
			GetComponent<TrailRenderer>().enabled = false;
		}		
		if ( starEffect.particleSystem.IsAlive() ) {
			UpdateStarColor();
		}
		if ( IsFinishStarEffect() ) {
			IsAlive = false;
		}
		return true;
    }
	public virtual void Play () {
		explodePosY = UnityEngine.Random.Range(minExplodeRangeY, maxExplodeRangeY);
		GetComponent<TrailRenderer>().enabled = true;
		isExplode = false;		
		IsAlive = true;
		
	}
	public void SetPosition(Bounds range) {
        float minX = range.center.x + (-range.size.x / 2);
        float maxX = range.center.x + (range.size.x / 2);
        float minZ = range.center.z + (-range.size.z / 2);
        float maxZ = range.center.z + (range.size.z / 2);
        this.transform.position = new Vector3( UnityEngine.Random.Range(minX, maxX), 0, UnityEngine.Random.Range(minZ, maxZ));
    }
	void UpdateStarColor () {
		ParticleSystem ps = starEffect.particleSystem;
		ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ps.particleCount];
		ps.GetParticles(particles);
		float factor;
		for ( int i = 0 ; i < particles.Length ; i++ ) {
			// Remaining over initial lifetime: 1.5 s left of 3 s gives 0.5, a colour halfway
			// between clear and StarColor.
			factor = particles[i].lifetime / particles[i].startLifetime;
			particles[i].color = Color.Lerp(Color.clear, StarColor, factor);
		}
		ps.SetParticles(particles, ps.particleCount);
	}
	void MoveBall () {
		Vector3 pos = transform.position;
		pos.y += ballSpeed;
		transform.position = pos;
	}
	void Explode () {
		starEffect.particleSystem.Play();
		smokeEffect.particleSystem.Play();
		pieceEffect.particleSystem.Play();
		isExplode = true;
	}
	bool IsFinishStarEffect () {
		return isExplode && !starEffect.particleSystem.IsAlive();
	}
	
}
}
