/*
 * Reads extra freight charge rules and base freight prices from the Navision database. The three
 * public rule lookups all go through getRows, which matches DebtorNo and Carrier exactly, so an
 * empty string selects only rows stored with an empty value in that column. CalcBaseFreightPrice
 * joins a document's freight lines to their statistics group's base price.
 */
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace Navision.FreightPrices
{
  /// <summary>
  /// One extra freight charge rule for a debtor and carrier; an empty DebtorNo or Carrier means the
  /// rule is for no debtor or no carrier.
  /// </summary>
  public class DebtorCarrierPriceRow
  {
    public enum ChargeTypes
    {
      Na = 0,
      PerItem = 1,
      PerShipment = 2,
      PerRim = 3,
      PerTyre = 4,
      PerAccessory = 5,
      PerKilogram = 6
    }

    public string DebtorNo { get; set; }
    public string Carrier { get; set; }
    public ChargeTypes ChargeType { get; set; }
    public decimal Price { get; set; }

    /// <summary>
    /// Returns only rules naming both this debtor and this carrier; debtor-wide and carrier-wide
    /// rows are not included.
    /// </summary>
    public static List<DebtorCarrierPriceRow> GetRowsForDebtorAndCarrier(string debtorNo, string carrier)
    {
      return getRows(debtorNo, carrier);
    }

    public static List<DebtorCarrierPriceRow> GetFallbackRowsForCarrier(string carrier)
    {
      return getRows("", carrier);
    }

    public static List<DebtorCarrierPriceRow> GetRowsForDebtor(string debtorNo)
    {
      return getRows(debtorNo, "");
    }

    /// <summary>
    /// Sums each freight line's Quantity times its statistics group's base Cost and Sale; a group
    /// with no base price adds nothing.
    /// </summary>
    public static void CalcBaseFreightPrice(string documentNo, DocumentTypes documentType, out decimal freightPriceCost, out decimal freightPriceSale)
    {
      var cost = 0.0M;
      var sale = 0.0M;
      // The inner join drops lines whose statistics group has no BaseFreightPrice row, and the
      // line type filter keeps only freight lines. Example: quantity 4 in a group at Cost 10/Sale
      // 15 plus quantity 2 in a group at 2.5/4 gives cost 45 and sale 68. With no matching lines,
      // both stay 0.
      NavisionDatabase.Read("SELECT l.Quantity, b.Cost, b.Sale FROM DocumentLine l JOIN BaseFreightPrice b ON b.StatisticsGroup = l.StatisticsGroup WHERE l.DocumentType = $documentType AND l.DocumentNo = $documentNo AND l.LineType = $lineType",
        reader =>
        {
          cost += reader.GetDecimal(0) * reader.GetDecimal(1);
          sale += reader.GetDecimal(0) * reader.GetDecimal(2);
        },
        new SqliteParameter("$documentType", (int)documentType),
        new SqliteParameter("$documentNo", documentNo),
        new SqliteParameter("$lineType", (int)DocumentLine.LineTypes.Freight));
      freightPriceCost = cost;
      freightPriceSale = sale;
    }

    public override string ToString()
    {
      // Invariant culture with #0.00 prints a Price of 2 as 2.00 with a dot in any culture; an
      // empty Carrier prints as nothing after the colon.
      return string.Format(CultureInfo.InvariantCulture, "Deb:{0}, Carrier:{1}, ChargeType:{2}, Price:{3:#0.00}", DebtorNo, Carrier, ChargeType, Price);
    }

    private static List<DebtorCarrierPriceRow> getRows(string debtorNo, string carrier)
    {
      var rows = new List<DebtorCarrierPriceRow>();
      NavisionDatabase.Read("SELECT DebtorNo, Carrier, ChargeType, Price FROM DebtorCarrierPrice WHERE DebtorNo = $debtorNo AND Carrier = $carrier",
        reader => rows.Add(new DebtorCarrierPriceRow
        {
          DebtorNo = reader.GetString(0),
          Carrier = reader.GetString(1),
          ChargeType = (ChargeTypes)reader.GetInt32(2),
          Price = reader.GetDecimal(3)
        }),
        new SqliteParameter("$debtorNo", debtorNo),
        new SqliteParameter("$carrier", carrier));
      return rows;
    }
  }
}
