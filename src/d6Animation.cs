/*
 * Picks a random face on Start, turns the number mesh and face texture to match, then gives the
 * holder a random yaw.
 */
using UnityEngine;


public class d6Animation: MonoBehaviour {

    public GameObject numMesh;
    public GameObject meshHolder;

    public MeshRenderer showNum;
    /// <summary>
    /// One orientation per face, chosen by setRollNum for results 1 to 6.
    /// </summary>
    public Vector3 rollRotation1;
    public Vector3 rollRotation2;
    public Vector3 rollRotation3;
    public Vector3 rollRotation4;
    public Vector3 rollRotation5;
    public Vector3 rollRotation6;

    public Texture showNum1;
    public Texture showNum2;
    public Texture showNum3;
    public Texture showNum4;
    public Texture showNum5;
    public Texture showNum6;

    public float randomRotationSpread;

    public int result;

    // Use this for initialization
    void Start () {
        // The integer form of Random.Range excludes the upper bound, so results are 1 through 6.
        result = Random.Range(1, 7);
        setRollNum(result);
        setRandomRotation();
	}
	
	// Update is called once per frame
	void Update () {

    }

	/// <summary>
	/// Rotate adds to the mesh's current orientation rather than setting it, so the final pose
	/// depends on the mesh's starting rotation; results outside 1 to 6 change nothing.
	/// </summary>
	void setRollNum(int result) {
        if (result == 1) {
            numMesh.transform.Rotate(rollRotation1.x, rollRotation1.y, rollRotation1.z);
            showNum.material.mainTexture = showNum1;
        }
        if (result == 2) {
            numMesh.transform.Rotate(rollRotation2.x, rollRotation2.y, rollRotation2.z);
            showNum.material.mainTexture = showNum2;
        }
        if (result == 3) {
            numMesh.transform.Rotate(rollRotation3.x, rollRotation3.y, rollRotation3.z);
            showNum.material.mainTexture = showNum3;
        }
        if (result == 4) {
            numMesh.transform.Rotate(rollRotation4.x, rollRotation4.y, rollRotation4.z);
            showNum.material.mainTexture = showNum4;
        }
        if (result == 5) {
            numMesh.transform.Rotate(rollRotation5.x, rollRotation5.y, rollRotation5.z);
            showNum.material.mainTexture = showNum5;
        }
        if (result == 6) {
            numMesh.transform.Rotate(rollRotation6.x, rollRotation6.y, rollRotation6.z);
            showNum.material.mainTexture = showNum6;
        }
    }

	void setRandomRotation() {
        // A spread of 15 gives a yaw between −15 and 15 degrees about the holder's y axis.
        float randomRotation = Random.Range(-randomRotationSpread, +randomRotationSpread);
         meshHolder.transform.Rotate(0.0f, randomRotation, 0.0f);
    }
}
