/*
 * Plays a short scripted animation and then removes itself. Two coroutines run side by side: one
 * plays each entry of animations in turn with a random 0.1 to 0.4 second gap, and the other raises
 * transNode from y = -200 at 100 units per second to about -15, holds it there for 6 seconds,
 * lowers it back to -200 and destroys the GameObject.
 */
using UnityEngine;
using System.Collections;

public class EasterEgg1 : MonoBehaviour {
    [SerializeField]
    Animation[] animations;

    [SerializeField]
    Transform transNode;

    /// <summary>
    /// Awake puts the node at the hidden starting height before Start launches the rise, so the
    /// first DoWhile always begins from -200.
    /// </summary>
    void Awake() {
        transNode.localPosition = new Vector3(0,-200,0);
    }

    void Start () {
        StartCoroutine(RadicalRoutine.Create(Animate()).enumerator);
        StartCoroutine(RadicalRoutine.Create(AnimateHands()).enumerator);
    }

    IEnumerator AnimateHands() {
        foreach (var ani in animations) {
            ani.Stop();
            ani.Play();
            yield return new Wait( Random.Range(0.1f, 0.4f) );
        }

        yield break;
    }

    IEnumerator Animate() {
        // At 100 units per second the climb from -200 to -15 takes about 1.85 seconds. The descent
        // mirrors it, after which the object is destroyed.
        yield return new DoWhile(
            () => transNode.localPosition += new Vector3(0, 100, 0) * Time.deltaTime,
            () => transNode.localPosition.y < -15,
            float.MaxValue);

        yield return new Wait(6);

        yield return new DoWhile(
            () => transNode.localPosition -= new Vector3(0, 100, 0) * Time.deltaTime,
            () => transNode.localPosition.y > -200,
            float.MaxValue);

        Destroy(gameObject);
        yield break;
    }
}
