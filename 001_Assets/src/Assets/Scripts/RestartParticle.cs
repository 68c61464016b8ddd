/*
 * Clears and replays the attached particle system whenever the object is enabled, if
 * restartOnEnable is set.
 */
using UnityEngine;

public class RestartParticle : MonoBehaviour {
    ParticleSystem particle;

    public bool restartOnEnable = true;

    // Use this for initialization
    void Start () {
        particle = gameObject.GetComponent<ParticleSystem>();
    }
	
	void OnEnable() {
	    if (restartOnEnable) {
	        Restart();
	    }
	}

    void Restart() {
        // Unity runs the first OnEnable before Start assigns particle, so that first enable does
        // nothing.
        if (particle) {
            particle.Clear();
            particle.Play();
        }
    }
}
