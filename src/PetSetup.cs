/*
 * Spawns the chosen pet and island prefabs as children of their slots 0.01 s after Start; each
 * UpdatePet call adds more copies.
 */
using UnityEngine;
using UnityEngine.UI;

public class PetSetup : MonoBehaviour {

    public Transform petSlot, islandSlot;
    public GameObject petObject, islandObject;

    // Use this for initialization
    void Start () {
        Invoke("UpdatePet", 0.01f);
    }

    public void  UpdatePet() {
        if(petObject != null) Instantiate(petObject, petSlot);
        if (islandObject != null) Instantiate(islandObject, islandSlot);
    }
}
