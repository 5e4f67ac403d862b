/*
 * Immutable description of a KIZ by sign type, origin and size, plus a display text.
 */
using DB = Alnotor.RFID.KIZ.DB;

namespace Alnotor.RFID.KIZ.WPF.DataModels
{
    public class KIZDescription
    {
        public KIZDescription(DB.SignTypeEnum signType, DB.SignOriginEnum signOrigin, DB.SignSizeEnum signSize, string description)
        {
            SignType = signType;
            SignOrigin = signOrigin;
            SignSize = signSize;
            Description = description;
        }

        public DB.SignTypeEnum SignType { get; private set; }

        public DB.SignOriginEnum SignOrigin { get; private set; }

        public DB.SignSizeEnum SignSize { get; private set; }

        public string Description { get; private set; }

        /// <summary>
        /// Equality uses only the three enums and ignores Description. Two instances with different
        /// texts but the same type, origin and size are therefore equal, for example in Contains or
        /// dictionary lookups.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as KIZDescription;
            if (other == null)
                return false;
            return
                this.SignType == other.SignType &&
                this.SignOrigin == other.SignOrigin &&
                this.SignSize == other.SignSize
                ;
        }

        public override int GetHashCode()
        {
            // Built from the same three fields as Equals, so equal instances hash alike. The
            // factors 10 and 100 weight the fields differently before the XOR.
            return SignType.GetHashCode() ^ (SignOrigin.GetHashCode() * 10) ^ (SignSize.GetHashCode() * 100);
        }
    }
}
