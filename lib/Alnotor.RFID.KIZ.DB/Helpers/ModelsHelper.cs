using System.Linq;

namespace Alnotor.RFID.KIZ.DB.Helpers
{
    /// <summary>
    /// Builds the full names of models and templates.
    /// </summary>
    public static class ModelsHelper
    {
        /// <summary>
        /// Longest name that fits the label and the GS1 description.
        /// </summary>
        public const int LongNameLengthLimit = 80;

        /// <summary>
        /// "Шуба, 1234, Норка, Чёрный, 46, крашеный": the label name, model name, fur, colour and
        /// size that are given, and "крашеный" for a painted model, cut to 80 characters.
        /// </summary>
        public static string GenerateLongName(string labelName, string modelName, string furType, string colorName, string sizeName, bool painted)
        {
            var parts = new[] { labelName, modelName, furType, colorName, sizeName, painted ? "крашеный" : null }
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => x.Trim().TrimSpaces());
            var name = string.Join(", ", parts);
            return name.Length > LongNameLengthLimit ? name.Substring(0, LongNameLengthLimit).TrimEnd(' ', ',') : name;
        }

        public static string GenerateLongName(LabelName labelName, string modelName, FurType furType, string colorName, string sizeName, bool painted)
        {
            return GenerateLongName(labelName?.Name, modelName, furType?.Name, colorName, sizeName, painted);
        }

        /// <summary>
        /// Full name of a template: its label name, model name and fur.
        /// </summary>
        public static string GenerateLongName(DressModelTemplate template)
        {
            return GenerateLongName(template.LabelName?.Name, template.ModelName, GetFurType(template, false), null, null, false);
        }

        /// <summary>
        /// The template's main fur, by its GS1 name when one was chosen; with includeSecondFur also
        /// the second fur, joined with "+".
        /// </summary>
        public static string GetFurType(DressModelTemplate template, bool includeSecondFur)
        {
            if (template == null)
                return string.Empty;

            var main = string.IsNullOrWhiteSpace(template.MainFurAlias) ? template.MainFur?.Name : template.MainFurAlias;
            var secondFur = template.OtherFurs?.FirstOrDefault();
            if (!includeSecondFur || secondFur == null)
                return main ?? string.Empty;

            var second = string.IsNullOrWhiteSpace(template.SecondFurAlias) ? secondFur.Name : template.SecondFurAlias;
            return string.IsNullOrEmpty(main) ? second : main + "+" + second;
        }
    }
}
