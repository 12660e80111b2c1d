/*
 * Tests freight pricing against a real SQLite file per test. The constructor points NAVISION_DB at
 * a fresh temp file and creates the schema, each test seeds rows through execute, and Dispose
 * removes the file. The expected numbers are traced from the seeded lines, base prices and rules.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using FreightPrices;
using Microsoft.Data.Sqlite;
using Navision;
using Navision.FreightPrices;
using Xunit;

namespace FreightPricesTests
{
  /// <summary>
  /// Each test gets its own Navision database, built from src/Navision/Navision.sql and named
  /// through NAVISION_DB.
  /// </summary>
  public class FreightPricesTests : IDisposable
  {
    /// <summary>
    /// A new GUID per instance, and xUnit creates one instance per test, so tests never share a
    /// database file.
    /// </summary>
    private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

    public FreightPricesTests()
    {
      // Pins formatting so expected strings like 68.00 and 13.60 use a dot whatever the machine's
      // culture.
      CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
      // Must be set before any read, since NavisionDatabase.Read takes the file path from this
      // variable on every call.
      Environment.SetEnvironmentVariable("NAVISION_DB", file);
      execute(File.ReadAllText("Navision.sql"));
    }

    public void Dispose()
    {
      // Releases pooled SQLite connections that could still hold the file open, so the delete can
      // succeed.
      SqliteConnection.ClearAllPools();
      File.Delete(file);
    }

    [Fact]
    public void SalesOrder_PricesItsOwnLines()
    {
      seedDocuments();
      var order = new SalesOrder("1001", "GLS", "D1");
      order.CalculateBaseFreight();
      order.CalculateExtraFreightCharge();

      // Base cost is 4×10 + 2×2.5 = 45 and sale is 4×15 + 2×4 = 68; group 5 has no base price and
      // the non-freight line is left out. Lines:4 matches the four seeded order lines, and the
      // PerItem charge is 6 items × 2 = 12.
      Assert.Equal("Doc:SalesOrder/1001. Deb:D1, Carrier:GLS, Lines:4, Base calculated:True - S:68.00 C:45.00, Extra calculated:True - 12.00", order.ToString());
      Assert.Equal(new[] { "Calculated base freight for doc SalesOrder/1001 to C:45.0, S:68.0", "Processing rule: Deb:D1, Carrier:GLS, ChargeType:PerItem, Price:2.00", "Adding PerItem charge. Total 12.00. Itemcount 6, Mountcount: 0" }, order.CalculationLog);
    }

    [Fact]
    public void SalesOffer_PricesTheOffersLinesNotTheOrders()
    {
      seedDocuments();
      var offer = new SalesOffer("1001", "GLS", "D1");
      offer.CalculateBaseFreight();
      offer.CalculateExtraFreightCharge();

      // Only the offer's single line, group 1 quantity 3, is priced: 3×2.5 = 7.50 cost, 3×4 =
      // 12.00 sale, and 3 items × 2 = 6.00 extra.
      Assert.Equal("Doc:SalesOffer/1001. Deb:D1, Carrier:GLS, Lines:1, Base calculated:True - S:12.00 C:7.50, Extra calculated:True - 6.00", offer.ToString());
    }

    [Fact]
    public void CalcBaseFreightPrice_SumsFreightLinesWithABasePrice()
    {
      seedDocuments();
      decimal cost;
      decimal sale;
      DebtorCarrierPrices.CalcBaseFreightPrice("1001", DocumentTypes.SalesOrder, out cost, out sale);
      Assert.Equal(new[] { 45m, 68m }, new[] { cost, sale });

      // A document with no lines yields zero for both sums rather than failing.
      DebtorCarrierPrices.CalcBaseFreightPrice("9999", DocumentTypes.SalesOrder, out cost, out sale);
      Assert.Equal(new[] { 0m, 0m }, new[] { cost, sale });
    }

    [Fact]
    public void CalcFreightEkstraCharge_AddsDebtorWideRulesToTheDebtorsCarrierRules()
    {
      seedRules();
      List<string> log;
      var cost = DebtorCarrierPrices.CalcFreightEkstraCharge("D1", "GLS", new List<DocumentLine>(), out log);

      // The D1/GLS rule (10) plus D1's debtor-wide rule (5) give 15; the carrier-wide rule of 99
      // is not added.
      Assert.Equal(15m, cost);
      Assert.Equal(new[] { "Processing rule: Deb:D1, Carrier:GLS, ChargeType:PerShipment, Price:10.00", "Adding PerShipment charge. Total 10.00", "Processing rule: Deb:D1, Carrier:, ChargeType:PerShipment, Price:5.00", "Adding PerShipment charge. Total 5.00" }, log);
    }

    /// <summary>
    /// D2/GLS has no rules of its own and falls back to the carrier-wide 99. D1/DHL falls back to
    /// D1's debtor-wide 5. D2/DHL matches nothing, because the D3/DHL rule is for another debtor,
    /// so it gives 0.
    /// </summary>
    [Theory]
    [InlineData("D2", "GLS", 99)]
    [InlineData("D1", "DHL", 5)]
    [InlineData("D2", "DHL", 0)]
    public void CalcFreightEkstraCharge_FallsBackToCarrierOrDebtorWideRulesElseZero(string debtorNo, string carrier, decimal expected)
    {
      seedRules();
      List<string> log;
      Assert.Equal(expected, DebtorCarrierPrices.CalcFreightEkstraCharge(debtorNo, carrier, new List<DocumentLine>(), out log));
    }

    [Fact]
    public void PerItem_ChargesAccessoryOnlyOrdersFlatAndSubtractsGroup8()
    {
      rule("D1", "GLS", DebtorCarrierPriceRow.ChargeTypes.PerItem, 2);
      List<string> log;

      // A line with only group 5 at price 2 is expected to cost a flat 1, not 3 × 2.
      Assert.Equal(1m, DebtorCarrierPrices.CalcFreightEkstraCharge("D1", "GLS", new List<DocumentLine> { freight(5, 3) }, out log));
      // Four group-4 items less the one group-8 item leave 3, and 3 × 2 gives 6.
      Assert.Equal(6m, DebtorCarrierPrices.CalcFreightEkstraCharge("D1", "GLS", new List<DocumentLine> { freight(4, 4), freight(8, 1) }, out log));
    }

    [Fact]
    public void PerTyre_IgnoresNonFreightLines()
    {
      rule("D1", "GLS", DebtorCarrierPriceRow.ChargeTypes.PerTyre, 1.5m);
      var lines = new List<DocumentLine> { freight(4, 4), new DocumentLine { LineType = DocumentLine.LineTypes.Na, StatisticsGroup = 4, Quantity = 10 } };
      List<string> log;

      // Only the freight line's 4 tyres count, giving 4 × 1.5 = 6; the Na line's 10 is ignored.
      Assert.Equal(6m, DebtorCarrierPrices.CalcFreightEkstraCharge("D1", "GLS", lines, out log));
    }

    [Fact]
    public void PerKilogram_ChargesEachLinesWeightTimesItsQuantity()
    {
      rule("D1", "GLS", DebtorCarrierPriceRow.ChargeTypes.PerKilogram, 0.20m);
      var lines = new List<DocumentLine> { freight(4, 4, 9.5m), freight(4, 4, 7.25m), freight(5, 2, 0.5m) };
      List<string> log;

      // Weight is 4×9.5 + 4×7.25 + 2×0.5 = 68 kg, and 68 × 0.20 gives 13.60.
      Assert.Equal(13.60m, DebtorCarrierPrices.CalcFreightEkstraCharge("D1", "GLS", lines, out log));
      Assert.Equal("Adding PerKilogram charge. Total 13.60. SumKilogram 68.00", log[1]);
    }

    [Fact]
    public void NaRule_Throws()
    {
      rule("D1", "GLS", DebtorCarrierPriceRow.ChargeTypes.Na, 1);
      List<string> log;

      // Assert.Throws requires exactly Exception, not a derived type.
      Assert.Throws<Exception>(() => DebtorCarrierPrices.CalcFreightEkstraCharge("D1", "GLS", new List<DocumentLine>(), out log));
    }

    /// <summary>
    /// Order 1001 and offer 1001 with different lines; group 5 has no base price.
    /// </summary>
    private void seedDocuments()
    {
      line(DocumentTypes.SalesOrder, DocumentLine.LineTypes.Freight, 4, 4);
      line(DocumentTypes.SalesOrder, DocumentLine.LineTypes.Freight, 1, 2);
      line(DocumentTypes.SalesOrder, DocumentLine.LineTypes.Freight, 5, 2);
      line(DocumentTypes.SalesOrder, DocumentLine.LineTypes.Na, 4, 10);
      line(DocumentTypes.SalesOffer, DocumentLine.LineTypes.Freight, 1, 3);
      // Base prices exist only for group 4 (cost 10, sale 15) and group 1 (2.5, 4).
      execute("INSERT INTO BaseFreightPrice VALUES (4, 10, 15), (1, 2.5, 4)");
      rule("D1", "GLS", DebtorCarrierPriceRow.ChargeTypes.PerItem, 2);
    }

    private void seedRules()
    {
      rule("D1", "GLS", DebtorCarrierPriceRow.ChargeTypes.PerShipment, 10);
      // An empty debtor makes a carrier-wide rule, and an empty carrier makes a debtor-wide one.
      rule("", "GLS", DebtorCarrierPriceRow.ChargeTypes.PerShipment, 99);
      rule("D1", "", DebtorCarrierPriceRow.ChargeTypes.PerShipment, 5);
      rule("D3", "DHL", DebtorCarrierPriceRow.ChargeTypes.PerShipment, 7);
    }

    private void line(DocumentTypes documentType, DocumentLine.LineTypes lineType, int statisticsGroup, decimal quantity)
    {
      // Every seeded line uses document number 1001, and the document type keeps order lines and
      // offer lines apart.
      execute("INSERT INTO DocumentLine VALUES ($p0, '1001', $p1, $p2, $p3, 0)", (int)documentType, (int)lineType, statisticsGroup, quantity);
    }

    private void rule(string debtorNo, string carrier, DebtorCarrierPriceRow.ChargeTypes chargeType, decimal price)
    {
      execute("INSERT INTO DebtorCarrierPrice VALUES ($p0, $p1, $p2, $p3)", debtorNo, carrier, (int)chargeType, price);
    }

    private static DocumentLine freight(int statisticsGroup, decimal quantity, decimal weightPerQty = 0)
    {
      return new DocumentLine { LineType = DocumentLine.LineTypes.Freight, StatisticsGroup = statisticsGroup, Quantity = quantity, WeightPerQty = weightPerQty };
    }

    private void execute(string sql, params object[] values)
    {
      using (var connection = new SqliteConnection("Data Source=" + file))
      using (var command = connection.CreateCommand())
      {
        connection.Open();
        command.CommandText = sql;
        for (var i = 0; i < values.Length; i++)
          command.Parameters.AddWithValue("$p" + i, values[i]);
        command.ExecuteNonQuery();
      }
    }
  }
}
