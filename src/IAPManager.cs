/*
 * Registers every ID in IAPStoreIDs as a consumable product with Unity Purchasing on Start and
 * keeps the store controller once initialization succeeds. The price and currency lookups scan the
 * controller's products by store-specific ID and return an empty string or zero while the
 * controller is null or no product matches. PurchaseProduct stores one callback that
 * ProcessPurchase invokes and then clears; the failure handlers clear it too.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
public class IAPManager : Singleton<IAPManager>, IStoreListener
{
    /// <summary>
    /// These IDs are added in InitializeIAPs, and the lookups below compare them against each
    /// product's storeSpecificId.
    /// </summary>
    public static List<string> IAPStoreIDs = new List<string>()
    {
        "gem_bundle_1", "gem_bundle_2", "gem_bundle_3", "gem_bundle_4",
        "gem_bundle_5"};

    public IExtensionProvider extensions;

    /// <summary>
    /// Only one slot exists, so a second PurchaseProduct call before the first completes replaces
    /// the earlier callback.
    /// </summary>
    private Action<PurchaseEventArgs> tempCallback;

    private IStoreController controller;

    public void Start()
    {
        InitializeIAPs();
    }

    public void InitializeIAPs()
    {
        var module = StandardPurchasingModule.Instance();

        var builder = ConfigurationBuilder.Instance(module);
        foreach(string storeID in IAPStoreIDs)
        {
            builder.AddProduct(storeID, ProductType.Consumable);
        }
        UnityPurchasing.Initialize(this, builder);

    }

    public string GetProductPrice(string id)
    {
        if (controller != null)
        {
            foreach (var item in controller.products.all)
            {
                // For example, GetProductPrice("gem_bundle_9") finds no match and returns an empty
                // string even after initialization.
                if (item.definition.storeSpecificId == id)
                {
                    return item.metadata.localizedPriceString;
                }
            }
            return string.Empty;
        }
        return string.Empty;
    }

    public decimal GetProductPriceAsNumber(string id)
    {
        if (controller != null)
        {
            foreach(var item in controller.products.all)
            {
                if(item.definition.storeSpecificId == id)
                {
                    return item.metadata.localizedPrice;
                }
            }
            return 0;
        }
        return 0;
    }

    public string GetProductCurrencyString(string id)
    {
        if(controller != null)
        {
            foreach (var item in controller.products.all)
            {
                if (item.definition.storeSpecificId == id)
                {
                    return item.metadata.isoCurrencyCode;
                }
            }
            return string.Empty;
        }
        return string.Empty;
    }

    public void PurchaseProduct(string id, Action<PurchaseEventArgs> callback)
    {
        tempCallback = callback;
        // Precondition: OnInitialized must have run first, because controller stays null until
        // then.
        controller.InitiatePurchase(id);
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogError(error);
        tempCallback = null;
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        if(tempCallback != null)
        {
            tempCallback(e);
        }
        tempCallback = null;
        // Returning Complete tells Unity Purchasing the purchase has been handled, whether or not
        // a callback was waiting.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        Debug.LogError(p.ToString());
        UILoading.ins.Hide();
        DialogBox.ins.ShowDialog("Something went wrong", "Purchase not successful", true, false, "Okay", "Cancel", null, null);
        // Clearing here keeps a later ProcessPurchase from invoking the callback of this failed
        // purchase.
        tempCallback = null;
    }

    public void OnInitialized(IStoreController controller,
                                IExtensionProvider extensions)
    {
        this.controller = controller;
        this.extensions = extensions;
    }

}
