/*
 * Points a physics-driven arrow along its velocity while spinning its mesh, freezes it on
 * collision and destroys it two seconds later or once it falls below y = -1.
 */
using UnityEngine;

public class Arrow : MonoBehaviour {

	Rigidbody rb;
	public Transform body;
	public Transform mesh;
	bool isHit;

	// Use this for initialization
	void Awake () {
		rb = GetComponent<Rigidbody>();
	}
	
	// Update is called once per frame
	void Update () {
		if(rb.isKinematic)return;
		if(!isHit) body.forward = rb.velocity.normalized;
		mesh.Rotate(new Vector3(360, 0, 0)  * Time.deltaTime);
		if(transform.position.y<-1){
			DestroyMe();
		}
	}

	void OnCollisionEnter(Collision collision) {
		isHit = true;
		rb.isKinematic = true;
		Invoke("DestroyMe", 2);
	}

	void DestroyMe(){
		Destroy(gameObject);
	}
}
