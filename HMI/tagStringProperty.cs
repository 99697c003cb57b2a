/*
 * Holds one tag's name, memory address, string value and description as public fields.
 */
using System;

namespace HMI
{
    class tagStringProperty
    {
        public string TagName;
        public Int32 MemoryAddress;
        public string sValue;
        public string Description;
    }
}
