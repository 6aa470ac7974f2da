/*
 * Makes a button restore purchases. On click, or once at Start when autoRestoreAtStart is set, it
 * looks up each id in productIdList in the Unity IAP store controller and calls OnRestore with the
 * id of each product that holds a receipt. The controller is copied from the codeless IAP listener
 * by OnEnable or Start, whichever first finds it ready, and is kept from then on. Until it is set,
 * a restore does nothing. In debug mode, OnEnable also logs every store product's title and
 * receipt state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UnityEngine.Events;

[DisallowMultipleComponent(), RequireComponent(typeof(Button))]
public class UIButtonRestore : MonoBehaviour
{
    /// <summary>
    /// When true, Start runs one restore pass without a click, but it only acts if the store
    /// controller is ready by then.
    /// </summary>
    public bool autoRestoreAtStart = false;

    public delegate void OnRestoreDelegate(string productId);

    private Button restoreButton;

    /// <summary>
    /// Stays null until the codeless listener has a controller, and once set it is not replaced.
    /// </summary>
    private UnityEngine.Purchasing.IStoreController storeController;

    public OnRestoreDelegate OnRestore;

    /// <summary>
    /// Ids checked by each restore pass, in list order. An id the store does not know is logged as
    /// an error and skipped.
    /// </summary>
    public List<string> productIdList = new List<string>();

    // Use this for initialization
    void Awake()
    {
        this.restoreButton = GetComponent<Button>();

        // Removes listeners added from script, so that the restore handler is the only one this
        // component adds.
        restoreButton.onClick.RemoveAllListeners();
        restoreButton.onClick.AddListener(() =>
        {
            this.IAPRestore();
        });
    }

    private void Start()
    {
        // Unity calls OnEnable before Start, so this fetch only matters when the controller was
        // not ready at enable time.
        if (this.isActiveAndEnabled && UnityEngine.Purchasing.CodelessIAPStoreListener.Instance.StoreController != null && this.storeController == null)
            this.storeController = UnityEngine.Purchasing.CodelessIAPStoreListener.Instance.StoreController;

        if (this.autoRestoreAtStart)
            this.IAPRestore();
    }

    private void OnEnable()
    {
        if (this.isActiveAndEnabled && UnityEngine.Purchasing.CodelessIAPStoreListener.Instance.StoreController != null && this.storeController == null)
            this.storeController = UnityEngine.Purchasing.CodelessIAPStoreListener.Instance.StoreController;

        if (storeController != null)
        {
            if (UILog.isDebugMode)
            {
                string log = "[UIButtonRestore]: \n";
                foreach (var product in storeController.products.all)
                {
                    log += product.metadata.localizedTitle + " hasReceipt: " + product.hasReceipt.ToString() + "\n";
                }
                UILog.Log(log);
            }
        }
    }

    // Call by Button Component: OnClick()
    private void IAPRestore()
    {
        // An exception is caught and logged, which ends the pass for the remaining ids without
        // reaching the caller.
        try
        {
            if (this.isActiveAndEnabled && storeController != null)
            {
                foreach (string productId in productIdList)
                {
                    var product = storeController.products.WithID(productId);

                    if (product != null)
                    {
                        // OnRestore is called only when a receipt exists and a handler is
                        // subscribed. Every other case writes the log line below.
                        if (product.hasReceipt && this.OnRestore != null)
                        {
                            this.OnRestore.Invoke(product.definition.id);
                        }
                        else
                        {
                            UILog.Log("[UIButtonRestore]: " + productId + " NOT Has Receipt");
                        }
                    }
                    else
                    {
                        UILog.LogError("[UIButtonRestore]: " + productId + " NOT FOUND!!!");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            UILog.LogError("[UIButtonRestore]: " + ex.Message);
        }
    }
}
