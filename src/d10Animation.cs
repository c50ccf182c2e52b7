using UnityEngine;

/// <summary>
/// At Start this picks a face from 1 to 10, turns numMesh to it, shows its texture and gives
/// meshHolder a random yaw.
/// </summary>
public class d10Animation : MonoBehaviour {

    // Input Vars:
	public GameObject numMesh;
	public GameObject meshHolder;
	/// <summary>
	/// Reading material gives this renderer its own material copy, so other dice keep their
	/// texture.
	/// </summary>
	public MeshRenderer showNum;
    
    /// <summary>
    /// rollRotationN and showNumN must describe the same face N in the inspector.
    /// </summary>
    public Vector3 rollRotation1;
    public Vector3 rollRotation2;
    public Vector3 rollRotation3;
    public Vector3 rollRotation4;
    public Vector3 rollRotation5;
    public Vector3 rollRotation6;
    public Vector3 rollRotation7;
    public Vector3 rollRotation8;
    public Vector3 rollRotation9;
    public Vector3 rollRotation10;

    public Texture showNum1;
    public Texture showNum2;
    public Texture showNum3;
    public Texture showNum4;
    public Texture showNum5;
    public Texture showNum6;
    public Texture showNum7;
    public Texture showNum8;
    public Texture showNum9;
    public Texture showNum10;

    public float randomRotationSpread;

    // Output Vars:
    public int result = 0;
    
     // Use this for initialization
	void Start () {
	    // The integer overload excludes the maximum, so 11 yields 1 to 10.
	    result = UnityEngine.Random.Range(1,11);
	    setRollNum(result);
	    setRandomRotation();
        
	}
	
	// Update is called once per frame
	void Update () {
    
	}

	/// <summary>
	/// Rotate adds to the current orientation, so a second call stacks on the first turn. Values
	/// outside 1 to 10 change nothing.
	/// </summary>
	void setRollNum(int result){
		if(result == 1){
		    //Rotates the number Axis to the px side
		    numMesh.transform.Rotate(rollRotation1.x, rollRotation1.y, rollRotation1.z);

		    //Sets the Texture to the current Number 
            showNum.material.mainTexture = showNum1;
        }

        if (result == 2) {

            //Rotates the number Axis to the correct angel
            numMesh.transform.Rotate(rollRotation2.x, rollRotation2.y, rollRotation2.z);

            //Sets the Texture to the current Number 
            showNum.material.mainTexture = showNum2;
        }

        if (result == 3) {

            //Rotates the number Axis to the correct angel
            numMesh.transform.Rotate(rollRotation3.x, rollRotation3.y, rollRotation3.z);

            //Sets the Texture to the current Number 
            showNum.material.mainTexture = showNum3;
        }
        
        if (result == 4) {

            //Rotates the number Axis to the correct angel
            numMesh.transform.Rotate(rollRotation4.x, rollRotation4.y, rollRotation4.z);

            //Sets the Texture to the current Number 
            showNum.material.mainTexture = showNum4;
        }

        if (result == 5) {

            //Rotates the number Axis to the correct angel
            numMesh.transform.Rotate(rollRotation5.x, rollRotation5.y, rollRotation5.z);

            //Sets the Texture to the current Number 
            showNum.material.mainTexture = showNum5;
        }

        if (result == 6) {

            //Rotates the number Axis to the correct angel
            numMesh.transform.Rotate(rollRotation6.x, rollRotation6.y, rollRotation6.z);

            //Sets the Texture to the current Number 
            showNum.material.mainTexture = showNum6;
        }
        
        if (result == 7) {

            //Rotates the number Axis to the correct angel
            numMesh.transform.Rotate(rollRotation7.x, rollRotation7.y, rollRotation7.z);

            //Sets the Texture to the current Number 
            showNum.material.mainTexture = showNum7;
        }

        if (result == 8) {

            //Rotates the number Axis to the correct angel
            numMesh.transform.Rotate(rollRotation8.x, rollRotation8.y, rollRotation8.z);

            //Sets the Texture to the current Number 
            showNum.material.mainTexture = showNum8;
        }

        if (result == 9) {

            //Rotates the number Axis to the correct angel
            numMesh.transform.Rotate(rollRotation9.x, rollRotation9.y, rollRotation9.z);

            //Sets the Texture to the current Number 
            showNum.material.mainTexture = showNum9;
        }
        
        if (result == 10) {

            //Rotates the number Axis to the correct angel
            numMesh.transform.Rotate(rollRotation10.x, rollRotation10.y, rollRotation10.z);

            //Sets the Texture to the current Number 
            showNum.material.mainTexture = showNum10;
        }
    }   
	
	/// <summary>
	/// The float overload includes both ends, so a spread of 15 gives a yaw from -15 to 15 degrees.
	/// A spread of 0 keeps the heading.
	/// </summary>
	void setRandomRotation() {
	    float randomRotation = UnityEngine.Random.Range(-1*randomRotationSpread, randomRotationSpread);
	    meshHolder.transform.Rotate(0, randomRotation, 0);
	}
}
