/*
 * Sales order document; the constructor reorders its arguments into the base's documentNo,
 * debtorNo, carrier order.
 */
using Navision;

namespace FreightPrices
{
  public class SalesOrder : DocumentBase
  {
    public SalesOrder(string orderNo, string carrierCode, string debtorNo) 
      : base(orderNo, debtorNo, carrierCode, DocumentTypes.SalesOrder)
    {}
  }
}
