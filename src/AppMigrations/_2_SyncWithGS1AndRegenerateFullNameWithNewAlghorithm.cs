/*
 * Runs after the application has loaded. It backs up the database and asks the user to sync dress
 * models with the GS1 portal, starting the sync itself only when GLN and password are stored in
 * settings. It then regenerates label names for GTIN-less models whose name is empty, longer than
 * 80 characters, or shared with another such model of the same brand. Name-and-brand clashes that
 * remain across all models go into a CSV report. The user is warned and Explorer opens on that
 * report. Up does nothing.
 */
using Alnotor.Core;
using Alnotor.Core.Helpers;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.WPF.Services;
using Alnotor.RFID.KIZ.WPF.ViewModel;
using Alnotor.RFID.KIZ.WPF.ViewModel.Dialogs;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Waf.Applications.Services;

namespace Alnotor.RFID.KIZ.WPF.AppMigrations
{
    public class _2_SyncWithGS1AndRegenerateFullNameWithNewAlghorithm : IAppMigration
    {
        /// <summary>
        /// These services are resolved from the locator when the migration object is constructed,
        /// so the locator must already be set up by then.
        /// </summary>
        private IMessageService _messageService = ViewModelLocator.Instance.GetInstance<IMessageService>();
        private IDatabase _databaseService = ViewModelLocator.Instance.GetInstance<IDatabase>();
        private IGS1ExchangeService _GS1ExchangeService = ViewModelLocator.Instance.GetInstance<IGS1ExchangeService>();

        public void Up()
        {
        }

        public void UpAfterLoading()
        {
            // The backup is taken before the sync or the renaming changes any data.
            _databaseService.DoBackup();

            var userName = KIZSettings.Instance.GLN;
            var password = KIZSettings.Instance.GS1Password;

            // The sync starts only when both credentials are set; otherwise the user is asked to
            // run it by hand. The renaming below runs in both cases.
            if (userName.IsNotNullOrEmpty() && password.IsNotNullOrEmpty())
            {
                _messageService.ShowMessage("Для корректного продолжения работы с программой требуется осуществить синхронизацию моделей с порталом ГС1. " +
                    $"После нажатия клавиши OK будет запущен процесс синхронизации.");
                ViewModelLocator.Instance.GetInstance<ProcessGtinOnlineViewModel>().GetAllModelsFromGS1(userName, password, false, true);
            }
            else
            {
                _messageService.ShowMessage("Для корректного продолжения работы с программой требуется осуществить синхронизацию моделей с порталом ГС1. " +
                    "Пожалуйста, в настройках программы укажите пароль от ГС1 и запустите с рабочего стола программы операцию \"Получить все модели, для которых уже выписан GTIN\"");
            }

            ProcessCorrectFullNames();
        }

        private void ProcessCorrectFullNames()
        {
            // Only models that still lack a GTIN can be renamed; models that already have a GTIN
            // keep their names.
            var elements = _databaseService.DressModels.Where(x => String.IsNullOrEmpty(x.GTIN));
            var dressModelsWithIncorrectFullName = elements.Where(x => String.IsNullOrEmpty(x.FullName));
            var dressModelsWithMoreThan80Chars = elements.Where(x => x.FullName != null).Where(x => x.FullName.Length > 80);
            // Models are grouped by label name together with brand name, and every member of a
            // group of two or more is renamed, not only the extras. For example, three GTIN-less
            // models named Coat A under the same brand all get new names.
            var dressModelsWithSameName = elements.Where(x => x.FullName != null)
                                                  .GroupBy(x => Tuple.Create(x.FullName, x.BrandName?.Name))
                                                  .Where(g => g.Count() > 1)
                                                  .SelectMany(g => g);

            // Union drops models matched by more than one rule, so each model is regenerated once.
            foreach (var dressModel in dressModelsWithIncorrectFullName.Union(dressModelsWithMoreThan80Chars).Union(dressModelsWithSameName))
            {
                dressModel.FullName = dressModel.GenerateFullName();
            }

            _databaseService.SaveChanges();


            // This check runs over all models, including those with a GTIN, so it reports clashes
            // that the renaming left in place or never touched.
            var errors = _databaseService.DressModels.Where(x => x.FullName != null).GroupBy(x => Tuple.Create(x.FullName, x.BrandName?.Name)).Where(g => g.Count() > 1).SelectMany(g => g).OrderBy(x => x.FullName).ToList();

            if (errors.Any())
            {
                using (StringWriter sw = new StringWriter())
                {
                    sw.WriteLine("[Модель];[Бренд];[Основной мех];[Цвет];[Краш.];[GTIN];[Наименование на этикетке]");

                    // Starting from the first name means no separator row comes before the first
                    // group. For example, names A, A, B, B produce the rows A, A, an empty row, B,
                    // B.
                    var lastErrorText = errors[0].FullName;

                    foreach (var error in errors.OrderBy(x => x.FullName))
                    {
                        if (error.FullName != lastErrorText)
                        {
                            sw.WriteLine(";;;;;;");
                        }

                        sw.WriteLine("{0};{1};{2};{3};{4};{5};{6}", new object[] {
                            error.ModelName,
                            error.BrandName,
                            error.MainFur,
                            error.Color,
                            error.Painted ? "Да" : "Нет",
                            error.GTIN ?? "---",
                            error.FullName
                        });

                        lastErrorText = error.FullName;
                    }

                    // The timestamp in the file name keeps each run's report separate.
                    var filename = Path.Combine(KIZApp.Instance.PathToReports, "LabelErrors_" + DateTime.Now.ToString("dd.MM.yyyy HH.mm.ss") + ".csv");
                    File.WriteAllText(filename, sw.ToString(), Encoding.UTF8);

                    // The count is of models, not of groups: two groups of two give 4.
                    string message = $"Обнаружено {errors.Count()} изделий, для которых совпадает бренд и наименование на этикетке. " +
                        $"Для портала ГС1 такие изделия будут считаться как одно и на них не удастся выписать GTIN-ы. " +
                        $"Для этих изделий рекомендуем изменить наименования на этикетке, чтобы они были различными. " +
                        $"После нажатия на клавишу OK откроется папка с отчётом, в котором можно будет увидеть список этих изделий.";
                    _messageService.ShowWarning(message);
                    IOHelper.StartExplorerAndSelectFile(filename);
                }
            }
        }
    }
}
