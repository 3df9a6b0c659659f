using UnityEngine;

public class Rotate : MonoBehaviour {

	public Vector3 rotateSpeed;

	// Update is called once per frame
	void Update () {
		// Scaling by deltaTime makes rotateSpeed degrees per second per axis, regardless of frame
		// rate.
		transform.Rotate (rotateSpeed * Time.deltaTime);
	}
}
