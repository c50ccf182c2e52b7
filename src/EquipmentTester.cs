/*
 * Debug helper on a mage: pressing N applies hat, robe, staff and island from the next numbered
 * set, and pressing R picks a random set for each of the four slots on its own.
 */
using UnityEngine;

public class EquipmentTester : MonoBehaviour {
    MageSetup mageSetup;
    /// <summary>
    /// The first N press shows set_2; after set_12 the counter wraps back to 1.
    /// </summary>
    int id = 2;

    void Awake() {
        mageSetup = GetComponent<MageSetup>();
    }

    // Update is called once per frame
    void Update() {
        if (Input.GetKeyDown(KeyCode.N)) {
            mageSetup.UpdatePlayer(EquipmentDataManager.ins.GetAssets("set_" + id, EquipmentData.EquipmentTypes.HAT));
            mageSetup.UpdatePlayer(EquipmentDataManager.ins.GetAssets("set_" + id, EquipmentData.EquipmentTypes.ROBE));
            mageSetup.UpdatePlayer(EquipmentDataManager.ins.GetAssets("set_" + id, EquipmentData.EquipmentTypes.STAFF));
            mageSetup.UpdatePlayer(EquipmentDataManager.ins.GetAssets("set_" + id, EquipmentData.EquipmentTypes.ISLAND));
            id++;
            if (id > 12) { id = 1; }
        }
        if (Input.GetKeyDown(KeyCode.R)) {
            // Random.Range with ints leaves out the upper bound, so sets 1 to 12 come up; a set
            // with no asset falls back to the default one.
            mageSetup.UpdatePlayer(EquipmentDataManager.ins.GetAssets("set_" + Random.Range(1,13), EquipmentData.EquipmentTypes.HAT));
            mageSetup.UpdatePlayer(EquipmentDataManager.ins.GetAssets("set_" + Random.Range(1,13), EquipmentData.EquipmentTypes.ROBE));
            mageSetup.UpdatePlayer(EquipmentDataManager.ins.GetAssets("set_" + Random.Range(1,13), EquipmentData.EquipmentTypes.STAFF));
            mageSetup.UpdatePlayer(EquipmentDataManager.ins.GetAssets("set_" + Random.Range(1,13), EquipmentData.EquipmentTypes.ISLAND));
        }
    }
}
