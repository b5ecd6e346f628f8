/// <summary>
/// Purchase outcomes with explicit values; Purchased is zero, so it is the default.
/// </summary>
public enum InAppPurchaseState {
	Purchased = 0,
	Failed = 1,
	Deferred = 2,
	Restored = 3
}
