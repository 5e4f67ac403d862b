using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.IO;
using Alnotor.RFID.KIZ.Tests.Harness;
using Alnotor.RFID.KIZ.WPF;
using Alnotor.RFID.KIZ.WPF.DataModels;
using Ninject;
using Xunit;

namespace Alnotor.RFID.KIZ.Tests.Jobs
{
    /// <summary>
    /// Jobs 78-80: counterparties; their windows are WPF, the tests do what they do.
    /// </summary>
    public class CounterpartiesTests
    {
        /// <summary>
        /// The counterparty dialog (OrganizationViewModel.SaveExecute): a new one is added, an
        /// edited one changed, each stored in the database.
        /// </summary>
        [Fact]
        public void Job78_CounterpartyIsAddedAndEdited()
        {
            var kernel = new TestKernel();
            var added = new OrganizationDataModel { FullName = "ООО Северный мех", GLN = "4600000000022", INN = "7701000001", IsFavorite = true };
            added.ApplyChanges();
            kernel.Database.Organizations.Add(added.InnerObject);
            kernel.Database.SaveChanges();

            var edited = new OrganizationDataModel(kernel.Database.Organizations.Single()) { KPP = "770101001" };
            edited.ApplyChanges();
            kernel.Database.SaveChanges();

            Organization stored = null;
            kernel.Database.Do(c => stored = c.Organizations.Single(), false);
            Assert.Equal("ООО Северный мех", stored.FullName);
            Assert.Equal("770101001", stored.KPP);
            Assert.True(stored.Favorite);
        }

        /// <summary>
        /// Name, GLN and INN are required (the dialog's fields show the error); KPP is not.
        /// </summary>
        [Theory]
        [InlineData(null, "4600000000022", "7701000001", "FullName")]
        [InlineData("ООО Мех", "", "7701000001", "GLN")]
        [InlineData("ООО Мех", "4600000000022", null, "INN")]
        public void Job78_CounterpartyNeedsNameGlnAndInn(string name, string gln, string inn, string missing)
        {
            var organization = new OrganizationDataModel { FullName = name, GLN = gln, INN = inn };

            var errors = (System.ComponentModel.IDataErrorInfo)organization;
            Assert.NotEmpty(errors[missing]);
            Assert.Null(errors["KPP"]);
        }

        /// <summary>
        /// "Обновить из Маркировки" (OrganizationListViewModel.UpdateFromMarkingExecute): every
        /// participant of the system whose GLN is new is added; a known GLN stays as it is.
        /// </summary>
        [Fact]
        public void Job79_CounterpartiesAreUpdatedFromTheMarkingSystem()
        {
            using (var gism = new GismStand())
            {
                gism.Counterparty();
                gism.Post("participants", new XElement("participant", new XElement("gln", "4600000000039"), new XElement("name", "ИП Соболев")));
                var database = gism.Database;
                database.Organizations.Add(new Organization { GLN = "4600000000039", FullName = "Соболев (наш)" });
                database.SaveChanges();

                var known = database.Organizations.ToDictionary(x => x.GLN);
                var thumbprint = gism.Kernel.Settings.MarkingCertificateThumbprint;
                var found = gism.Kernel.Get<IMarkingWebInteractionService>().LoadAllApplicants(ref thumbprint, KIZApp.Instance.Log, p => { });
                var added = found.Where(x => !known.ContainsKey(x.GLN)).Select(ApplicantsFactory.Create).ToList();
                database.Do(c => c.Organizations.AddRange(added), true);
                database.SaveChanges();

                var northern = database.Organizations.Single(x => x.GLN == GismStand.OtherGln);
                Assert.Equal("ООО Северный мех", northern.FullName);
                Assert.Equal("7701000001", northern.INN);
                Assert.True(northern.IsFromExternalSource && northern.IsGISMMember);
                Assert.Equal("Соболев (наш)", database.Organizations.Single(x => x.GLN == "4600000000039").FullName);
            }
        }

        /// <summary>
        /// The counterparty box (OrganizationComboBox.GetHints): few local matches for three or
        /// more letters bring the system's participants; those already stored aren't offered twice.
        /// </summary>
        [Fact]
        public void Job80_OnlineHintsAddOnlyUnknownCounterparties()
        {
            using (var gism = new GismStand())
            {
                gism.Counterparty();
                gism.Post("participants", new XElement("participant", new XElement("gln", "4600000000039"), new XElement("name", "ООО Мех и кожа")));
                gism.Database.Organizations.Add(new Organization { GLN = GismStand.OtherGln, FullName = "Северный мех", INN = "7701000001" });
                gism.Database.SaveChanges();
                var all = gism.Database.Organizations.ToList();
                var text = "мех";

                var local = all.Where(x => x.GLN.ContainsIgnoreCase(text) || x.INN.ContainsIgnoreCase(text) || x.FullName.ContainsIgnoreCase(text)).ToList();
                var online = gism.Kernel.Get<IMarkingWebInteractionService>().GetApplicantsHint(text, KIZApp.Instance.Log)
                    .Select(ApplicantsFactory.Create).Except(all).ToList();

                Assert.Equal(new[] { GismStand.OtherGln }, local.Select(x => x.GLN));
                Assert.Equal(new[] { "4600000000039" }, online.Select(x => x.GLN));

                // With the system out of reach the box keeps its local matches only.
                gism.Kernel.Settings.MarkingServiceUrl = "http://127.0.0.1:1/gism/";
                Assert.Empty(gism.Kernel.Get<IMarkingWebInteractionService>().GetApplicantsHint(text, KIZApp.Instance.Log));
            }
        }
    }
}
