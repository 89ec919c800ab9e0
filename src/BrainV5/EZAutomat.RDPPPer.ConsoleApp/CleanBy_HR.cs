/*
 * Declares CleanLine, a plain data holder pairing a room and date with a status byte and a clean
 * id.
 */
using EZCommon;
using System;
using System.Xml.Serialization;
using System.Net.Http;
using System.Runtime;


namespace GalvaRix.Model
{
    public class CleanLine
    {
        public Int16 RoomId { get; set; }
        public DateTime Date { get; set; }
        public byte LineStatus { get; set; }
        public Int16 CleanId { get; set; }
    }
}
