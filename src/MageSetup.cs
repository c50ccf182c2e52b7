using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Dresses a mage: eyes and skin by ID, the sprites of equipment sets on its parts, the pet, and
/// the weapon a summon falls back to. A mage with UseInventory wears the local player's equipped
/// items each time GameManager reports an inventory update; the opponent's mage is dressed from
/// the challenge data instead.
/// </summary>
public class MageSetup : MonoBehaviour
{
    public bool UseInventory = true;

    [Header("Body")]
    public SpriteRenderer Eyes;
    public SpriteRenderer Head;
    public SpriteRenderer HandR;
    public SpriteRenderer HandL;

    [Header("Pet")]
    public Transform PetSlot;

    [Header("Weapons")]
    public GameObject defaultWeapon;
    public GameObject defaultSidearm;
    /// <summary>
    /// Weapons that summons turn into, each named after the summon's ID.
    /// </summary>
    public List<GameObject> SummonWeapons = new List<GameObject>();

    /// <summary>
    /// The current eye set; MageAnimation switches between these.
    /// </summary>
    [HideInInspector] public Sprite eyesSprite, eyesHurtSprite, eyesAngrySprite, eyesBlinkSprite;

    private int eyeID;
    private int skinID;
    public int EyeID { get { return eyeID; } set { UpdateEyes(value); } }
    public int SkinID { get { return skinID; } set { UpdateSkin(value); } }

    private GameObject pet;
    private GameObject weapon;
    private GameObject sidearm;
    private List<string> summonWeaponIDs = new List<string>();

    /// <summary>
    /// The slots that have art sets; pets are handled by UpdatePet.
    /// </summary>
    private static readonly EquipmentData.EquipmentTypes[] outfitTypes =
    {
        EquipmentData.EquipmentTypes.HAT, EquipmentData.EquipmentTypes.ROBE, EquipmentData.EquipmentTypes.STAFF, EquipmentData.EquipmentTypes.ISLAND
    };

    private void OnEnable()
    {
        if (UseInventory)
        {
            GameManager.OnInventoryUpdated += UpdatePlayer;
        }
    }

    private void OnDisable()
    {
        GameManager.OnInventoryUpdated -= UpdatePlayer;
    }

    public void UpdateEyes(int id)
    {
        eyeID = id;

        if (EquipmentDataManager.ins == null)
            return;

        MageEyeSprites s = EquipmentDataManager.ins.GetEyeSprites(id);
        eyesSprite = s.eyesSprite;
        eyesHurtSprite = s.eyesHurtSprite;
        eyesAngrySprite = s.eyesAngrySprite;
        eyesBlinkSprite = s.eyesBlinkSprite;

        Eyes.sprite = eyesSprite;
    }

    public void UpdateSkin(int id)
    {
        skinID = id;

        if (EquipmentDataManager.ins == null)
            return;

        MageSkinSprites s = EquipmentDataManager.ins.GetSkinSprites(id);
        Head.sprite = s.headSprite;
        HandR.sprite = s.handRSprite;
        HandL.sprite = s.handLSprite;
    }

    /// <summary>
    /// Back to the default outfit, then every equipped item of the local player's inventory.
    /// </summary>
    public void UpdatePlayer()
    {
        SetDefaultOutfit();

        foreach (InventoryData.EquipmentEntry entry in GameManager.ins.Inventory.Equipment)
        {
            if (!entry.isEquipped)
                continue;

            EquipmentData item = GameManager.ins.AllEquipment.Find(e => e.ID == entry.id);
            if (item == null)
                continue;

            if (item.Type == EquipmentData.EquipmentTypes.PET)
            {
                UpdatePet(item.SetID);
            }
            else
            {
                UpdatePlayer(EquipmentDataManager.ins.GetAssets(item.SetID, item.Type));
            }
        }
    }

    /// <summary>
    /// Each sprite of the set goes on the part (a SpriteRenderer under this mage) whose name ends
    /// the sprite's name (set_2's "set_2 Staff" on "Staff").
    /// </summary>
    public void UpdatePlayer(EquipmentAssets assets)
    {
        if (assets == null)
            return;

        SpriteRenderer[] parts = GetComponentsInChildren<SpriteRenderer>(true);
        foreach (Sprite sprite in assets.Sprites)
        {
            foreach (SpriteRenderer part in parts)
            {
                if (sprite.name.EndsWith(part.name))
                {
                    part.sprite = sprite;
                }
            }
        }
    }

    /// <summary>
    /// Replaces the pet with the GameDB.PetList entry named setID; no match leaves no pet.
    /// </summary>
    public void UpdatePet(string setID)
    {
        if (pet != null)
        {
            Destroy(pet);
        }
        pet = null;

        Animator petPrefab = GameDB.ins.PetList.Find(p => p != null && p.name == setID);
        if (petPrefab != null)
        {
            pet = Instantiate(petPrefab, PetSlot).gameObject;
        }
    }

    /// <summary>
    /// The "default" set in every slot, no pet, and the default weapon and sidearm.
    /// </summary>
    public void SetDefaultOutfit()
    {
        foreach (EquipmentData.EquipmentTypes type in outfitTypes)
        {
            UpdatePlayer(EquipmentDataManager.ins.GetAssets("default", type));
        }

        UpdatePet(null);

        if (weapon != null)
        {
            weapon.SetActive(false);
            weapon = null;
        }
        if (sidearm != null)
        {
            sidearm.SetActive(false);
            sidearm = null;
        }
        defaultWeapon.SetActive(true);
        defaultSidearm.SetActive(true);
        summonWeaponIDs.Clear();
    }

    public GameObject GetWeapon()
    {
        return weapon != null ? weapon : defaultWeapon;
    }

    public GameObject GetSidearm()
    {
        return sidearm != null ? sidearm : defaultSidearm;
    }

    public bool showSidearm
    {
        get { return GetSidearm().activeSelf; }
        set { GetSidearm().SetActive(value); }
    }

    public bool HasWeaponBySummon(string summonCardID)
    {
        return summonWeaponIDs.Contains(summonCardID);
    }

    /// <summary>
    /// Shows the summon weapon named id in the weapon or sidearm hand, hiding what was there.
    /// </summary>
    public void ShowWeaponByID(string id, SummonObject.WeaponTypes type)
    {
        GameObject summonWeapon = SummonWeapons.Find(w => w != null && w.name == id);
        if (summonWeapon == null)
            return;

        if (type == SummonObject.WeaponTypes.SIDEARM)
        {
            GetSidearm().SetActive(false);
            sidearm = summonWeapon;
        }
        else
        {
            GetWeapon().SetActive(false);
            weapon = summonWeapon;
        }
        summonWeapon.SetActive(true);
    }

    /// <summary>
    /// Gives the mage the weapon of the summon, which HasWeaponBySummon reports from then on.
    /// </summary>
    public void UpdateSummonWeapon(string id, SummonObject.WeaponTypes type)
    {
        if (!summonWeaponIDs.Contains(id))
        {
            summonWeaponIDs.Add(id);
        }

        ShowWeaponByID(id, type);
    }
}
