using UnityEngine;

/// <summary>
/// At Start this picks a face from 1 to 20, turns numMesh to that face's Euler angles, shows its
/// texture and gives meshHolder a random yaw.
/// </summary>
public class d20Animation : MonoBehaviour {

    // Input Vars:
	public GameObject numMesh;
	public GameObject meshHolder;
	/// <summary>
	/// Reading material gives this renderer its own material copy, so changing its texture leaves
	/// other dice sharing the material unchanged.
	/// </summary>
	public MeshRenderer showNum;

    /// <summary>
    /// Each rollRotationN is applied in degrees on numMesh's own axes. It must turn face N toward
    /// the viewer, matching showNumN.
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
    public Vector3 rollRotation11;
    public Vector3 rollRotation12;
    public Vector3 rollRotation13;
    public Vector3 rollRotation14;
    public Vector3 rollRotation15;
    public Vector3 rollRotation16;
    public Vector3 rollRotation17;
    public Vector3 rollRotation18;
    public Vector3 rollRotation19;
    public Vector3 rollRotation20;

    /// <summary>
    /// showNumN must be the texture for face N, or the shown number will not match result.
    /// </summary>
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
    public Texture showNum11;
    public Texture showNum12;
    public Texture showNum13;
    public Texture showNum14;
    public Texture showNum15;
    public Texture showNum16;
    public Texture showNum17;
    public Texture showNum18;
    public Texture showNum19;
    public Texture showNum20;

    /// <summary>
    /// This is the half-width in degrees of the random yaw applied to meshHolder.
    /// </summary>
    public float randomRotationSpread;

    // Output Vars:
    public int result = 0;
    
     // Use this for initialization
	void Start () {
	    // The integer overload excludes the maximum, so 21 yields 1 to 20, each equally likely.
	    result = UnityEngine.Random.Range(1,21);
	    // The face is set before the random yaw, which turns only meshHolder, so numMesh keeps its
	    // face orientation relative to its parent.
	    setRollNum(result);
	    setRandomRotation();
        
	}
	
	// Update is called once per frame
	void Update () {
    
	}

	/// <summary>
	/// Each branch adds one rotation and one texture. Rotate adds to the current orientation, so
	/// calling this twice stacks both turns. A result outside 1 to 20 leaves the die unchanged.
	/// </summary>
	void setRollNum(int result){
		// The branches are not exclusive ifs, but only the one matching result runs because the
		// values differ.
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

        if (result == 11) {

            //Rotates the number Axis to the correct angel
            numMesh.transform.Rotate(rollRotation11.x, rollRotation11.y, rollRotation11.z);

            //Sets the Texture to the current Number 
            showNum.material.mainTexture = showNum11;
        }

        if (result == 12) {

            //Rotates the number Axis to the correct angel
            numMesh.transform.Rotate(rollRotation12.x, rollRotation12.y, rollRotation12.z);

            //Sets the Texture to the current Number 
            showNum.material.mainTexture = showNum12;
        }

        if (result == 13) {

            //Rotates the number Axis to the correct angel
            numMesh.transform.Rotate(rollRotation13.x, rollRotation13.y, rollRotation13.z);

            //Sets the Texture to the current Number 
            showNum.material.mainTexture = showNum13;
        }
        
        if (result == 14) {

            //Rotates the number Axis to the correct angel
            numMesh.transform.Rotate(rollRotation14.x, rollRotation14.y, rollRotation14.z);

            //Sets the Texture to the current Number 
            showNum.material.mainTexture = showNum14;
        }

        if (result == 15) {

            //Rotates the number Axis to the correct angel
            numMesh.transform.Rotate(rollRotation15.x, rollRotation15.y, rollRotation15.z);

            //Sets the Texture to the current Number 
            showNum.material.mainTexture = showNum15;
        }

        if (result == 16) {

            //Rotates the number Axis to the correct angel
            numMesh.transform.Rotate(rollRotation16.x, rollRotation16.y, rollRotation16.z);

            //Sets the Texture to the current Number 
            showNum.material.mainTexture = showNum16;
        }

        if (result == 17) {

            //Rotates the number Axis to the correct angel
            numMesh.transform.Rotate(rollRotation17.x, rollRotation17.y, rollRotation17.z);

            //Sets the Texture to the current Number 
            showNum.material.mainTexture = showNum17;
        }

        if (result == 18) {

            //Rotates the number Axis to the correct angel
            numMesh.transform.Rotate(rollRotation18.x, rollRotation18.y, rollRotation18.z);

            //Sets the Texture to the current Number 
            showNum.material.mainTexture = showNum18;
        }

        if (result == 19) {

            //Rotates the number Axis to the correct angel
            numMesh.transform.Rotate(rollRotation19.x, rollRotation19.y, rollRotation19.z);

            //Sets the Texture to the current Number 
            showNum.material.mainTexture = showNum19;
        }

        if (result == 20) {

            //Rotates the number Axis to the correct angel
            numMesh.transform.Rotate(rollRotation20.x, rollRotation20.y, rollRotation20.z);

            //Sets the Texture to the current Number 
            showNum.material.mainTexture = showNum20;
        }
    }   
	
	/// <summary>
	/// The float overload includes both ends, so a spread of 30 gives a yaw anywhere from -30 to 30
	/// degrees around the local y axis. A spread of 0 keeps the original heading.
	/// </summary>
	void setRandomRotation() {
	    float randomRotation = UnityEngine.Random.Range(-1*randomRotationSpread, randomRotationSpread);
	    meshHolder.transform.Rotate(0, randomRotation, 0);
	}
}
