// Stands in for the game's ZNetView and ZDO (Valheim): written for this project from the mod's calls, not the game's code.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZNetView : MonoBehaviour
{
    public bool m_persistent;
    public ZDO.ObjectType m_type;

    [NonSerialized] private ZDO m_zdo;

    private void Awake()
    {
        if (m_zdo == null) m_zdo = new ZDO(ZDO.LocalSessionID);
    }

    public ZDO GetZDO() => m_zdo;

    public bool IsValid() => m_zdo != null;

    public bool IsOwner() => m_zdo != null && m_zdo.IsOwner();
}

public class ZDO
{
    public enum ObjectType { Default, Prioritized, Solid, Terrain }

    public static long LocalSessionID = 1;

    private long m_owner;
    /// <summary>
    /// This stub stores only int and bool values under string keys, while the game's ZDO also holds
    /// floats, strings, vectors and more.
    /// </summary>
    private readonly Dictionary<string, int> m_ints = new Dictionary<string, int>();

    public ZDO(long owner)
    {
        m_owner = owner;
    }

    public void Set(string name, bool value) => m_ints[name] = value ? 1 : 0;
    public void Set(string name, int value) => m_ints[name] = value;

    public bool GetBool(string name, bool defaultValue = false) => GetInt(name, defaultValue ? 1 : 0) != 0;
    public int GetInt(string name, int defaultValue = 0) => m_ints.TryGetValue(name, out int value) ? value : defaultValue;

    public bool IsOwner() => m_owner == LocalSessionID;
    public void SetOwner(long uid) => m_owner = uid;
}
