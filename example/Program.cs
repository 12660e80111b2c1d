/*
 * Prices one sales order or offer from the command line, calculating the base freight before the
 * extra charge, then prints the document's summary and its calculation log.
 */
using System;
using FreightPrices;

namespace FreightPricesExample
{
  /// <summary>
  /// Prices one document in the Navision database:
  /// example &lt;SalesOrder|SalesOffer&gt; &lt;documentNo&gt; &lt;carrier&gt; &lt;debtorNo&gt;
  /// </summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      if (args.Length != 4 || (args[0] != "SalesOrder" && args[0] != "SalesOffer"))
      {
        Console.Error.WriteLine("usage: example <SalesOrder|SalesOffer> <documentNo> <carrier> <debtorNo>");
        // Exit code 2 means bad usage; 0 means the document was priced and printed.
        return 2;
      }
      DocumentBase document;
      if (args[0] == "SalesOrder")
        document = new SalesOrder(args[1], args[2], args[3]);
      else
        document = new SalesOffer(args[1], args[2], args[3]);
      document.CalculateBaseFreight();
      document.CalculateExtraFreightCharge();
      Console.WriteLine(document);
      foreach (var line in document.CalculationLog)
        Console.WriteLine(line);
      return 0;
    }
  }
}
