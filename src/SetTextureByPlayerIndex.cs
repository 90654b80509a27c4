/*
 * Gives each player's boat its own textures. At Start it looks up this boat's player index from
 * the race manager. Every mesh or skinned mesh renderer whose shared material's main texture
 * equals a target texture then gets _MainTex overridden through a property block with that index's
 * replacement. The shared material itself stays unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(STDBoatController))]
public class SetTextureByPlayerIndex : MonoBehaviour
{
    public List<TextureSwitchInfo> textureSwitchInfos = new List<TextureSwitchInfo>();

    [System.Serializable]
    public class TextureSwitchInfo
    {
        public Texture2D targetTexture;
        public Texture2D[] replacementTextures;
    }

    void Start()
    {
        // Without a race manager, no textures are changed.
        if(STBRaceManager.instance == null)
        {
            return;
        }

        int playerIndex = STBRaceManager.instance.GetPlayerIndex(GetComponent<STDBoatController>());
        MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
        foreach (var renderer in renderers)
        {
            foreach(var switchInfo in textureSwitchInfos)
            {
                // Skips when the index has no replacement; for example, index 1 with only one
                // replacement texture.
                if(renderer.sharedMaterial.mainTexture == switchInfo.targetTexture && playerIndex < switchInfo.replacementTextures.Length)
                {
                    var tex = new MaterialPropertyBlock();
                    tex.SetTexture("_MainTex", switchInfo.replacementTextures[playerIndex]);
                    // SetPropertyBlock replaces the renderer's whole block, so when several switch
                    // infos match one renderer, the last one wins.
                    renderer.SetPropertyBlock(tex);
                }
            }
        }

        SkinnedMeshRenderer[] skinnedMeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (var renderer in skinnedMeshRenderers)
        {
            foreach (var switchInfo in textureSwitchInfos)
            {
                if (renderer.sharedMaterial.mainTexture == switchInfo.targetTexture && playerIndex < switchInfo.replacementTextures.Length)
                {
                    var tex = new MaterialPropertyBlock();
                    tex.SetTexture("_MainTex", switchInfo.replacementTextures[playerIndex]);
                    renderer.SetPropertyBlock(tex);
                }
            }
        }
    }
}
