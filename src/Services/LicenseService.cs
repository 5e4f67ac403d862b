/*
 * Works out whether the program and an optional RFID reader are licensed, reading license files
 * from the platform license directory. The constructor loads this state once. Refresh clears the
 * cached program and reader licenses, loads them again and raises Changed. The program license is
 * looked up by DeviceId, which is built from App.DEVICE_ID and the GLN; for the default profile it
 * falls back to the old-style id. Activate, RestoreLicense and InstallFile each obtain or copy a
 * license file and then call Refresh. Each read of RfidDeviceId opens the reader and sets
 * rfidDeviceIdOttained, and the reader-related properties depend on the last such read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Waf.Applications.Services;

using System.IO;
using System.Windows.Forms;

using Alnotor.RFID.KIZ.WPF;
using Alnotor.Infrastructure;
using Alnotor.Licensing;

using Alnotor.Core;
using Alnotor.RFID;

namespace Alnotor.RFID.KIZ.WPF.Services
{
   /// <summary>
   /// Exposes license state for the program and the RFID reader, the actions that fetch or install
   /// licenses, and a Changed event.
   /// </summary>
   public interface ILicenseService
   {
      /// <summary>
      /// Лицензия на основное приложение
      /// </summary>
      bool IsLicensed { get; }
      bool IsFullLicensed { get; }
      string FullId { get; }
      bool IsSomethingDemo { get; }

      bool IsReaderSetted { get; }

      LicensingInfo CurrentLicense { get; }
      bool CurrentSupportDateValid { get; }

      /// <summary>
      /// Просрочен ли срок поддержки для любой действующей лицензии
      /// Пусть пользователь не видит сообщений, что просрочен и купит новую
      /// </summary>
      bool HasValidSupportDate();

      string LastError { get; set; }
      bool IsDemo { get; }

      string DeviceId { get; }

      string DeviceIdOldStyle { get; }

      /// <summary>
      /// Лицензия на RFID считыватель
      /// </summary>
      bool IsRfidDeviceLicensed { get;  }
      string RfidDeviceId { get; }

      bool IsRfidDeviceDemo { get; }

      void Refresh();

      bool Activate(string activationCode);

      void RestoreLicense();

      void InstallFile();

      event EventHandler Changed;
   }

   internal class LicenseService: ILicenseService
   {
      /// <summary>
      /// Markers looked for in the license types the server returns for an activation code. Whether
      /// the chosen type ends with the program marker, or with the reader or upgrade marker,
      /// decides what gets activated.
      /// </summary>
      private const string MEX_KIZ_ID = "MEX-KIZ-A";
      private const string MEX_KIZ_RFID_ID = "MEX-KIZ-RFID";
      private const string MEX_KIZ_UPGRADE_ID = "MEX-KIZ-A-TO-RFID-UP";
      /// <summary>
      /// Product name passed to every license check and used to name written license files.
      /// </summary>
      private const string license_name = "Клеверенс: Шубный маркиратор";
      /// <summary>
      /// Line separator used inside multi-line user messages.
      /// </summary>
      private const string enter = "\r\n";

      private IRfidService _rfidService;
      private IMessageService _messageService;
      /// <summary>
      /// Cached by LoadCurrentInfo; each stays null when no matching license was found.
      /// </summary>
      private LicensingInfo currentProgramLic;
      private LicensingInfo currentReaderLic;
      /// <summary>
      /// Set as a side effect of every RfidDeviceId read. It is true only when the reader was found
      /// and returned a non-empty Id.
      /// </summary>
      private bool rfidDeviceIdOttained;
     
     public LicenseService(IRfidService rfidService, IMessageService messageService)
      {
         _rfidService = rfidService;
         _messageService = messageService;
         // Loading here makes the properties usable at once; when a reader is configured, this
         // also opens it.
         LoadCurrentInfo();
      }
     
     public void Refresh()
      {
         // Both caches are cleared first because LoadCurrentInfo assigns them only when it finds a
         // license, so a removed license would otherwise stay cached.
         currentProgramLic = null;
         currentReaderLic = null;
         LoadCurrentInfo();
         if (Changed != null)
            Changed(this, EventArgs.Empty);
      }

      /// <summary>
      /// Лицензия на основное приложение
      /// </summary>
      public LicensingInfo CurrentLicense { get { return currentProgramLic; } }
      public bool IsLicensed
      {
         get
         {
            // A program license counts only if its support date also covers this build.
            return currentProgramLic != null && CurrentSupportDateValid;
         }
      }

      public bool CurrentSupportDateValid
      {
         get
         {
            if (CurrentLicense == null)
               return false;
            if (!CurrentLicense.SupportUntilDate.HasValue)
               return true;
            // Support is judged against the assembly's creation time, not the current time. For
            // example, a build created a month before SupportUntilDate stays licensed after that
            // date has passed. A null creation time makes the lifted comparison false.
            var asmCreateTime = LicenseManager.GetAssemblyCreateTime();
            return asmCreateTime < CurrentLicense.SupportUntilDate;
         }
      }

      public string LastError { get; set; }
      
      /// <summary>
      /// Expired support therefore also counts as demo.
      /// </summary>
      public bool IsDemo { get { return !IsLicensed; } }

      public string DeviceId
      {
         get
         {
            // Without a GLN, a non-empty error text is returned in place of an id.
            if (string.IsNullOrEmpty(KIZSettings.Instance.GLN))
               return "ОШИБКА! Не задан GLN юридического лица!";
            // The GLN is appended after a hyphen, so one computer gets a different id for each
            // legal entity.
            return (Alnotor.RFID.KIZ.WPF.App.DEVICE_ID + "-" + KIZSettings.Instance.GLN);
         }
      }

      /// <summary>
      /// Старый вариант определения Id вычислительного устройства.
      /// Нужно для проверки старых лицензий.
      /// </summary>
      public string DeviceIdOldStyle
      {
         get { return Alnotor.RFID.KIZ.WPF.App.DEVICE_ID; }
      }

      /// <summary>
      /// Ids refused by LoadCurrentInfo, checked against both DeviceId and DeviceIdOldStyle in
      /// upper case. The literal is split on CR and LF with empty entries dropped, so each line is
      /// one entry.
      /// </summary>
      private static string[] bannedIds = @"KIZ-8D0FBF8242CED03641BC28486F8953CC
KIZ-5282EB29CB9A2E98F4DFFEFC0F15166C
KIZ-6D3ECB5FB5841A798D163B945FCBBDDC
KIZ-FA790B56CECB0390DD0B51AF12BB7AE5-4607065002220
KIZ-16526782A357D2A6C73D0B3E84BE2F7D-4610020179998
KIZ-A5B6374D4132D061BA708461612A338C
KIZ-D5951D385A2D7A1022024570B7584A24
KIZ-C30BB6C7192E2B137589DE09B6F5CDE8
KIZ-589CD3109CF9E27A7479FDB8014AB5C8
KIZ-3557FBBC7376C33FE9ACC746CF9A4D52-4620022909998
KIZ-1159DAA9E4D61C246C19BDA26643AFC1
KIZ-1FC93F1DA067EC10ED88FA99E00CEA6F-4650078209995
KIZ-CC96C287DEE5C22BD9E23DA6FC4943B6-4660030389993
KIZ-5150BB1BECB04BFDDAA724274E43A8F0-4670022269998
KIZ-8F6687DC98BA5081FBE843D488B898C7
KIZ-A93538F453B5B4E51486B70DA409133B-4660027759990
KIZ-B10F183A1DE7D7E765DA1378C7B5AA82-4650073609998
KIZ-5F7B2E9A6522FC08B25BFB8E2A6CB43D-4670022059995
KIZ-D79057FE4939A400ABF67D003BBB9357-4670023909992
KIZ-3F2381DC04E2ACCAF899C2599D25D732-4610026469994
KIZ-5150BB1BECB04BFDDAA724274E43A8F0-4670022269998
KIZ-8F6687DC98BA5081FBE843D488B898C7
KIZ-3E414382536A4937B133C7DD98158FC6-4670022529993
KIZ-840299A64337A79A35FDDAAC70FAD57F-4650073909999
KIZ-09E2B918D17E0A2191B08521A18E92E2
KIZ-3B89940DE372ED6A7A6B3BD7AEAF5A78-4650084109999
KIZ-9ABAA87E3B3ACB2E975F9843B3B495FE-4650097449990
KIZ-CAA9A0A9817115098830E9DE66EFC227-4630025189990
KIZ-21315C2365736FA46DAB65BD3A11078A-4610024029992
KIZ-F2A5CCAEA7E012B7F2D5579D1288EF78-4660000006592
KIZ-B7CE7375BDD088B948A72801653ABD01-4630021349992
KIZ-0C00CF5783D96EC518691B24521A3A94
KIZ-283FAC6FBFFB997773293A405124E765-4620022909998
KIZ-DA0ABAD6027167C03238AD14A4636194-4680037719999
KIZ-9D87D615FF0946349C0A1E83C03B7C5C-4660025359994
KIZ-4894538AAA31205CB7275A77D5E33FFA-4660029639993
KIZ-3FBACCE3191DF1A07DFAE03A5E6E7E38-4640025259999
KIZ-3DFB2A2329D59FE121DFC44C6DBCD4C9-4650075729991
KIZ-F3C392E1611C09BCD2BFBE5A73979611-4660027179996
KIZ-7A44CAE5E5B234B6D8DA78E5B938F961-4630028569997
KIZ-D0C5F171DD944C9A94171FE9341C35D6-4620027439995
KIZ-B39D8A965B2D030B5A14062B5FFB7900-4640024449995
KIZ-91BE3DA65F450893FBBB3B2A9C8F6F4C-4630027559999
KIZ-42D567A683C73A4C08A8BF7582FCC6B6-4650099959992
KIZ-42D567A683C73A4C08A8BF7582FCC6B6-4650100019998
KIZ-01481CE863B313DB1E85CBDB7E4C1C74-4610025639992
KIZ-7B8966AB351B98EC5F6ED73ECB74339D-3253015178430
KIZ-11BEAC4F103D8BB5F6C5CB7BA253EBBA-4650085889999
KIZ-21315C2365736FA46DAB65BD3A11078A-4610024029992
KIZ-EA39C6E0F3960A672916EFA3BD01FC96-4660027859997
KIZ-DC81124E3EAFBC4725C2A0D4D6E11CA3-4660022659998
KIZ-95F757213DCA8E2422C6DDB1EFDFA990-4660039629991
KIZ-4C85DAA59514AA1D264A2CF00CC1D40E-4660024539991
KIZ-1432416E7FA9D4441D86C0F4458A7D43-4640026689993
KIZ-24B70BCC4D4B59D31ECE8F58BFE7147F-4640024449995
KIZ-4053D32A0728C035D0D47231ACC4F362-4650085519995
KIZ-20F4406C20ED1B4BF454111C695F9FB3-4660027349993
KIZ-20F4406C20ED1B4BF454111C695F9FB3-4650088019997
KIZ-20F4406C20ED1B4BF454111C695F9FB3-4680039599995
KIZ-2040256132F599A12DAA2147CB86F988-4610028519994
KIZ-34C91717AC49147120D91DA641D953BC-46400244499995
KIZ-AE31868E3D0B8C61BD707565C5FF5721-4630022299999
KIZ-C620E0FD9A89DCDF7CF7D69AF06BE6A4-4630027349996
KIZ-41D4DA09E629DC5595ACFA28F7FD6670-4650091389995
KIZ-6C1538E6DCC5FDD47ABA6B2F393704C2-4660021629992
KIZ-6C1538E6DCC5FDD47ABA6B2F393704C2-4640028179997
KIZ-331948BD77525C9D70066C0C471C3254-5446085443460
KIZ-2AC29D502BEAFDA953B82944F6F87842-4660021769995
KIZ-C247E5D03A379AB95D93F779974ABFE8-4660043009994
KIZ-C247E5D03A379AB95D93F779974ABFE8-4650084029990
KIZ-974F6571A3725D64FBB1C14E2263D7D0-4650079269998
KIZ-7A3821A8942637EFF41194E8A6FE952B-4610028519994
KIZ-DFDCA0D0DEF2853A6F47CD9D8C370A9F-4650073929997
KIZ-037B000E21766D496CD42395CD44C6F3-4610024029992
KIZ-5321ECAC5A0C98814EC8936EFC391A0A-4630032529994
KIZ-EEF2A38EB58DE4CD9DF9A71B802A7E8F-4650076689997
KIZ-AAC0FF90992DE85B1EF6F39FC0D8CC02-4680039269997
KIZ-6C4476EBC4A26C109756E6CD61DE15EB-4660041519990
KIZ-D47956F403EE72C8BA7E9871AFCCA4E4-4650093099991
KIZ-5FDDC17038789175C340CB7EE6C23B99-5446085443460
KIZ-FAF3CB14FE31D08B73805872324C60EC-4660025779990
KIZ-E3F632D5189E99C832648C4B93AAAEDC-4650074659992
KIZ-F28EFB31837A99530B88E933F444540E-4620019389994
KIZ-DB065372B86179704C7ED17247E40EE7-4620032739998
KIZ-1D21CEEB23D8E82CC75D25B786B65878-4630027379993
KIZ-BB9748B9054E345382D9EC05E2792457-4640024449995
KIZ-FA20E0BDE3111FAC43E73E927669C33A-4660025399990
KIZ-D90BD089DA76ABE4DA80E967C51EB463-4650075559994
KIZ-ED579B0D6A42B4AB8A99ACFDFAEBA353-4630022569993
KIZ-ED579B0D6A42B4AB8A99ACFDFAEBA353-4630022579992
KIZ-37075528BDE22F815E49B1FC74D5EABA-4650091389995
KIZ-2DD7FFB79C0083B4C5222A34CF691512-4650091389995
KIZ-E66656361902B241D7139DC0A202FCC9-4670000005495
KIZ-5E22C45955293EE7CF882F89449F78D0-4650075389997
KIZ-09D7E8F0FF54CEAE054D18E4B3D825B6-4660021769995
KIZ-E281330E333432E0BB42FB7C0B54DC8B-4660024329998
KIZ-5B6E47EF8C38C8460BC781972D6AE57F-4610029389992
KIZ-7417F7056E3E8A0BBCE6433B55F1BD6D-4630027379993
KIZ-58647A020D454F2F7C993F2B72184E70-4610029389992
KIZ-2A3997C3EAD74540019F2363BDE17837-4670030829993
KIZ-7F50775C337BABA22D68FB60EFBC41D0-4670020209996
KIZ-48CE15B29FC26AB9D94EA80F868FA5F6-4670030969996
KIZ-4040830294D40554021D00AD93EAB8AB-4610046209990
KIZ-480636FA391680BC9844BCE7D8E0DE4E-4650002819993
KIZ-EDE4E4F7DEA07F042DD1DCA0DEDC0F65-4650092219994
KIZ-2F03D4C82B4514A718E999BE7106799E-4660024209993
KIZ-CA6C9D979B22AAD29C164E49D2DFA6BB-4650073929997
KIZ-B3F998F415C729060B1B95A23C16AD66-4660022999995
KIZ-2F07CAC36A5BED5FB2CB556C03CD8EFF-4620022349992
KIZ-21FB032E951F7B308E383C0265DADA7C-4650083179993
KIZ-B76A7B3432774F75E61786BE8B4F6E60-4610043739995
KIZ-6123EE62AF2E2AF94F0AEDCFC03F8B34-4680024239998
KIZ-2E9C87ECD9CB7FC29D7612D5AF6E94F0-4620022349992
KIZ-2E546E0FC57156C231DBB5448C98EB80-4650085239992
KIZ-F95352983195BCEC547ABC6B1C221FEE-4670019599992
KIZ-F7124EE5DB0F11C8C6E30626F71E62A5-4630021869995
KIZ-4D8DB6915E0C4EF12959EB645FD78ACC-4650073599992
KIZ-DDA06DCAAF645A77EF7C6A865E151A7D-4680046909992
KIZ-E61CCB6FC38180D0D1B434B9E8DDD42E-4610032139997
KIZ-84FE0415A0F65D722BC5AA56ED6E2932-4650088589995
KIZ-84FE0415A0F65D722BC5AA56ED6E2932-4660054559990
KIZ-2B2BA617E7F8EBAAC6639EE127BD4ECF-4620032849994
KIZ-EDB1ABA125422785C0119BA7382FF568-4660036989999
KIZ-5009E290AC514AE4B4E3E87D2C5A09D7-4650000001895
KIZ-5009E290AC514AE4B4E3E87D2C5A09D7-4650100679994
KIZ-5009E290AC514AE4B4E3E87D2C5A09D7-4650104699998
KIZ-5009E290AC514AE4B4E3E87D2C5A09D7-4650087009999
KIZ-37E0991FEF2C650BC59AB271B0FB3863-4650071809994
KIZ-3C612263FE5E661588113284172B5725-4620027319990
KIZ-F6E4855CF343889AF2C77EA68863B126-4650095389991
KIZ-79575045F9797C362E86EA653F416ECE-4630020539998
KIZ-56802E4768FE3623F5C8324BB368C9D2-4630026429996
KIZ-41D0C30D14650A3FE8E8F5F4063F4FC1-4670022389993
KIZ-572D1BB4CB6A231AD340C27E67DFD991-4680024239998
KIZ-0B5E70DB842F02E277093A3AF3A88082-4650097289992
KIZ-53B968DE5F6EB785C04ECB848BADF694-4630028489998
KIZ-6D10591D859F1243CE32C821052E30A1-4650082099995
KIZ-7E3B437CDFF1FA74E1B2A9EE3D72DE61-4680046909992
KIZ-6D7741C0B09EF644DB31377BA513EA52-4650079579998
KIZ-2040256132F599A12DAA2147CB86F988-4650000004490
KIZ-E3C9F68A3710A0AEC37825E622F5C6EE-4630025659998
KIZ-0E6E5070012D8607E2E50969FB33E610-4630019999994
KIZ-21E05D2461997B0C5324A5AE5D06EEFF-4670027319995
KIZ-002BB1EBBA7C60785DDC096B14437994-4670021109998
KIZ-BD0C2EE50608C893F70F8943F5E732AC-4620019229993
KIZ-2309A1CEE0BD50909086160096BF42F2-4620034899997
KIZ-2A8D14117A9B0EEFC890AAACE9444C6B-4660026499996
KIZ-6AF49F6A72B61AAFF0E0F77F35FE2E13-4620026979997
".Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

      /// <summary>
      /// ИД для лицензии "с точностью до считывателя"
      /// </summary>
      public string FullId
      {
         get
         {
            // RfidDeviceId is read first because that read sets rfidDeviceIdOttained, which the
            // next check tests.
            var rfid = RfidDeviceId;
            if (IsReaderSetted && !rfidDeviceIdOttained)
               return "Ошибка получения полного идентификатора рабочего места. Не подключен RFID считыватель.";
            var r = DeviceId;
            // The reader id is appended only when a reader is configured. For example, DeviceId D
            // and reader R give "D;R", the same form Activate sends for reader licenses.
            if (IsReaderSetted)
               r += ";" + rfid;
            return r;
         }
      }

      /// <summary>
      /// True only when neither the program nor the reader is in demo.
      /// </summary>
      public bool IsFullLicensed { get { return !IsSomethingDemo; } }
      
      /// <summary>
      /// IsRfidDeviceDemo is false while no reader is configured or read, so only the program state
      /// counts then.
      /// </summary>
      public bool IsSomethingDemo { get { return IsDemo || IsRfidDeviceDemo; } }

      /// <summary>
      /// Checks the GLN and the code, asks the license server which license types the code carries,
      /// and requests a license for the matching id. The license is written to the platform license
      /// directory, then everything is reloaded. Validation failures, a declined question and
      /// exceptions all return false after a message.
      /// </summary>
      public bool Activate(string activationCode)
      {
         if (string.IsNullOrEmpty(KIZSettings.Instance.GLN))
         {
            _messageService.ShowError("В настройках не задан GLN юридического лица, на которое происходит активация!");
            return false;
         }

         if (string.IsNullOrEmpty(activationCode))
         {
            _messageService.ShowError("Введите код активации!");
            return false;
         }

         var srv = new LicenseServer();

         try
         {
            var sss = srv.GetLictypes(activationCode);
            if (sss == null || sss.Length == 0)
            {
               _messageService.ShowError("Неверный код активации!");
               return false;
            }

            // Contains(MEX_KIZ_ID) also matches the upgrade type, because MEX_KIZ_UPGRADE_ID
            // contains it; the branch below is chosen by EndsWith.
            var needPart = sss.FirstOrDefault(x => x.Contains(MEX_KIZ_ID) || x.Contains(MEX_KIZ_RFID_ID));
            if (string.IsNullOrEmpty(needPart))
            {
               // Shows the first returned type so the user can see which application the code
               // belongs to.
               _messageService.ShowError(string.Format("Код активации от другого приложения - '{0}'!", sss[0]));
               return false;
            }

            if (needPart.EndsWith(MEX_KIZ_ID))
            {
               // A program-only code on a machine with a configured reader needs confirmation,
               // because the reader stays unlicensed.
               if (IsReaderSetted)
               {
                  if (!_messageService.ShowYesNoQuestion("Вы подключали к программе RFID считыватель!" + enter
                         + "Ваш код активации распространяется только на саму программу, RFID считыватель останется нелицензированным!" + enter
                         + " Продолжить активацию?"))
                     return false;
               }

               // Requested for DeviceId alone. The file name comes from DeviceId and the product
               // name, and StreamWriter overwrites any file with that name.
               var license = srv.GetLicense(DeviceId, activationCode);
               if (!string.IsNullOrEmpty(license))
               {
                  var fname = LicenseServer.GetNameForLicense(DeviceId, license_name);
                  fname = Path.Combine(FolderInfo.GetPlatformLicenseDir(), fname);
                  using (var f = new StreamWriter(fname))
                     f.Write(license);

                  _messageService.ShowMessage("Успешно активировано!");
               }
            }
            else if (needPart.EndsWith(MEX_KIZ_RFID_ID) || needPart.EndsWith(MEX_KIZ_UPGRADE_ID))
            {
               // The flag reflects the last RfidDeviceId read, done in LoadCurrentInfo or in a
               // later property read.
               if (!rfidDeviceIdOttained)
               {
                  _messageService.ShowError(string.Format("Код RFID считывателя не получен!"
                     + enter + "Этот вид лицензии активируется одновременно на считыватель и саму программу."
                     + enter + "Подключите считыватель и повторите попытку!", sss[0]));
                  return false;
               }

               // Uses the same "DeviceId;reader id" form as FullId; reading RfidDeviceId here
               // opens the reader again.
               var codeActivation = string.Format("{0};{1}", DeviceId, RfidDeviceId);
               var license =  srv.GetLicense(codeActivation, activationCode);
               if (!string.IsNullOrEmpty(license))
               {
                  // The file name depends only on DeviceId, so this file replaces a program-only
                  // license file with the same name.
                  var fname = LicenseServer.GetNameForLicense(DeviceId, license_name);
                  fname = Path.Combine(FolderInfo.GetPlatformLicenseDir(), fname);
                  using (var f = new StreamWriter(fname))
                     f.Write(license);

                  _messageService.ShowMessage("Успешно активировано!");
               }
            }
         }
         catch (Exception ex)
         {
            // Server or file errors reach the user only as their message text.
            _messageService.ShowError(string.Format("Активация не удалась!" + enter + "{0}", ex.Message));
            return false;
         }

         // Reloads so the new file takes effect, and raises Changed.
         Refresh();

         return true;
      }

      public bool IsReaderSetted
      {
         // Only checks that a reader URL is set in the settings; no connection is attempted.
         get { return !string.IsNullOrEmpty(KIZSettings.Instance.RfidReaderUrl); }
      }
      public event EventHandler Changed;

      /// <summary>
      /// Each read opens the reader through the RFID service, takes its trimmed Id and closes the
      /// reader in finally. A failure to close is logged, not thrown. Any outcome other than a
      /// non-empty id returns an explanatory text in place of an id.
      /// </summary>
      public string RfidDeviceId
      {
         get
         {
            if (!IsReaderSetted)
               return "Подключение к считывателю не настроено";

            // Reset before every attempt so an earlier success does not outlive a failed read.
            rfidDeviceIdOttained = false;
            var reader = _rfidService.GetReader(silent: true);
            if (reader == null)
               return "Считыватель не найден";
            try
            {
               var rSn = reader.Id;
               rSn = rSn.Trim();
               if (string.IsNullOrEmpty(rSn))
                  return "Код считывателя пустой или не получен";

               rfidDeviceIdOttained = true;
               return rSn;
            }
            finally
            {
               try
               {
                  _rfidService.CloseReader();
               }
               catch (Exception ex)
               {
                  Log.Write("Проверка лицензии. Ошибка при работе с ридером.", ex);
               }
            }
         }
      }

      public bool IsRfidDeviceLicensed
      {
         get
         {
            // Both reader properties return false until a read succeeds, so an unread reader is
            // neither licensed nor demo.
            if (!IsReaderSetted || !rfidDeviceIdOttained)
               return false;
            return currentReaderLic != null;
         }
      }

      public bool IsRfidDeviceDemo
      {
         get
         {
            if (!IsReaderSetted || !rfidDeviceIdOttained)
               return false;

            return !IsRfidDeviceLicensed;
         }
      }

      /// <summary>
      /// The new-style id is tried first, and only when a GLN is set. If that finds nothing,
      /// including after an exception, the default profile also tries the old-style id. A blocked
      /// id throws and is caught like any other failure, and only the first exception is kept for
      /// LastError.
      /// </summary>
      private void LoadCurrentInfo()
      {
         var licenseDir = FolderInfo.GetPlatformLicenseDir();

         // --- проверяем новую лицензию ---
         List<LicensingInfo> lis = null;
         Exception first_exception = null;
         try
         {
            if (!string.IsNullOrEmpty(KIZSettings.Instance.GLN))
            {
               if (bannedIds.Contains(DeviceId.ToUpperInvariant()))
                  throw new Exception(string.Format("ПК с кодом '{0}' заблокирован по причине замены лицензии.", DeviceId));

               lis = LicenseManager.CheckLicense(licenseDir, DeviceId, license_name, LicenseManager.DeviceType.Computer);
            }
         }
         catch (Exception ex)
         {
            first_exception = ex;
         }

         // Falls back to the old-style id only when nothing was found under the new id.
         if (lis == null || lis.Count == 0)
         {
            // --- проверим старый вариант ид лицензий ---
            if (KIZApp.Instance.IsDefaultProfile)
            {
               try
               {
                  if (bannedIds.Contains(DeviceIdOldStyle.ToUpperInvariant()))
                     throw new Exception(string.Format("ПК с кодом '{0}' заблокирован по причине замены лицензии.", DeviceIdOldStyle));

                  lis = LicenseManager.CheckLicense(licenseDir, DeviceIdOldStyle, license_name, LicenseManager.DeviceType.Computer);
               }
               catch (Exception ex)
               {
                  // Keeps the earlier exception, so the new-style failure message wins when both
                  // checks fail.
                  if (first_exception == null)
                     first_exception = ex;
               }
            }
         }

         if (lis == null || lis.Count == 0)
         {
            // When nothing is found and nothing threw, LastError keeps its previous value.
            if (first_exception != null)
            {
               Log.Write("Проверка лицензии программы", first_exception);
               LastError = first_exception.Message;
            }
         }
         else
         {
            currentProgramLic = lis[0];

            foreach (var license in lis)
               if (!license.EndDate.HasValue)
               {
                  currentProgramLic = license;
                  break;
               }

            // выбираем дубликаты по дате окончания
            var notExpiredLicenses = lis.Where(x => x.EndDate == null
                  || (x.EndDate != null && x.EndDate > DateTime.Now));
            var theBestLicense = notExpiredLicenses
                  .OrderByDescending(x => x.SupportUntilDate)
                  .ThenByDescending(o => o.EndDate)
                  .FirstOrDefault();
            if (theBestLicense != null)
               currentProgramLic = theBestLicense;

            // Cleared only when a program license was found.
            LastError = null;
         }

         // Reading RfidDeviceId here opens the reader during every load.
         if (IsReaderSetted)
         {
            try
            {
               var raedId = RfidDeviceId;
               if (rfidDeviceIdOttained)
               {
                  var lis_r = LicenseManager.CheckLicense(licenseDir, raedId, license_name, LicenseManager.DeviceType.RfidReader);
                  // For the reader, the first license is taken, or the first one without EndDate;
                  // expiry is not filtered here, unlike for the program.
                  if (lis_r.Count > 0)
                     currentReaderLic = lis_r[0];

                  foreach (var license in lis_r)
                     if (!license.EndDate.HasValue)
                     {
                        currentReaderLic = license;
                        break;
                     }
               }
            }
            catch (Exception ex)
            {
               Log.Write("Проверка лицензии считывателя", ex);
               // A reader error overwrites any program error already in LastError.
               LastError = ex.Message;
            }
         }
      }
      
      /// <summary>
      /// Returns true if the current license's support covers this build. It also returns true if
      /// any license found on disk for this computer has no support date, or one later than the
      /// assembly time, and when no license is found at all. Unlike LoadCurrentInfo, it does not
      /// consult bannedIds and ignores EndDate. Any exception is logged and gives false.
      /// </summary>
      public bool HasValidSupportDate()
      {
         try
         {
            if (CurrentSupportDateValid)
               return true;

            var licenseDir = FolderInfo.GetPlatformLicenseDir();

            // сначала новый формат ID
            List<LicensingInfo> lis = LicenseManager.CheckLicense(licenseDir, DeviceId, license_name, LicenseManager.DeviceType.Computer);
            if (lis == null || lis.Count == 0)
            {
               // потом старый формат ID
               if (KIZApp.Instance.IsDefaultProfile)
                  lis = LicenseManager.CheckLicense(licenseDir, DeviceIdOldStyle, license_name, LicenseManager.DeviceType.Computer);
            }

            if (lis == null || lis.Count == 0)
               return true; // no license, no support dates

            foreach (var license in lis)
            {
               if (license.SupportUntilDate.HasValue)
               {
                  DateTime? asmCreateTime = LicenseManager.GetAssemblyCreateTime();
                  // Here a missing assembly time is checked explicitly, and that license then
                  // gives no match.
                  if (asmCreateTime.HasValue && asmCreateTime < license.SupportUntilDate)
                     return true;
               }
               else
                  return true;
            }
            return false;
         }
         catch (Exception ex)
         {
            Log.Write("Проверка даты поддержки лицензии", ex);
         }
         return false;
      }


      /// <summary>
      /// Asks the server to restore the license stored for DeviceId and reloads on success.
      /// Exceptions are swallowed, so failures other than a not-found answer show nothing.
      /// </summary>
      public void RestoreLicense()
      {
         if (string.IsNullOrEmpty(DeviceId))
            return;

         var serv = new LicenseServer();
         try
         {
            if (serv.RestoreExistedLicense(license_name, DeviceId))
               Refresh();
            else
               _messageService.ShowError(string.Format("Лицензия по Вашему коду ПК ({0}) не найдена!", DeviceId));
         }
         catch (Exception)
         {
         }
      }

      public void InstallFile()
      {
         // Only existing xml files can be chosen.
         var f = new OpenFileDialog()
         {
            Title = "Установка файла лицензии",
            Filter = "xml файл (*.xml)|*.xml",
            DefaultExt = "xml",
            CheckFileExists = true
         };
         if (f.ShowDialog() == DialogResult.OK)
            if (!string.IsNullOrEmpty(f.FileName))
            {
               // The file is verified before anything is copied, so a rejected file never reaches
               // the license directory.
               if (!LicenseManager.VerifyLicense(f.FileName))
               {
                  _messageService.ShowError("Некорректный файл лицензии!");
                  return;
               }

               // Copied under its own file name, overwriting a file with the same name, then
               // reloaded.
               var destFile = Path.Combine(FolderInfo.GetPlatformLicenseDir(), f.SafeFileName);
               File.Copy(f.FileName, destFile, true);
               Refresh();
            }
      }
   }
}
