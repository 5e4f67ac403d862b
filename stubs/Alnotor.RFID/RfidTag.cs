/*
 * Stand-in for the tag of the RFID reader driver: one tag as the simulated reader (see RfidReader)
 * read it from its file, with its TID bank and EPC bank.
 */
using System;
using System.Globalization;
using Alnotor.RFID.GS1;

namespace Alnotor.RFID
{
    public class RfidTag
    {
        internal RfidTag(SimulatedTag tag)
        {
            TID = new TID_BANK(tag.Tid);
            EPCUIIBANK = new EPCUII_BANK(tag.Epc, tag.Pc);
        }

        public TID_BANK TID { get; }

        public EPCUII_BANK EPCUIIBANK { get; }

        /// <summary>
        /// The EPC of the tag (hex), by which the tag is addressed.
        /// </summary>
        public string TagId
        {
            get { return EPCUIIBANK.TagIdSafe; }
        }

        /// <summary>
        /// The TID bank: the chip's identity, written by its maker and never changed.
        /// </summary>
        public class TID_BANK
        {
            internal TID_BANK(string hex)
            {
                BinaryString = (hex ?? string.Empty).ToUpperInvariant();
            }

            /// <summary>
            /// The TID, hex.
            /// </summary>
            public string BinaryString { get; }

            /// <summary>
            /// The 38-bit SGTIN-96 serial taken from the chip's serial (chip-based serialization), so
            /// that the serial is tied to the chip. The chip makers' own rules (a 3-bit maker code and
            /// 35 bits of the TID serial) are not known here: the simulator takes the last 38 bits of
            /// the TID.
            /// </summary>
            public ulong McsSerialValue
            {
                get
                {
                    var last = BinaryString.Length > 10 ? BinaryString.Substring(BinaryString.Length - 10) : BinaryString;
                    if (last.Length == 0)
                        return 0;
                    return ulong.Parse(last, NumberStyles.HexNumber, CultureInfo.InvariantCulture) & ((1UL << 38) - 1);
                }
            }
        }

        /// <summary>
        /// The EPC bank: the protocol-control word and the EPC (UII) the tag carries.
        /// </summary>
        public class EPCUII_BANK
        {
            internal EPCUII_BANK(string epcHex, string pcHex)
            {
                TagIdSafe = (epcHex ?? string.Empty).ToUpperInvariant();
                EPCUII = Epc.Decode(TagIdSafe);
                PC = string.IsNullOrEmpty(pcHex)
                    ? PC_FIELD.ForEpc(TagIdSafe, new PC_FIELD(0))
                    : new PC_FIELD(ushort.Parse(pcHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
            }

            /// <summary>
            /// The EPC, decoded (an <see cref="Epc.Sgtin"/> for SGTIN-96).
            /// </summary>
            public Epc EPCUII { get; }

            public PC_FIELD PC { get; }

            /// <summary>
            /// The EPC, hex; empty (never null) for a tag with no EPC.
            /// </summary>
            public string TagIdSafe { get; }

            /// <summary>
            /// The protocol-control word of the EPC bank: its top 5 bits give the length of the EPC in
            /// 16-bit words, the rest are flags kept as they are.
            /// </summary>
            public class PC_FIELD
            {
                internal PC_FIELD(ushort value)
                {
                    Value = value;
                }

                public ushort Value { get; }

                /// <summary>
                /// The word for an EPC of the given hex: the flags of <paramref name="basePC"/> with
                /// the length of that EPC.
                /// </summary>
                internal static PC_FIELD ForEpc(string epcHex, PC_FIELD basePC)
                {
                    var words = epcHex.Length / 4;
                    return new PC_FIELD((ushort)((basePC.Value & 0x07FF) | (words << 11)));
                }

                public override string ToString()
                {
                    return Value.ToString("X4");
                }
            }
        }
    }
}
