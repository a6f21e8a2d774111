/*
 * Draws a grid whose first column looks grouped: when a cell there equals the cell directly above
 * it, its text is blanked and the line between the two is dropped. Formatting and painting both
 * use the same neighbour check.
 */
using System.Windows.Forms;

namespace ExcelToOrders
{
  public  class GroupByGrid : DataGridView
    {
      protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs args)
      {
          base.OnCellFormatting(args);
          // Row 0 has no upper neighbour, so the check would index row -1; negative column indexes
          // are header cells.
          if (args.RowIndex < 1 || args.ColumnIndex < 0)
              return; 
          if (this.IsRepeatedCellValue(args.RowIndex, args.ColumnIndex))
          {
              args.Value = string.Empty; 
              args.FormattingApplied = true;
          }
      }

      private bool IsRepeatedCellValue(int rowIndex, int colIndex)
      {
          bool isRepeated = false;
          // only the first column is grouped
          if (colIndex > 0)
              return false;
        
          // a cell is repeated if it has the        
          // same value of the one upper to it
          DataGridViewCell currCell = this.Rows[rowIndex].Cells[colIndex];
          DataGridViewCell prevCell = this.Rows[rowIndex - 1].Cells[colIndex];
          // The same reference, including both values being null, counts as repeated; otherwise
          // the text is compared, so 5 and "5" match, but a null next to a value does not.
          if (currCell.Value == prevCell.Value || (currCell.Value != null && prevCell.Value != null && currCell.Value.ToString() == prevCell.Value.ToString()   ))
          {
              isRepeated = true;
          }
          return isRepeated;
      }

      protected override void OnCellPainting(DataGridViewCellPaintingEventArgs args)
      {
          base.OnCellPainting(args);
          // This is set before the early return, so every cell, headers included, loses its bottom
          // line and only the top border separates rows.
          args.AdvancedBorderStyle.Bottom = DataGridViewAdvancedCellBorderStyle.None; 
          // ignore column and row headers and first row
          if (args.RowIndex < 1 || args.ColumnIndex < 0) 
              return; 
          if (IsRepeatedCellValue(args.RowIndex, args.ColumnIndex))
          {
              args.AdvancedBorderStyle.Top = DataGridViewAdvancedCellBorderStyle.None; 
          }
          else
          {
              args.AdvancedBorderStyle.Top = this.AdvancedCellBorderStyle.Top;
          }
      }
    }
}
