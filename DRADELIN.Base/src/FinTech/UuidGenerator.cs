/*
 * Builds time-based UUID strings in the version 1 layout from 100-nanosecond ticks counted from
 * the UUID epoch, with an optional trailing hex check digit. The constructor picks a random
 * six-byte node and a random clock sequence once per instance. NewUuid takes an advancing tick
 * value from GetUniqueTime and formats it with that node and sequence in GenerateUuid. The last
 * tick and its counter belong to the instance, so separate instances track ticks independently.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using OBBELOR.Libs;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Utils.Enums;
using DRADELIN.Base.Common.Utils.Logging;

namespace DRADELIN.Base.FinTech
{
    public class UuidGenerator
    {
        #region Поля

        private ushort _clockSequence;

        private long _lastUuidGenerateTime;
        /// <summary>
        /// Counts how many ids have already been issued within the window that starts at
        /// _lastUuidGenerateTime.
        /// </summary>
        private int _lastUuidGenerateUsNs;

        private readonly byte[] _node = new byte[6];

        private readonly RNGCryptoServiceProvider _randomNumberGenerator = new RNGCryptoServiceProvider();

        #endregion
        public UuidGenerator()
        {
            Init();
        }
        public string NewUuid(bool needCheckSymbol = true)
        {
            var uuidTicks = GetUniqueTime();
            var uuidString = GenerateUuid(uuidTicks);
            if (!needCheckSymbol)
            {
                 return uuidString;
            }
            return string.Format("{0}-{1}", uuidString, CalcCheckChar(uuidString));
        }
        private void Init()
        {
            _randomNumberGenerator.GetBytes(_node);
            // GenerateUuid prints the node reversed, so this low bit lands in the first printed
            // node octet. That bit is the multicast bit, which marks a random node rather than a
            // hardware address.
            _node[5] |= 0x01;
            // Keeping 13 bits limits the sequence to 0..8191.
            _clockSequence = (ushort) (GetRandomUint32Number() & 0x1FFF);
        }

        private string GenerateUuid(long time)
        {
            var timeLow = (uint) (time & 0xFFFFFFFF);
            var timeMid = (ushort) ((time >> 32) & 0xFFFF);
            // Keeps time bits 48–59 and puts version 1 in the top nibble.
            var timeHiAndVersion = (ushort) ((time >> 48) & 0x0FFF | 0x1000);

            var clkSeqLow = (byte) (_clockSequence & 0xFF);
            var clkSeqHiRes = (byte) ((_clockSequence & 0x3F00) >> 8);
            // The top two bits become 10, the RFC 4122 variant, and sequence bits 8–13 fill the
            // rest.
            clkSeqHiRes |= 0x80;

            var nodeStringVal = BitConverter.ToString(_node.Reverse().ToArray()).Replace("-", "").ToLower();

            return string.Format("{0:x8}-{1:x4}-{2:x4}-{3:x2}{4:x2}-{5}", timeLow, timeMid, timeHiAndVersion,
                clkSeqHiRes, clkSeqLow,
                nodeStringVal);
        }

        private long GetUniqueTime()
        {
            var curTime = 0L;
            do
            {
                curTime = DateTime.UtcNow.Subtract(new DateTime(1582, 10, 15)).Ticks;
            } while (curTime >= _lastUuidGenerateTime && curTime <= _lastUuidGenerateTime + _lastUuidGenerateUsNs && _lastUuidGenerateUsNs == 9999);
            // The clock's tick value changes coarsely, so repeated reads often match. For example,
            // with last = T and counter 2 (T+2 returned), a read of T or T+1 bumps the counter to
            // 3 and returns T+3, keeping results increasing.
            if (curTime >= _lastUuidGenerateTime && curTime <= _lastUuidGenerateTime + _lastUuidGenerateUsNs)
            {
                _lastUuidGenerateUsNs++;
            }
            else
            {
                _lastUuidGenerateUsNs = 0;
                _lastUuidGenerateTime = curTime;
            }

            return _lastUuidGenerateTime + _lastUuidGenerateUsNs;
        }

        public static char CalcCheckChar(string uuidString)
        {
            int factor = 1;
            long sum = 0;
            var str = uuidString.Replace("-", "");
            for (int i = 0; i < str.Length; i++)
            {
                // Each hex digit is weighted 1 to 10 and the weights then repeat. For example,
                // digits "1a" give 1*1 + 10*2 = 21.
                uint res = uint.Parse(string.Format("{0}", str[i]), System.Globalization.NumberStyles.HexNumber);
                sum = sum + res * factor;
                factor++;
                if (factor > 10)
                {
                    factor = 1;
                }
            }

            // Keeps the sum modulo 16 as one lowercase hex digit, so 21 gives '5'.
            return string.Format("{0:x1}", sum % 16).First();
        }

        private uint GetRandomUint32Number()
        {
            var randValue = new byte[4];
            _randomNumberGenerator.GetBytes(randValue);
            return BitConverter.ToUInt32(randValue, 0);
        }

        
    }
}
