/*
 * Holds one document's identity, its lines and the freight figures computed for it. The
 * constructor loads the lines once. CalculateBaseFreight and CalculateExtraFreightCharge can be
 * called independently; each stores its result, adds to CalculationLog and sets its flag. The
 * price properties are publicly settable, so the flags only record that a calculate method ran,
 * not that the current value came from it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Navision;
using Navision.FreightPrices;

namespace FreightPrices
{
  public abstract class DocumentBase
  {
    public string DocumentNo { get; private set; }

    public DocumentTypes DocumentType { get; private set; }

    public string DebtorNo { get; private set; }
    public string Carrier { get; private set; }
    public List<DocumentLine> DocumentLines { get; private set; }

    public bool BaseFreightPriceCalculated { get; private set; }
    public decimal FreightPriceSale { get; set; }
    public decimal FreightPriceCost { get; set; }

    public bool ExtraFreightChargeCalculated { get; private set; }
    public decimal FreightEkstraCharge { get; set; }

    public List<string> CalculationLog { get; private set; }

    protected DocumentBase(string documentNo, string debtorNo, string carrier, DocumentTypes documentType)
    {
      DocumentType = documentType;
      DocumentNo = documentNo;
      DebtorNo = debtorNo;
      Carrier = carrier;
      // Lines are fetched only here, and CalculateExtraFreightCharge uses this list.
      DocumentLines = DocumentLine.GetLinesForDocument(DocumentType, DocumentNo);
      CalculationLog = new List<string>();
    }

    /// <summary>
    /// Repeated calls overwrite cost and sale but keep appending to CalculationLog.
    /// </summary>
    public void CalculateBaseFreight()
    {
      decimal cost;
      decimal sale;
      DebtorCarrierPrices.CalcBaseFreightPrice(DocumentNo, DocumentType, out cost, out sale);
      FreightPriceCost = cost;
      FreightPriceSale = sale;
      CalculationLog.Add(string.Format("Calculated base freight for doc {0}/{1} to C:{2}, S:{3}", DocumentType, DocumentNo, cost, sale));
      BaseFreightPriceCalculated = true;
    }

    public void CalculateExtraFreightCharge()
    {
      List<string> log;
      FreightEkstraCharge = DebtorCarrierPrices.CalcFreightEkstraCharge(DebtorNo, Carrier, DocumentLines, out log);
      CalculationLog.AddRange(log);
      ExtraFreightChargeCalculated = true;
    }

    public override string ToString()
    {
      // The invariant culture keeps the decimal format fixed here, while the log entry in
      // CalculateBaseFreight uses the current culture.
      return string.Format(CultureInfo.InvariantCulture,"Doc:{0}/{1}. Deb:{2}, Carrier:{3}, Lines:{4}, Base calculated:{5} - S:{6:#0.00} C:{7:#0.00}, Extra calculated:{8} - {9:#0.00}", DocumentType, DocumentNo, DebtorNo, Carrier, DocumentLines.Count, BaseFreightPriceCalculated, FreightPriceSale, FreightPriceCost, ExtraFreightChargeCalculated, FreightEkstraCharge);
    }
  }
}
