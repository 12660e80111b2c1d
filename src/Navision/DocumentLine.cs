/*
 * Loads every line of one sales document, keyed by document type and number together, so an order
 * and an offer with the same number get separate lines. Line types and statistics groups come back
 * as their stored numbers, and no filtering by line type happens here.
 */
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace Navision
{
  /// <summary>
  /// One line of a sales order or offer.
  /// </summary>
  public class DocumentLine
  {
    public enum LineTypes
    {
      Na = 0,
      Freight = 1
    }

    public LineTypes LineType { get; set; }
    public int StatisticsGroup { get; set; }
    public decimal Quantity { get; set; }
    public decimal WeightPerQty { get; set; }

    public static List<DocumentLine> GetLinesForDocument(DocumentTypes documentType, string documentNo)
    {
      var lines = new List<DocumentLine>();
      // There is no ORDER BY, so lines come back in whatever order SQLite returns them.
      NavisionDatabase.Read("SELECT LineType, StatisticsGroup, Quantity, WeightPerQty FROM DocumentLine WHERE DocumentType = $documentType AND DocumentNo = $documentNo",
        reader => lines.Add(new DocumentLine
        {
          LineType = (LineTypes)reader.GetInt32(0),
          StatisticsGroup = reader.GetInt32(1),
          Quantity = reader.GetDecimal(2),
          WeightPerQty = reader.GetDecimal(3)
        }),
        new SqliteParameter("$documentType", (int)documentType),
        new SqliteParameter("$documentNo", documentNo));
      return lines;
    }
  }
}
