/*
 * Shop screen. ShowPanel shows its objects and the loading screen and requests shop data from
 * GameSparksManager; the response rebuilds the modules. Exit runs ExitCallback once and then
 * restores the default, which returns to the main panel, so a caller can override the exit for a
 * single visit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using GoogleMobileAds.Api;
using GameSparks.Api.Responses;
using GameSparks.Core;
using TMPro;

public class UIShop : Singleton<UIShop>, IInputHandler
{
	public List<GameObject> ObjectsToHide = new List<GameObject>();

	public List<ShopModuleBase> ShopModules = new List<ShopModuleBase>();

	public Transform ModuleAnchor;

	private List<ShopModuleBase> modules = new List<ShopModuleBase>();

	private List<GSData> shopData = new List<GSData>();

	public Action ExitCallback;

	/// <summary>
	/// Sets the build order. TREASURES is not listed, so no treasure module is built.
	/// </summary>
	private ShopTypes[] shopOrder = new ShopTypes[]{ 
		ShopTypes.DAILY,
		ShopTypes.GEMS
	};

	public enum ShopTypes
	{
		DAILY,
		GEMS,
		TREASURES
	}

	void Awake()
	{
		ExitCallback = DefaultExitMethod;
	}

	public void ShowPanel()
	{
		ObjectsToHide.ForEach(o => o.SetActive(true));
		UILoading.ins.Show(0f, UILoading.LoadingScreenTypes.LOADING);
		Singleton<GameSparksManager>.Ins.GetShops((response) => {
			shopData = response.ScriptData.GetGSDataList("shops");
			UpdateShops();
			UILoading.ins.Hide();
		});
	}

	public void HidePanel()
	{
		ObjectsToHide.ForEach(o => o.SetActive(false));
	}

	public void Exit()
	{
		if (ExitCallback != null)
		{
			ExitCallback();
		}
		ExitCallback = DefaultExitMethod;
	}

	void DefaultExitMethod()
	{
		PanelManager.ins.ShowPanel("[Panel] Main");
	}

	private void UpdateShops()
	{
		// Destroys the previous instances first, so repeated ShowPanel calls do not stack modules.
		modules.ForEach(m=>Destroy(m.gameObject));
		modules.Clear();
		
		foreach (ShopTypes type in shopOrder)
		{
			ShopModuleBase module = ShopModules.Find(s=>s.ShopType == type);

			if (module != null)
			{
				ShopModuleBase instantiatedModule = Instantiate(module, ModuleAnchor);
				modules.Add(instantiatedModule);

				for (int i = 0; i < shopData.Count; i++)
				{
					// An entry matches its module by its lowercase enum name; for example, GEMS
					// matches type "gems". A module with no matching entry gets no SetData call.
					if (shopData[i].GetString("type") != module.ShopType.ToString().ToLower()) continue;

					instantiatedModule.SetData(shopData[i]);
					break;
				}
			}
		}
	}

	public void Back()
	{
		Exit();
	}
}
