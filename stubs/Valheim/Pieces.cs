// Stands in for the game's Piece, PieceTable, CraftingStation and WearNTear (Valheim): written for this project from the mod's calls, not the game's code.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc, Crafting, BuildingWorkbench, BuildingStonecutter, Furniture }

    public string m_name = "";
    public string m_description = "";
    public PieceCategory m_category;
    public bool m_groundPiece;
    public bool m_clipGround;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public bool m_recover = true;
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class WearNTear : MonoBehaviour
{
    public float m_health = 100f;
    public bool m_noRoofWear = true;
}
