// Stands in for the game's VisEquipment (Valheim): written for this project from the mod's calls, not the game's code.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class VisEquipment : MonoBehaviour
{
    public SkinnedMeshRenderer m_bodyModel;
    public Transform m_helmet;

    [NonSerialized] public int m_currentHelmetItemHash;
    [NonSerialized] public int m_currentHairItemHash;
    [NonSerialized] public int m_currentBeardItemHash;
    [NonSerialized] public GameObject m_helmetItemInstance;

    private string m_helmetItem = "";
    private string m_hairItem = "";
    private string m_beardItem = "";

    public void SetHelmetItem(string name) => m_helmetItem = name ?? "";
    public void SetHairItem(string name) => m_hairItem = name ?? "";
    public void SetBeardItem(string name) => m_beardItem = name ?? "";

    public void UpdateEquipmentVisuals()
    {
        int helmet = Hash(m_helmetItem);
        int hair = Hash(m_hairItem);
        int beard = Hash(m_beardItem);
        GameObject helmetPrefab = helmet != 0 && ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(m_helmetItem) : null;
        ItemDrop helmetDrop = helmetPrefab != null ? helmetPrefab.GetComponent<ItemDrop>() : null;
        if (helmetDrop != null)
        {
            if (helmetDrop.m_itemData.m_shared.m_helmetHideHair == ItemDrop.ItemData.HelmetHairType.Hidden) hair = 0;
            if (helmetDrop.m_itemData.m_shared.m_helmetHideBeard == ItemDrop.ItemData.HelmetHairType.Hidden) beard = 0;
        }
        if (helmet != m_currentHelmetItemHash || hair != m_currentHairItemHash) SetHelmetEquipped(helmet, hair);
        if (beard != m_currentBeardItemHash) SetBeardEquipped(beard);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetHelmetEquipped(int hash, int hairHash)
    {
        m_currentHelmetItemHash = hash;
        m_currentHairItemHash = hairHash;
        if (m_helmetItemInstance != null) DestroyImmediate(m_helmetItemInstance);
        m_helmetItemInstance = null;
        if (hash == 0 || ZNetScene.instance == null) return;
        GameObject prefab = ZNetScene.instance.GetPrefab(hash);
        Transform attach = prefab != null ? prefab.transform.Find("attach_skin") ?? prefab.transform.Find("attach") : null;
        if (attach == null) return;
        m_helmetItemInstance = Instantiate(attach.gameObject, m_helmet != null ? m_helmet : transform, false);
        m_helmetItemInstance.SetActive(true);
    }

    /// <summary>
    /// Only records the hash and attaches no beard model, unlike the game, which swaps the beard
    /// object on the body.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetBeardEquipped(int hash)
    {
        m_currentBeardItemHash = hash;
    }

    private static int Hash(string name) => string.IsNullOrEmpty(name) ? 0 : name.GetStableHashCode();
}
