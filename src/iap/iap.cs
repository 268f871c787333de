namespace iap {
  public enum Result {
    Success,  // Success
    Fail,     // Fail
    Pending,  // Payment pending, product delivery not granted yet.
    // developer-set errors
    PreCheckFail,
    NoTransactionFound,
    // purchase check failure
    ClientSideError,
    VerificationError,
  }

  /// <summary>
  /// Reports why a purchase could not begin; OK means it may proceed.
  /// </summary>
  public enum Error {
    OK,
    NotInitialize,
    Purchasing,
    ProductNotAvailable,
    StoreNotAvailable,
  }

  public struct PurchaseRecord {
    public string productId;
    public int amount;
  };

  public delegate void PurchaseComplete(Result result, object product);
}
