/*
 * Exposes read-only label fields for printing: GTIN, EPC and TID identifiers, price, model and
 * naming text, and country. It also covers brand, fur, colour, size, manufacturer data, a
 * declaration and KIZ.
 */
using System;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    public interface IPrintLabelData
    {
        string GTIN { get; }

        string EPC { get; }

        string TID { get; }

        decimal Price { get; }

        string ModelName { get; }

        string FullName { get; }

        string LabelName { get; }

        string Country { get; }

        string BrandName { get; }

        string MainFur { get; }

        string Color { get; }

        string Painted { get; }

        string Size { get; }

        string Manufacturer { get; }

        string ManufacturerAddress { get; }

        string Declaration { get; }

        /// <summary>
        /// Both date fields are nullable, so a template must cope with a missing declaration date
        /// or marking date.
        /// </summary>
        DateTime? DeclarationDate { get; }

        DateTime? MarkingDate { get; }

        string KIZ { get; }
    }
}
