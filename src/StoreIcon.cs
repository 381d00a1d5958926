using UnityEngine;

public class StoreIcon : MonoBehaviour {
	bool sale;
	bool two_in_one;
	bool best_value;
	public SpriteRenderer background;

	/// <summary>
	/// The doubling happens before the text is built, so SetTwoInOne must run first; with
	/// two_in_one set, a quantity of 5 shows as "10" at font size 50.
	/// </summary>
	public void SetQuantity (int quantity) {
		if(two_in_one)
		{
			quantity*=2;
		}
		GameObject num_label=transform.Find("quantity").gameObject;
		num_label.GetComponent<TextMesh>().text=quantity.ToString();
		if(quantity>=10)
		{
			num_label.GetComponent<TextMesh>().fontSize=50;
		}
		else
		{
			num_label.GetComponent<TextMesh>().fontSize=60;
		}
	}

	public void SetSale(string sale){
		// Any non-empty string counts as a sale, and a null argument does too, because null is not
		// equal to string.Empty.
		this.sale = sale!=string.Empty;
	}

	public void SetTwoInOne(bool two_in_one){
		this.two_in_one=two_in_one;
	}

	/// <summary>
	/// Reads the flags stored by SetSale and SetTwoInOne, so call it after both.
	/// </summary>
	public void SetSparks () {
		GameObject sparks=transform.Find("sparkles").gameObject;
		if(sale || two_in_one)
		{
			sparks.SetActive(true);
		}
		else
		{
			sparks.SetActive(false);
		}
	}

	public void SetSprite(Sprite sprite){
		GetComponent<SpriteRenderer>().sprite=sprite;
	}

	public void SetBackSprite(Sprite sprite)
	{
		background.sprite=sprite;
	}

	public void SetBestValue(bool value)
	{
		best_value=value;
	}

	public void SetDustScale()
	{
		transform.localScale=new Vector3(1,1,1);
		GameObject num_label=transform.Find("quantity").gameObject;
		GameObject circle =transform.Find("Circle").gameObject;
		num_label.transform.localScale=new Vector3(.7f,.7f,.7f);
		circle.transform.localScale=new Vector3(.3f,.3f,.3f);
		num_label.transform.localPosition=new Vector3(0,-.6f,-2);
		circle.transform.localPosition=new Vector3(0,-.7f,-1.5f);
	}

	/// <summary>
	/// The children are scaled up to offset the icon's halved scale: 0.5 × 1.4 = 0.7 and 0.5 × 0.6
	/// = 0.3, which are the sizes SetDustScale gives.
	/// </summary>
	public void SetMoneyScale()
	{
		transform.localScale=new Vector3(.5f,.5f,.5f);
		GameObject num_label=transform.Find("quantity").gameObject;
		GameObject circle =transform.Find("Circle").gameObject;
		num_label.transform.localScale=new Vector3(1.4f,1.4f,1.4f);
		circle.transform.localScale=new Vector3(.6f,.6f,.6f);
		num_label.transform.localPosition=new Vector3(0,-.6f,-2);
		circle.transform.localPosition=new Vector3(0,-.8f,-1.5f);
	}
}
