/*
 * A plain holder for store product data, looked up by product enum. Every getter scans the whole
 * productInformation array and returns the field of the last entry whose eProduct matches, or an
 * empty string when none matches.
 */
using UnityEngine;

public class StoreInformation
{
	public StoreInformation.ProductInformation[] productInformation;
	/// <summary>
	/// The constructor sets this to false, and the getters do not read it.
	/// </summary>
	public bool IsStoreInfoPresent;

	public StoreInformation()
	{
		IsStoreInfoPresent = false;

	}

	public string getProductId (InAppPurchase.Product product){
		string sProductId = string.Empty;
		// Only this getter tolerates a null array and null entries, returning an empty string in
		// that case; the other getters need productInformation assigned with no null entries.
		if(productInformation!=null){
			foreach (StoreInformation.ProductInformation pi in productInformation) {
				if (pi != null && pi.eProduct == product) {
					// There is no break, so when one product has several entries, the later entry
					// wins.
					sProductId = pi.sProductId;
				}
			}
		}
		return sProductId;
	}


	public string getProductName (InAppPurchase.Product product){
		string sProductName = string.Empty;
		foreach(StoreInformation.ProductInformation pi in productInformation) {
			if (pi.eProduct == product) {
				sProductName = pi.sProductName;
			}
		}
		return sProductName;
	}
	
	public string getProductDescription(InAppPurchase.Product product){
		string sProductDesc = string.Empty;
		foreach(StoreInformation.ProductInformation pi in productInformation) {
			if (pi.eProduct == product) {
				sProductDesc = pi.sProductDesc;
			}
		}
		return sProductDesc;
	}

	public string getProductFormattedPrice(InAppPurchase.Product product){
		string sProductFormattedPrice = string.Empty;
		foreach(StoreInformation.ProductInformation pi in productInformation) {
			if (pi.eProduct == product) {
				sProductFormattedPrice = pi.sProductFormattedPrice;
			}
		}
		return sProductFormattedPrice;
	}
	
	public string getProductPrice(InAppPurchase.Product product){
		string sPrice = string.Empty;
		foreach(StoreInformation.ProductInformation pi in productInformation) {
			if (pi.eProduct == product) {
				sPrice = pi.sPrice;
			}
		}
		return sPrice;
	}

	public string getProductCurrencySymbol(InAppPurchase.Product product){
		string sCurrencySymbol = string.Empty;
		foreach(StoreInformation.ProductInformation pi in productInformation) {
			if (pi.eProduct == product) {
				sCurrencySymbol = pi.sCurrencySymbol;
			}
		}
		return sCurrencySymbol;
	}

	public string getProductCurrencyCode(InAppPurchase.Product product){
		string sCurrencyCode = string.Empty;
		foreach(StoreInformation.ProductInformation pi in productInformation) {
			if (pi.eProduct == product) {
				sCurrencyCode = pi.sCurrencyCode;
			}
		}
		return sCurrencyCode;
	}

	public string getProductCountryCode(InAppPurchase.Product product){
		string sCountryCode = string.Empty;
		foreach(StoreInformation.ProductInformation pi in productInformation) {
			if (pi.eProduct == product) {
				sCountryCode = pi.sCountryCode;
			}
		}
		return sCountryCode;
	}
	


	/// <summary>
	/// One store entry; its text fields default to null, so a getter returns null when the matching
	/// entry leaves that field unset.
	/// </summary>
	public class ProductInformation
	{
		public InAppPurchase.Product eProduct;
		public string sProductId;
		public string sProductName;
		public string sProductDesc;
		public string sProductFormattedPrice;
		public string sPrice;
		public string sCurrencySymbol;
		public string sCurrencyCode;
		public string sCountryCode;


	}
}
