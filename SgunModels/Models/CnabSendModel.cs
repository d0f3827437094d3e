/*
 * Holds an Arquivo string and a byte array named Data.
 */
using System;
using System.Collections.Generic;

namespace SgunModels.Models
{
    public class CnabSendModel
    {
        public string Arquivo { get; set; }
        public byte[] Data { get; set; }
    }
}
