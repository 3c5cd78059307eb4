// Stand-in for the host program (stubs/EcHost): not the real host. The unit memory (UM) of the simulated PLC
// (see SimulatedPlc.cs), 16-bit words. The process images lie where VariablesPdoListViewModelUm places them:
// inputs from word 0x1000, outputs from word 0x7000; bit n of an image is bit n % 16 of its word n / 16, so
// the image's bytes are the words little-endian. The simulated bus exchanges no process data: inputs read 0,
// outputs read back what was written. Words 0x00FE-0x0109 and 0x010A-0x0115 are the two slave lists the
// diagnosis worker compares (the slaves of the ENI the PLC runs, and those that answer), one bit per slave in
// bus order; the ENI is the bus file, so both mark the slaves of the bus.
using System;
using System.Collections.Generic;
using System.Text;

using EcCore;
using EcResources;

namespace EcHost
{
    internal partial class SimulatedPlc
    {
        #region Constants
        private const uint _UM_WORDS = 0x10000;
        private const uint _UM_WORD_BITS = 16;
        private const uint _UM_OUTPUT_IMAGE = 0x7000;
        private const uint _UM_CONFIGURED_SLAVES = 0x00FE;
        private const uint _UM_ANSWERING_SLAVES = 0x010A;
        private const int _UM_SLAVE_LIST_WORDS = 12;
        #endregion

        #region M_Variables
        private readonly ushort[] _UNIT_MEMORY = new ushort[_UM_WORDS];
        #endregion

        #region Public Methods
        /// <summary>The UM words from the start to the end address.</summary>
        public int GetUmValue(uint startAddress, uint endAddress, out ushort[] words, out string errorMessage, bool withProgress)
        {
            ushort[] read = null;
            int result = Call(out errorMessage, () => ReadUnitMemory(startAddress, endAddress, out read));
            words = read;
            return result;
        }

        /// <summary>Two UM ranges in one call (the slave lists are brought up to date first).</summary>
        public int GetUmValue2Area(uint startAddress1, uint endAddress1, uint startAddress2, uint endAddress2, out ushort[] words1, out ushort[] words2, out string errorMessage, bool withProgress)
        {
            ushort[] read1 = null;
            ushort[] read2 = null;
            int result = Call(out errorMessage, () =>
            {
                IList<EcSlave> slaves = EcSimulatedMaster.BusSlaves;
                for (int bit = 0; bit < _UM_SLAVE_LIST_WORDS * _UM_WORD_BITS; bit++)
                {
                    SetBit(_UM_CONFIGURED_SLAVES * _UM_WORD_BITS + (uint)bit, bit < slaves.Count);
                    SetBit(_UM_ANSWERING_SLAVES * _UM_WORD_BITS + (uint)bit, bit < slaves.Count);
                }
                return ReadUnitMemory(startAddress1, endAddress1, out read1) ?? ReadUnitMemory(startAddress2, endAddress2, out read2);
            });
            words1 = read1;
            words2 = read2;
            return result;
        }

        /// <summary>
        /// Writes the value of an output variable into the output image at its bit offset (the value as
        /// VariablesPdoListViewModelUm.ParseValue gives it: bool, a number, or text).
        /// </summary>
        public int WriteVariable(ushort bitOffset, ushort bitSize, string dataType, object value, out string errorMessage)
        {
            return Call(out errorMessage, () =>
            {
                byte[] bytes = ValueBytes(value, bitSize, dataType);
                uint first = _UM_OUTPUT_IMAGE * _UM_WORD_BITS + bitOffset;
                if (bytes == null)
                {
                    return "No value to write.";
                }
                if (first + bitSize > _UM_WORDS * _UM_WORD_BITS)
                {
                    return "The variable lies beyond the unit memory.";
                }
                for (uint n = 0; n < bitSize; n++)
                {
                    SetBit(first + n, (bytes[n / 8] & (1 << (int)(n % 8))) != 0);
                }
                return null;
            });
        }
        #endregion

        #region Private Methods
        private string ReadUnitMemory(uint startAddress, uint endAddress, out ushort[] words)
        {
            words = null;
            if (endAddress < startAddress || endAddress >= _UM_WORDS)
            {
                return String.Format("UM{0:D5}-UM{1:D5} is no range of the unit memory.", startAddress, endAddress);
            }
            words = new ushort[endAddress - startAddress + 1];
            Array.Copy(_UNIT_MEMORY, (int)startAddress, words, 0, words.Length);
            return null;
        }

        private void SetBit(uint bit, bool value)
        {
            ushort mask = (ushort)(1 << (int)(bit % _UM_WORD_BITS));
            uint word = bit / _UM_WORD_BITS;
            _UNIT_MEMORY[word] = value ? (ushort)(_UNIT_MEMORY[word] | mask) : (ushort)(_UNIT_MEMORY[word] & ~mask);
        }

        /// <summary>The bytes of a value, little-endian, cut or filled to the variable's size; null for none.</summary>
        private static byte[] ValueBytes(object value, ushort bitSize, string dataType)
        {
            byte[] bytes;
            string text = value as string;
            if (value == null)
            {
                return null;
            }
            if (text != null)
            {
                bytes = (dataType ?? String.Empty).Trim().ToUpperInvariant().StartsWith("STRING")
                    ? Encoding.ASCII.GetBytes(text) : EcSlaveCoe.OdTypeHelper.ConvertStringToByteArray(text);
            }
            else if (value is float)
            {
                bytes = BitConverter.GetBytes((float)value);
            }
            else if (value is double)
            {
                bytes = BitConverter.GetBytes((double)value);
            }
            else
            {
                bytes = BitConverter.GetBytes(EcFuncs.ToUInt64Bits(value));
            }
            if (bytes != null)
            {
                Array.Resize(ref bytes, (bitSize + 7) / 8);
            }
            return bytes;
        }
        #endregion
    }
}
