/*
 * Sales offer document; the constructor reorders its arguments into the base's documentNo,
 * debtorNo, carrier order.
 */
using Navision;

namespace FreightPrices
{
  public class SalesOffer : DocumentBase
  {
    public SalesOffer(string orderNo, string carrierCode, string debtorNo)
      : base(orderNo, debtorNo, carrierCode, DocumentTypes.SalesOffer)
    {}
  }
}
