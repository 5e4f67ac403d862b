/*
 * Summarizes a group of sale positions as one row. Descriptive fields come from the first
 * position's KIZ and dress model, while Count, Sum and SumNds cover every position. A null group
 * is treated as empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Waf.Applications;

namespace Alnotor.RFID.KIZ.WPF.DataModels.Sales
{
    public class SummaryItemDataModel : DataModel
    {
        private readonly IEnumerable<Alnotor.RFID.KIZ.DB.Sales.SalePosition> _positions;
        public SummaryItemDataModel(IEnumerable<Alnotor.RFID.KIZ.DB.Sales.SalePosition> positions)
        {
            if (positions == null)
            {
                // An empty array lets every getter run without null checks; Count, Sum and SumNds
                // then return 0.
                positions = new Alnotor.RFID.KIZ.DB.Sales.SalePosition[0];
            }
            _positions = positions;
        }

        public string ModelName
        {
            get
            {
                // With no positions the text fields give an empty string, but a first position
                // whose KIZ chain is missing gives null.
                if (!_positions.Any())
                    return "";
                return _positions.First().Kiz?.Owner?.DressModel?.ModelName;
            }
        }
        public string FullName
        {
            get
            {
                if (!_positions.Any())
                    return "";
                return _positions.First().Kiz?.Owner?.DressModel?.FullName;
            }
        }
        public string GTIN
        {
            get
            {
                if (!_positions.Any())
                    return "";
                return _positions.First().Kiz?.Owner?.DressModel?.GTIN;
            }
        }
        public string Color
        {
            get
            {
                if (!_positions.Any())
                    return "";
                return _positions.First().Kiz?.Owner?.DressModel?.Color?.Name;
            }
        }
        public string Size
        {
            get
            {
                if (!_positions.Any())
                    return "";
                return _positions.First().Kiz?.Owner?.DressModel?.Size?.Name;
            }
        }
        public string Kiz
        {
            get
            {
                if (!_positions.Any())
                    return "";
                return _positions.First().Kiz?.SignNum;
            }
        }
        public bool Painted
        {
            get
            {
                if (!_positions.Any())
                    return false;
                // Painted falls back to false both for an empty group and for a missing value.
                return _positions.First().Kiz?.Owner?.DressModel?.Painted ?? false;
            }
        }
        public string LabelName
        {
            get
            {
                if (!_positions.Any())
                    return "";
                return _positions.First().Kiz?.Owner?.DressModel?.LabelName?.Name;
            }
        }
        public int Count
        {
            get
            {
                // Each getter enumerates _positions again, so a lazily evaluated sequence is
                // re-run on every read.
                return _positions.Count();
            }
        }
        public decimal Sum
        {
            get
            {
                // Adds the stored Price of each position, for example prices 100 and 250 give 350;
                // SumNds adds Nds the same way.
                return _positions.Sum(x => x.Price);
            }
        }
        public decimal SumNds
        {
            get
            {
                return _positions.Sum(x => x.Nds);
            }
        }
    }
}
