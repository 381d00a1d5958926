// Plain stand-in for the platform store's billing service, written for headless runs. No store is
// reachable: the product list never arrives, purchases fail and a restore finds no purchases.
using UnityEngine;

/// <summary>
/// Store billing. The base class's Awake sets the instance, loads the products and asks for the
/// product list; the list never arrives, so the default names and prices are used and real-money
/// purchases stay unavailable. This class never grants a product itself.
/// </summary>
public class InAppPurchaseAndroid : InAppPurchase
{
	/// <summary>
	/// Asks the store for its product list. The store cannot be reached: the default product
	/// information is used and the list stays not received.
	/// </summary>
	public override void RetrieveProductList()
	{
		BuildDefaultIAP();
		Debug.Log("InAppPurchaseAndroid: no store here; the product list is not received, default prices are used");
	}

	/// <summary>
	/// Billing is offered on this device, so the options offer a restore; a buy still fails
	/// because the product list never arrives.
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
