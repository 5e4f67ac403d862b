/*
 * Builds display names for garment models, finds the model template that matches a set of names,
 * and resolves the manufacturer's production address. The template search takes a spreadsheet row,
 * an existing template or plain strings. All three routes lead to one overload that narrows the
 * database's templates one field at a time.
 */
namespace Alnotor.RFID.KIZ.WPF.Helpers
{
    using Alnotor.RFID.KIZ.DB;
    using Alnotor.RFID.KIZ.WPF.View.Import;
    using Alnotor.RFID.KIZ.WPF.ViewModel;
    using System;
    using System.Linq;
    using Alnotor.RFID.KIZ.WPF.Services;

    public class ModelsHelper
    {
        public const int LabelLengthLimit = 80;

        /// <summary>
        /// Метод генерации полного имени модели.
        /// </summary>
        /// <param name="model">Информация модели.</param>
        /// <returns>Полная информация о модели.</returns>
        public static string GetModelFullName(DressModel model)
        {
            // A null model gives an empty name instead of an exception.
            if (model == null) return "";
            var label = model.LabelName?.Name ?? "";
            var example = "/Бренд " + model.BrandName?.Name;
            var mainFur = model.MainFur?.Name;
            // When the label already contains "/Бренд " plus the brand name, the brand and
            // manufacturer are not repeated. For example, label "Шуба/Бренд X" with brand X and
            // fur "Норка" gives "Шуба/Бренд X, Норка". If the brand is null, any label containing
            // "/Бренд " takes this short form.
            return label.Contains(example) ? $"{label}, {mainFur}"
                                           : $"{label}, {mainFur}, Бренд: {model.BrandName?.Name}, Производитель: {model.Manufacturer?.Name}";
        }

        public static string GenerateLongName(CreateDressModelTemplateViewModel tDataModel)
        {
            // Delegates to the DB layer's generator with the view model's label, model name and
            // fur type. The remaining three arguments are passed as fixed values.
            return Alnotor.RFID.KIZ.DB.Helpers.ModelsHelper.GenerateLongName(tDataModel.LabelName, tDataModel.ModelName, tDataModel.FurType, null, null, false);
        }

        public static DressModelTemplate SearchDressModelTemplate(IDatabase database, SheetRow rowSheet)
        {
            return SearchDressModelTemplate(database, rowSheet.ModelName, rowSheet.BrandNameString, rowSheet.LabelName.Name, rowSheet.MainFurString);
        }

        public static DressModelTemplate SearchDressModelTemplate(IDatabase database, DressModelTemplate same)
        {
            // A null template or missing name parts are passed on as nulls.
            return SearchDressModelTemplate(database, same?.ModelName, same?.BrandName?.Name, same?.LabelName?.Name, same?.MainFur?.Name);
        }

        public static DressModelTemplate SearchDressModelTemplate(IDatabase database, string modelName, string brandName, string labelName, string mainFur)
        {
            // Stored values are trimmed and null is treated as empty, but the search arguments are
            // compared as given. Each stage returns null as soon as no candidates remain.
            var filteredDressModelTemplates = database.DressModelTemplates.Where(x => (x.ModelName ?? "").Trim().EqualsIgnoreCase(modelName));
            if (!filteredDressModelTemplates.Any()) return null;

            filteredDressModelTemplates = filteredDressModelTemplates.Where(x => (x.BrandName?.Name ?? "").Trim().EqualsIgnoreCase(brandName));
            if (!filteredDressModelTemplates.Any()) return null;

            filteredDressModelTemplates = filteredDressModelTemplates.Where(x => (x.LabelName?.Name ?? "").Trim().EqualsIgnoreCase(labelName));
            if (!filteredDressModelTemplates.Any()) return null;

            filteredDressModelTemplates = filteredDressModelTemplates.Where(x => (x.MainFur?.Name ?? "").Trim().EqualsIgnoreCase(mainFur));
            // If several templates match all four names, the first one the source yields is
            // returned.
            return filteredDressModelTemplates.FirstOrDefault();
        }

        /// <summary>
        /// Получение адреса фабрики производителя.
        /// </summary>
        /// <param name="model">Информация модели.</param>
        /// <returns>Адрес фабрики производства.</returns>
        public static string GetManufacturerAddress(IDatabase database, DressModel model)
        {
            try
            {
                if (model != null)
                {
                    var address = string.Empty;
                    // Models marked FromGism skip the template's registered address and go
                    // straight to the organization lookup.
                    if (!model.FromGism)
                    {
                        address = model.DressModelTemplate?.Manufacturer?.AddressRegistered;
                    }
                    if (String.IsNullOrEmpty(address) && database != null)
                    {
                        // проверим единственность существующего варианта
                        if (model.Manufacturer == null || String.IsNullOrEmpty(model.Manufacturer.Name)) return String.Empty;

                        // The organization's FullName must exactly equal the model's manufacturer
                        // name. An address is taken only when exactly one organization matches, so
                        // an ambiguous or absent match gives an empty string.
                        var ogranizations = database.Organizations.Where(o => o.FullName == model.Manufacturer.Name).ToList();
                        if (ogranizations.Count == 1)
                        {
                            address = ogranizations[0]?.Address;
                        }
                    }

                    return address == null ? String.Empty : address;
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged, and the method falls through to return an empty string.
                // The caller therefore never receives null or an exception.
                Log.Write("Ошибка получения адреса производства", ex);
            }

            return String.Empty;
        }
    }
}
