/*
 * Treasure shop section that uses ShopModuleBase's spawning and sizing unchanged.
 */
using GameSparks.Core;
using UnityEngine;

public class UIShopModuleTreasure : ShopModuleBase
{
}
