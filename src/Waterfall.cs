/*
 * Drives a particle waterfall: particles stop while inactive and restart when active, and their
 * lifetime is set each frame to the free-fall time for the current height.
 */
using UnityEngine;

public class Waterfall : MonoBehaviour {
	public ParticleSystem particles;
	ParticleSystem.MainModule mainModule;
	public float height;
	public bool active;
	public float t;
	
	public void Start() {
		active = true;
		mainModule = particles.main;
	}
	
	public void Update() {
		if (!active) {
			particles.Stop();
			return;
		}
		if (particles.isStopped) {
			particles.Play();
		}
		// Free-fall time t = sqrt(2h/g); a height of 4.9 gives about 1 second.
		t = Mathf.Sqrt(2 * height / 9.81f);
		ParticleSystem.MinMaxCurve curve = new ParticleSystem.MinMaxCurve(t);
		mainModule.startLifetime = curve;
	}
}
