/*
 * Maps a declaration number string to a DB.NumberType by its Cyrillic prefix, with EAC as the
 * result when no prefix matches.
 */
using System;
using System.ComponentModel.Composition;

namespace Alnotor.RFID.KIZ.WPF.Services
{
    /// <summary>
    /// Сервис работы с декларациями
    /// </summary>
    public class DeclarationService
    {
        /// <summary>
        /// Определяем тип номера по соответствующему товарному номеру
        /// </summary>
        /// <param name="name">номер</param>
        static public DB.NumberType DetermineTypeAtName(string name)
        {
            // Null, empty or unmatched names keep this EAC value.
            DB.NumberType result = DB.NumberType.EAC;

            if (!string.IsNullOrEmpty(name))
            {
                // Each check upper-cases the name first, so "росс" also matches.
                if (name.ToUpperInvariant().StartsWith("РОСС")) result = DB.NumberType.RU;
                if (name.ToUpperInvariant().StartsWith("ТС")) result = DB.NumberType.TC;
                // The checks run in order and a later match overwrites an earlier one. "ТС №5"
                // first matches "ТС" and becomes TC, then becomes TCNo here.
                if (name.ToUpperInvariant().StartsWith("ТС №")) result = DB.NumberType.TCNo;
                if (name.ToUpperInvariant().StartsWith("№ ТС")) result = DB.NumberType.TCNo;
            }

            return result;
        }
    }
}
