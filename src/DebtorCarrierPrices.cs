/*
 * Computes freight prices for a document. Base freight cost and sale are passed straight through
 * to DebtorCarrierPriceRow. The extra charge is summed from price rules: CalcFreightEkstraCharge
 * picks the rule sets, and processRules turns each rule into an amount using the document's
 * freight lines. A message is appended to a shared log list for each rule and each amount.
 */
using System.Collections.Generic;
using System.Linq;
using Navision;
using Navision.FreightPrices;

namespace FreightPrices
{
  public static class DebtorCarrierPrices
  {
    public static void CalcBaseFreightPrice(string documentNo, DocumentTypes documentType, out decimal freightPriceCost, out decimal freightPriceSale)
    {
      DebtorCarrierPriceRow.CalcBaseFreightPrice(documentNo, documentType, out freightPriceCost, out freightPriceSale);
    }

    /// <summary>
    /// Rules for this debtor and carrier are used when there are any; the carrier's fallback rules
    /// are used only when that set is empty. Rules returned for the debtor alone are then added on
    /// top in every case, so one document can be charged by two rule sets.
    /// </summary>
    public static decimal CalcFreightEkstraCharge(string debtorNo, string carrier, List<DocumentLine> docLines, out List<string> log)
    {
      log = new List<string>();
      var cost = 0.0M;

      var rules = DebtorCarrierPriceRow.GetRowsForDebtorAndCarrier(debtorNo, carrier);
      
      if (rules.Count > 0)
      {
        cost = processRules(rules, docLines, ref log);
      }
      else
      {
        rules = DebtorCarrierPriceRow.GetFallbackRowsForCarrier(carrier);
        if(rules.Count > 0)
          cost = processRules(rules, docLines, ref log);
      }

      // This runs after either branch above; an empty set leaves the cost unchanged.
      var allRules = DebtorCarrierPriceRow.GetRowsForDebtor(debtorNo);
      if (allRules.Count > 0)
      {
        cost += processRules(allRules, docLines, ref log);
      }

      return cost;
    }


    /// <summary>
    /// Adds up an amount for each rule in the order given, looking only at lines of type Freight; a
    /// rule type that has no case here adds nothing.
    /// </summary>
    private static decimal processRules(IEnumerable<DebtorCarrierPriceRow> rules, IEnumerable<DocumentLine> docLines, ref List<string> log)
    {
      var cost = 0.0M;
      var freightLines = docLines.Where(p => p.LineType == DocumentLine.LineTypes.Freight).ToList();
      foreach (var rule in rules)
      {
        log.Add("Processing rule: " + rule);
        switch (rule.ChargeType)
        {
          case DebtorCarrierPriceRow.ChargeTypes.PerItem:
            var tyresAndRims = new[] { 1, 2, 3, 4 };
            var hasTyresOrRims = freightLines.Any(p => tyresAndRims.Contains(p.StatisticsGroup));
            var anyAccessories = freightLines.Any(p => p.StatisticsGroup == 5);
            var mountCount = freightLines.Where(p=>p.StatisticsGroup==8).Sum(p=>p.Quantity);
            decimal itemCost;
            // When the freight lines include group 5 but none of groups 1 to 4, a flat amount of 1
            // is charged, ignoring rule.Price and all quantities.
            if (anyAccessories && !hasTyresOrRims)
            {
              itemCost = 1;
              log.Add(string.Format("Adding PerItem charge (accessory-order). Total {0:#0.00}. Itemcount n/a", itemCost));
              cost += itemCost;
              break;
            }

            // Quantities in groups 1 to 4 minus the group 8 quantity: group 1 qty 4 and group 8
            // qty 1 give 3, so at a price of 10 the charge is 30.
            var itemSum = freightLines.Where(p => tyresAndRims.Contains(p.StatisticsGroup)).Sum(p=>p.Quantity) - mountCount;
            
            itemCost = itemSum * rule.Price;
            log.Add(string.Format("Adding PerItem charge. Total {0:#0.00}. Itemcount {1:#0.##}, Mountcount: {2:#0.##}", itemCost, itemSum, mountCount));
            cost += itemCost;
            break;
          case DebtorCarrierPriceRow.ChargeTypes.PerShipment:
            log.Add(string.Format("Adding PerShipment charge. Total {0:#0.00}", rule.Price));
            cost += rule.Price;
            break;
          case DebtorCarrierPriceRow.ChargeTypes.PerRim:
            var rimStatGroups = new[] { 1, 2 };
            // The logged count is the number of matching lines, while the cost uses their summed
            // quantities.
            var lineCount = freightLines.Count(p => rimStatGroups.Contains(p.StatisticsGroup));
            var rimCost = freightLines.Where(p => rimStatGroups.Contains(p.StatisticsGroup)).Sum(p => p.Quantity) * rule.Price;
            log.Add(string.Format("Adding PerRim charge. Total {0:#0.00}. Rimcount {1}", rimCost, lineCount));
            cost += rimCost;
            break;
          case DebtorCarrierPriceRow.ChargeTypes.PerTyre:
            lineCount = freightLines.Count(p => p.StatisticsGroup == 4);
            var rowCost = freightLines.Where(p => p.StatisticsGroup == 4).Sum(p => p.Quantity) * rule.Price;
            log.Add(string.Format("Adding PerTyre charge. Total {0:#0.00}. TyreCount {1}", rowCost, lineCount));
            cost += rowCost;
            break;
          case DebtorCarrierPriceRow.ChargeTypes.PerAccessory:
            lineCount = freightLines.Count(p => p.StatisticsGroup == 5);
            rowCost = freightLines.Where(p => p.StatisticsGroup == 5).Sum(p => p.Quantity) * rule.Price;
            log.Add(string.Format("Adding PerAccessory charge. Total {0:#0.00}. Accessorycount {1}", rowCost, lineCount));
            cost += rowCost;
            break;
          case DebtorCarrierPriceRow.ChargeTypes.PerKilogram:
            // Weight covers every freight line whatever its group: lines of 2 kg × 3 and 5 kg × 1
            // give 11 kg.
            var weightSum = freightLines.Sum(p => p.WeightPerQty * p.Quantity);
            rowCost = weightSum * rule.Price;
            log.Add(string.Format("Adding PerKilogram charge. Total {0:#0.00}. SumKilogram {1}", rowCost, weightSum));
            cost += rowCost;
            break;
          case DebtorCarrierPriceRow.ChargeTypes.Na:
            // An Na rule throws and aborts the whole calculation, so no amount is returned for the
            // earlier rules either.
            throw new System.Exception("Cannot process rule with type 0/Na");
        }
      }
      return cost;
    }
  }
}
