/*
 * Turns a participant read from the marking system into a new, unsaved Organization, copying GLN,
 * name, INN, KPP and address and flagging it as a system member from an external source.
 */
using Alnotor.RFID.KIZ.DB;

namespace Alnotor.RFID.KIZ.IO
{
    /// <summary>
    /// Организация базы из участника оборота системы Маркировка.
    /// </summary>
    public static class ApplicantsFactory
    {
        public static Organization Create(IApplicantFromGISM applicant)
        {
            return new Organization
            {
                GLN = applicant.GLN,
                FullName = applicant.Name,
                INN = applicant.INN,
                KPP = applicant.KPP,
                Address = applicant.Address,
                IsGISMMember = true,
                IsFromExternalSource = true
            };
        }
    }
}
