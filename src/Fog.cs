using UnityEngine;

public class Fog : MonoBehaviour {

	Renderer render;
	Vector2 offset = new Vector2();

	// Use this for initialization
	void Start () {
		render = GetComponent<MeshRenderer>();	
	}
	
	// Update is called once per frame
	void Update () {
		// Scrolls one full texture width every twenty seconds.
		offset.x -= (Time.deltaTime / 20f);
		if(offset.x >= 1)
		{
			offset.x--;
		}
		// Wraps into the range 0 to 1, so offset never drifts unbounded.
		if(offset.x <= 0)
		{
			offset.x++;
		}
		render.material.mainTextureOffset = offset;
	}
}
