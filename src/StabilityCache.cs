/*
 * Caches voxel point grids per hull set so they need not be rebuilt. A Key describes the meshes
 * and their positions, scales and rotations, and a CacheEntry pairs a key with its grid. Lookup
 * and insertion both scan one shared list with Key.Equals, so the first entry with an equal key is
 * the one found or replaced. Entries are never removed.
 */
using System.Collections.Generic;
using UnityEngine;

// Keeps the voxel grids of hulls already calculated, keyed by their meshes and poses.
public static class StabilityCache
{
    public class Key
    {
        public Mesh[] meshes;
        public Vector3[] positions;
        public Vector3[] scales;
        public Quaternion[] rotations;

        public override bool Equals(object obj)
        {
            Key other = obj as Key;
            if (other == null)
            {
                return false;
            }

            // Lengths are compared first so the loops below can index the other key's arrays.
            // Length counts null as -1, so a null array never equals an empty one.
            if (!SameLength(meshes, other.meshes) || !SameLength(positions, other.positions) ||
                !SameLength(scales, other.scales) || !SameLength(rotations, other.rotations))
            {
                return false;
            }

            // The null test covers both sides: equal lengths mean other.meshes is null too.
            for (int i = 0; meshes != null && i < meshes.Length; i++)
            {
                // Meshes by reference.
                if (!ReferenceEquals(meshes[i], other.meshes[i]))
                {
                    return false;
                }
            }

            for (int i = 0; positions != null && i < positions.Length; i++)
            {
                // Unity's Vector3 and Quaternion equality is approximate, so nearly identical
                // poses share an entry.
                if (positions[i] != other.positions[i])
                {
                    return false;
                }
            }

            for (int i = 0; scales != null && i < scales.Length; i++)
            {
                if (scales[i] != other.scales[i])
                {
                    return false;
                }
            }

            for (int i = 0; rotations != null && i < rotations.Length; i++)
            {
                if (rotations[i] != other.rotations[i])
                {
                    return false;
                }
            }

            return true;
        }

        // Only the counts: the vector comparisons are approximate, so their values cannot be hashed.
        public override int GetHashCode()
        {
            // Equal keys always have equal counts, so this agrees with Equals. Two meshes and two
            // positions give 2 * 31 + 2 = 64.
            return Length(meshes) * 31 + Length(positions);
        }

        private static int Length(System.Array a)
        {
            return a == null ? -1 : a.Length;
        }

        private static bool SameLength(System.Array a, System.Array b)
        {
            return Length(a) == Length(b);
        }
    }

    public class CacheEntry
    {
        public Vector3[,,] pointData;
        public Key key;
    }

    private static readonly List<CacheEntry> entries = new List<CacheEntry>();

    // Null when no entry has an equal key.
    public static CacheEntry GetCachedEntry(Key key)
    {
        if (key == null)
        {
            return null;
        }

        for (int i = 0; i < entries.Count; i++)
        {
            if (key.Equals(entries[i].key))
            {
                return entries[i];
            }
        }

        return null;
    }

    // Replaces the entry with an equal key, if there is one.
    public static void CreateCacheEntry(CacheEntry entry)
    {
        if (entry == null || entry.key == null)
        {
            return;
        }

        for (int i = 0; i < entries.Count; i++)
        {
            if (entry.key.Equals(entries[i].key))
            {
                // Replaced in place, keeping the entry's position in the scan order.
                entries[i] = entry;
                return;
            }
        }

        entries.Add(entry);
    }
}
