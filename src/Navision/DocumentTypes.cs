namespace Navision
{
  /// <summary>
  /// Navision sales document types, stored as their numbers.
  /// </summary>
  public enum DocumentTypes
  {
    SalesOffer = 0,
    SalesOrder = 1
  }
}
