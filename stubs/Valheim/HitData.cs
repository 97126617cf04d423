// Stands in for the game's HitData with its DamageTypes and DamageModifiers (Valheim): written for this project from the mod's calls, not the game's code.
using System;
using UnityEngine;

public class HitData
{
    public enum DamageModifier { Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak }

    public DamageTypes m_damage;
    public Vector3 m_point;

    public float GetTotalDamage() => m_damage.GetTotal();

    [Serializable]
    public struct DamageTypes
    {
        public float m_damage;
        public float m_blunt;
        public float m_slash;
        public float m_pierce;
        public float m_chop;
        public float m_pickaxe;
        public float m_fire;
        public float m_frost;
        public float m_lightning;
        public float m_poison;
        public float m_spirit;

        public float GetTotal() => m_damage + m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit;
    }

    [Serializable]
    public struct DamageModifiers
    {
        public DamageModifier m_damage;
        public DamageModifier m_blunt;
        public DamageModifier m_slash;
        public DamageModifier m_pierce;
        public DamageModifier m_chop;
        public DamageModifier m_pickaxe;
        public DamageModifier m_fire;
        public DamageModifier m_frost;
        public DamageModifier m_lightning;
        public DamageModifier m_poison;
        public DamageModifier m_spirit;

        public void Apply(ref DamageTypes damage)
        {
            damage.m_damage *= Factor(m_damage);
            damage.m_blunt *= Factor(m_blunt);
            damage.m_slash *= Factor(m_slash);
            damage.m_pierce *= Factor(m_pierce);
            damage.m_chop *= Factor(m_chop);
            damage.m_pickaxe *= Factor(m_pickaxe);
            damage.m_fire *= Factor(m_fire);
            damage.m_frost *= Factor(m_frost);
            damage.m_lightning *= Factor(m_lightning);
            damage.m_poison *= Factor(m_poison);
            damage.m_spirit *= Factor(m_spirit);
        }

        private static float Factor(DamageModifier modifier)
        {
            switch (modifier)
            {
                case DamageModifier.Resistant: return 0.5f;
                case DamageModifier.VeryResistant: return 0.25f;
                case DamageModifier.Weak: return 1.5f;
                case DamageModifier.VeryWeak: return 2f;
                case DamageModifier.Immune:
                case DamageModifier.Ignore: return 0f;
                default: return 1f;
            }
        }
    }
}
