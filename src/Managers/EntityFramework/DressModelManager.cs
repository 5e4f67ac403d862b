/*
 * Manages dress model records held by an IDatabase. It hides and restores models through a
 * soft-delete flag, finds a model that matches a template plus color, size and painted flag,
 * creates one when none matches, and overwrites a model's fields from an imported sheet row.
 * Lookups go through TryGetModel, which first narrows by model name and then applies Predicate and
 * IsSame for case-insensitive matching of directory items. Hide and restore save at once and then
 * refresh the filtered views. Creation only adds the new model to the set, and UpdateDressModel
 * does not save either.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Alnotor.Core.Tests;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.DB.HardTypes;
using Alnotor.RFID.KIZ.DB.Helpers;
using Alnotor.RFID.KIZ.WPF.Properties;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.View;
using Alnotor.RFID.KIZ.WPF.View.Import;

namespace Alnotor.RFID.KIZ.WPF.Managers.EntityFramework
{
    public class DressModelManager : IDressModelManager
    {
        /// <summary>
        /// Every query, save and view refresh in this class goes through this database object.
        /// </summary>
        private readonly IDatabase _database;

        public DressModelManager(IDatabase database)
        {
            _database = database;
        }

        public void RemoveDressModel(DressModel model)
        {
            model.ThatAgrumentNotNull(() => model);

            // This is a soft delete: the row stays in the database and is only flagged as hidden,
            // so RecoverDressModel can undo it by clearing the flag.
            model.IsHide = true;
            _database.SaveChanges();

            // The refresh comes after the save, so the filtered model and remains views pick up
            // the new IsHide value.
            RaiseDressModelListChange();
        }

        public void RecoverDressModel(DressModel model)
        {
            model.ThatAgrumentNotNull(() => model);

            model.IsHide = false;
            _database.SaveChanges();

            RaiseDressModelListChange();
        }

        /// <summary>
        /// This overload searches all models, including those that already hold a GTIN.
        /// </summary>
        public DressModel TryGetModel(DressModelTemplate template, Color color, Size size, bool painted)
        {
            return this.TryGetModel(template, color, size, painted, false);
        }

        public DressModel TryGetModel(DressModelTemplate template, Color color, Size size, bool painted, bool withoutGtin)
        {
            template.ThatAgrumentNotNull(() => template);
            color.ThatAgrumentNotNull(() => color);
            size.ThatAgrumentNotNull(() => size);

            IEnumerable<DressModel> models;
            // When withoutGtin is set, only models whose GTIN is null or empty can match. A model
            // that already has a GTIN is then never returned, so the get-or-create path builds a
            // new one instead.
            if (!withoutGtin)
                models = _database.DressModels;
            else
                models = _database.DressModels.Where(x => string.IsNullOrEmpty(x.GTIN));
            
            // The model name filter runs first. AsEnumerable then moves evaluation into memory, so
            // the C# Predicate runs on the remaining candidates. The first full match is returned,
            // or null if there is none.
            return models
                .Where(x => x.ModelName == template.ModelName)
                .AsEnumerable()
                .FirstOrDefault(
                    dressModel => Predicate(dressModel, template, color, size, painted));
        }

        public DressModel GetModelByGtin(string gtin)
        {
            // SingleOrDefault throws if more than one model shares the given GTIN.
            return _database.DressModels.SingleOrDefault(x => x.GTIN == gtin);
        }

        public DressModel GetModelByBrandAndFullName(BrandName brand, string fullName)
        {
            // Both names are trimmed, passed through TrimSpaces and compared ignoring case.
            // Ordering by !IsHide puts hidden models first (false sorts before true), so a hidden
            // match is preferred over a visible one.
            return _database.DressModels.Where(x => x.BrandName?.Name == brand.Name && x.FullName.Trim().TrimSpaces().EqualsIgnoreCase(fullName.Trim().TrimSpaces())).OrderBy(x => !x.IsHide).FirstOrDefault();
        }

        public bool HasModelWithSameName(string name)
        {
            // Null propagates on both sides, so a null name matches a model whose FullName is
            // null.
            return _database.DressModels.Any(x => x.FullName?.Trim().ToUpperInvariant().TrimSpaces() == name?.Trim().ToUpperInvariant().TrimSpaces());
        }

        public DressModel GetOrCreateModel(DressModelTemplate template, Color color, Size size, bool painted, out bool fCreated)
        {
            return GetnOrCreateModel(template, color, size, painted, out fCreated, false);
        }

        public DressModel GetWithoutGtinOrCreateModel(DressModelTemplate template, Color color, Size size, bool painted, out bool fCreated)
        {
            return GetnOrCreateModel(template, color, size, painted, out fCreated, true);
        }

        public DressModel GetnOrCreateModel(DressModelTemplate template, Color color, Size size, bool painted, out bool fCreated, bool withoutGtin)
        {
            template.ThatAgrumentNotNull(() => template);
            color.ThatAgrumentNotNull(() => color);
            size.ThatAgrumentNotNull(() => size);

            var model = this.TryGetModel(template, color, size, painted, withoutGtin);
            // The out flag is set before the lookup result is checked, so it reads false whenever
            // an existing model is found.
            fCreated = false;
            if (model == null)
            {
                // The new model is only added to the set here. Persisting it is left to a later
                // SaveChanges.
                model = new DressModel(template, color, size, painted);
                _database.DressModels.Add(model);
                fCreated = true;
            }

            return model;
        }

        private bool Predicate(DressModel source, DressModelTemplate template, Color color, Size size, bool painted)
        {
            source.ThatAgrumentNotNull(() => source);
            template.ThatAgrumentNotNull(() => template);
            
            // All seven checks must pass. For example, the same template, color and size with
            // painted true against a stored false gives no match.
            var result 
                    =  IsSame(source.BrandName        , template.BrandName)
                    && IsSame(source.ModelName        , template.ModelName)
                    && IsSame(source.LabelName        , template.LabelName)
                    && IsSame(source.MainFur          , template.MainFur)
                    && IsSame(source.Color            , color)
                    && IsSame(source.Size             , size)
                    && source.Painted == painted
                ;
            return result;
        }
        private bool IsSame(object obj1, object obj2)
        {
            // The GS1 check comes first, so for objects that implement both interfaces the GS1
            // code decides rather than the name. Mixed kinds fall through to object.Equals, under
            // which two nulls count as equal.
            if(obj1 is IDirectoryItemBaseGS1 && obj2 is IDirectoryItemBaseGS1)
                return string.Equals((obj1 as IDirectoryItemBaseGS1).GS1Value, (obj2 as IDirectoryItemBaseGS1).GS1Value, StringComparison.InvariantCultureIgnoreCase);
            else if(obj1 is IDirectoryItemBase && obj2 is IDirectoryItemBase)
                return string.Equals((obj1 as IDirectoryItemBase).Name, (obj2 as IDirectoryItemBase).Name, StringComparison.InvariantCultureIgnoreCase);
            else if(obj1 is string && obj2 is string)
                return string.Equals((obj1 as string), (obj2 as string), StringComparison.InvariantCultureIgnoreCase);
            else
                return Equals(obj1, obj2);
        }

        public void RaiseDressModelListChange()
        {
            _database.FilteredDressModels.Refresh();
            _database.FilteredRemains.Refresh();
        }

        public void UpdateDressModel(DressModel dressModel, SheetRow rowSheet)
        {
            var stopwatch = Stopwatch.StartNew();

            // Because of the null-conditional access and the != true test, a null Color and a name
            // that differs from the sheet string both lead to replacement with a FixedItem built
            // from the sheet value.
            if (dressModel.Color?.Name.EqualsNullOrEmpty(rowSheet.ColorString) != true)
                dressModel.Color = new FixedItem(rowSheet.Color);
            if (dressModel.Size?.Name.EqualsNullOrEmpty(rowSheet.SizeString) != true)
                dressModel.Size = new FixedItem(rowSheet.Size);
            if(dressModel.Painted != rowSheet.Painted)
                dressModel.Painted = rowSheet.Painted;

            // The GTIN is only overwritten when the sheet supplies one, so an empty cell keeps the
            // existing GTIN.
            if(rowSheet.GTIN_13.IsNotNullOrEmpty())
                if(dressModel.GTIN != rowSheet.GTIN_13)
                    dressModel.GTIN = rowSheet.GTIN_13;

            if (!dressModel.ModelName.EqualsNullOrEmpty(rowSheet.ModelName))
                dressModel.ModelName = rowSheet.ModelName;
            if (dressModel.LabelName?.Name.EqualsNullOrEmpty(rowSheet.LabelNameString) != true)
                dressModel.LabelName = new FixedItem(rowSheet.LabelName);
            // GS1-coded fields are compared on their GS1Value rather than their Name.
            if (dressModel.SleeveType?.GS1Value.EqualsNullOrEmpty(rowSheet.SleeveTypeString) != true)
                dressModel.SleeveType = new FixedItemGS1(rowSheet.SleeveType);
            if (dressModel.CollarType?.GS1Value.EqualsNullOrEmpty(rowSheet.CollarTypeString) != true)
                dressModel.CollarType = new FixedItemGS1(rowSheet.CollarType);
            if (dressModel.Country?.GS1Value.EqualsNullOrEmpty(rowSheet.CountryString) != true)
                dressModel.Country = new FixedItemGS1(rowSheet.Country);
            if (dressModel.Manufacturer?.Name.EqualsNullOrEmpty(rowSheet.ManufacturerString) != true)
                dressModel.Manufacturer = new FixedItem(rowSheet.Manufacturer);
            if (dressModel.BrandName?.Name.EqualsNullOrEmpty(rowSheet.BrandNameString) != true)
                dressModel.BrandName = new FixedItem(rowSheet.BrandName);
            if (dressModel.MainFur?.Name.EqualsNullOrEmpty(rowSheet.MainFurString) != true)
                dressModel.MainFur = new FixedItem(rowSheet.MainFur);
            // OtherFurs and Sex are replaced on every call. Other furs are rebuilt from their
            // names only.
            dressModel.OtherFurs = rowSheet.OtherFurs.Select(x => new FixedItem { Name = x.Name }).ToList();
            dressModel.Sex = rowSheet.Sex;
            if (dressModel.Declaration?.Name.EqualsNullOrEmpty(rowSheet.Declaration.Name) != true)
                dressModel.Declaration = new FixedItem(rowSheet.Declaration);
            dressModel.DeclarationDate = rowSheet.Declaration.DateOfIssue;
            // FullName gets the same trim and TrimSpaces treatment that the name lookups apply,
            // and a null name becomes an empty string.
            dressModel.FullName = (rowSheet.FullName ?? "").Trim().TrimSpaces();
            stopwatch.Stop();
        }
    }
}
