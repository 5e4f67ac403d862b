/*
 * Part of the stand-in for the RFID reader driver: the file of a simulated reader, which holds what
 * the reader "sees" (see RfidReader). JSON, e.g.
 *
 *     {
 *       "ButtonPresses": 0,
 *       "Tags": [ { "Tid": "E2801160200074CF085A0919", "Epc": "3034257BF7194E4000001A85", "Pc": "3000", "Locked": false } ]
 *     }
 *
 * Tid and Epc are hex; Pc (the protocol-control word, hex) may be left out and then follows from the
 * length of Epc. A tag in the file is a tag in the reader's field; adding 1 to ButtonPresses presses
 * the reader's trigger button once.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Alnotor.RFID
{
    internal class SimulatedTagsFile
    {
        public int ButtonPresses { get; set; }

        public List<SimulatedTag> Tags { get; } = new List<SimulatedTag>();

        public static SimulatedTagsFile Read(string path)
        {
            return JsonConvert.DeserializeObject<SimulatedTagsFile>(File.ReadAllText(path)) ?? new SimulatedTagsFile();
        }

        public void Write(string path)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }

    internal class SimulatedTag
    {
        public string Tid { get; set; }

        public string Epc { get; set; }

        public string Pc { get; set; }

        public bool Locked { get; set; }
    }
}
