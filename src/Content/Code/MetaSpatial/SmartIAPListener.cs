// The store's side of in-app purchases. The billing service is not part of the game: it lists no
// products and PurchaseManager hears every purchase answered unpaid.
public static class SmartIAPListener
{
	public static readonly string StoreName = "GooglePlay";
	public static readonly string UnpaidAnswer = "Billing service unavailable: not paid";
}
