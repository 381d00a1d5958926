// Plain stand-in for the platform store's billing service, written for headless runs. No store is
// reachable: the product list is the game's default one, every purchase fails and a restore finds
// no purchases.
using UnityEngine;

/// <summary>
/// Store billing. The base class's Awake sets the instance, loads the products and asks for the
/// product list, which is answered with the default names and prices; a purchase always fails.
/// This class never grants a product itself.
/// </summary>
public class InAppPurchaseAndroid : InAppPurchase
{
	/// <summary>
	/// Asks the store for its product list: the answer is the default product information.
	/// </summary>
	public override void RetrieveProductList()
	{
		BuildDefaultIAP();
		productListReceived = true;
		Debug.Log("InAppPurchaseAndroid: no store here; the product list holds the default names and prices");
	}

	/// <summary>
	/// Billing is offered on this device, so the options offer a restore and the store its money
	/// packs; a buy still fails.
	/// </summary>
	public override bool IsInAppPurchaseEnabled()
	{
		return true;
	}

	/// <summary>
	/// Pays for a product through the store. The store cannot be reached, so the purchase fails.
	/// </summary>
	public override void PurchaseProduct(Product product)
	{
		Debug.Log("InAppPurchaseAndroid: no store here; purchase of " + product + " failed");
		PurchaseFailed(product);
	}

	/// <summary>
	/// Closes a granted transaction with the store; there is no store holding it open.
	/// </summary>
	public override void ConsumeTransaction(string transactionId)
	{
		Debug.Log("InAppPurchaseAndroid: no store here; transaction " + transactionId + " needs no closing");
	}

	/// <summary>
	/// Asks the store for earlier purchases. It has none: the "no purchases" message is timed as for
	/// any restore, and the answer is that there are none.
	/// </summary>
	public override void RestorePurchases()
	{
		Debug.Log("InAppPurchaseAndroid: no store here; no purchases to restore");
		StartCoroutine("NoPurchasesCoroutine");
		RestorePurchasesNone();
	}

	/// <summary>
	/// Drops the pending "no purchases" message (the options window was closed).
	/// </summary>
	public override void CancelNoRestoreCoroutine()
	{
		StopCoroutine("NoPurchasesCoroutine");
	}
}
