/*
 * Each frame, shifts the wood and chain textures to follow a vertical ScrollRect, with the chains
 * moving the opposite way.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIShopScroll : MonoBehaviour
{
    public ScrollRect scroll;
    public MeshRenderer WoodPanel;
    public MeshRenderer Chains;
    public MeshRenderer ChainsBG;

    public float ScrollOffset;
    public float ScrollFactor = 1f;

    void Update()
    {
        // For example, with factor 2, the bottom position (0) gives offset 0 and the top (1) gives
        // offset 2.
        ScrollOffset = scroll.verticalNormalizedPosition * ScrollFactor;
        WoodPanel.material.mainTextureOffset = new Vector2(0f, ScrollOffset);
        Chains.material.mainTextureOffset = new Vector2(0f, -ScrollOffset);
        ChainsBG.material.mainTextureOffset = new Vector2(0f, ScrollOffset);
    }
}
