using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DiceTest : MonoBehaviour {

    public GameObject NumberMesh;

    public List<Vector3> RollRotations = new List<Vector3>();

    public int result = 1;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
        // Runs every frame so a result changed in the Inspector shows at once; it must stay
        // between 1 and the list length.
        NumberMesh.transform.localEulerAngles = RollRotations[result - 1];
	}
}
