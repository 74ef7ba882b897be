/*
 * Converts 32-bit sample words between the IBM System/360 and IEEE 754 single-precision layouts,
 * reverses byte order of 16- and 32-bit values singly or in place over arrays, and computes a
 * discrete convolution. Every routine works on caller-owned unmanaged memory through raw pointers
 * with no bounds checks, so each length or index range must fit the buffers passed in. The float
 * converters work purely on bit patterns through uint pointers. Byte swapping and format
 * conversion are separate steps that callers combine as needed.
 */
namespace PreCleanSegy
{
    /// <summary>
    /// Sample conversion, byte order and convolution helpers for SEG-Y data.
    /// </summary>
    internal static class SegyConvert
    {
        /// <summary>
        /// Convolves x with y into z. Each array is addressed by its first index (ifx, ify, ifz)
        /// and its length (lx, ly, lz).
        /// </summary>
        internal static unsafe void conv(int lx, int ifx, double* x, int ly, int ify, double* y, int lz, int ifz, double* z)
        {
            // Last valid index of each array; for example lx=3 with ifx=0 gives ilx=2.
            int ilx = ifx + lx - 1;
            int ily = ify + ly - 1;
            int ilz = ifz + lz - 1;

            // Shifting each pointer back by its first index lets x[j], y[k] and z[i] be addressed
            // by logical index directly.
            x -= ifx;
            y -= ify;
            z -= ifz;

            for (int i = ifz; i <= ilz; i++)
            {
                // Clip j so that both x[j] and y[i-j] stay in range; with x of indexes 0..2 and y
                // of indexes 0..1, i=0 gives j=0..0 (x0*y0) and i=3 gives j=2..2 (x2*y1).
                int jlow = i - ily;
                if (jlow < ifx)
                {
                    jlow = ifx;
                }
                int jhigh = i - ify;
                if (jhigh > ilx)
                {
                    jhigh = ilx;
                }

                // If jlow ends above jhigh, the output index lies outside the full convolution and
                // z[i] is written as 0.
                double sum = 0d;
                for (int j = jlow; j <= jhigh; j++)
                {
                    sum += x[j] * y[i - j];
                }
                z[i] = sum;
            }
        }

        /// <summary>
        /// Converts len IBM 32-bit floats at from into IEEE 32-bit floats at to.
        /// </summary>
        internal static unsafe void ibm2ieee(void* to, void* from, int len)
        {
            uint* dst = (uint*)to;
            uint* src = (uint*)from;

            for (; len > 0; len--, dst++, src++)
            {
                uint fraction = *src;
                uint sign = fraction >> 31;
                fraction <<= 1;
                int exponent = (int)(fraction >> 25);
                fraction <<= 7;

                // A zero fraction yields a signed zero whatever the exponent bits held.
                if (fraction == 0u)
                {
                    exponent = 0;
                }
                else
                {
                    // base 16, offset 64 -> base 2, offset 127
                    exponent = exponent * 4 - 130;

                    // Move the leading 1 to bit 31; IBM input 1.0 (0x41100000) gives exponent 65,
                    // 260-130=130, then three shifts leave 127 and fraction 0x80000000.
                    while (fraction < 0x80000000u)
                    {
                        exponent--;
                        fraction <<= 1;
                    }

                    // Too small for a normal IEEE value: keep the leading bit and shift right to
                    // form a denormal, or flush to zero beyond 24 bits.
                    if (exponent <= 0)
                    {
                        if (exponent < -24)
                        {
                            fraction = 0u;
                        }
                        else
                        {
                            fraction >>= -exponent;
                        }
                        exponent = 0;
                    }
                    else if (exponent >= 255)
                    {
                        // Overflow is clamped to exponent 254 instead of becoming infinity.
                        exponent = 254;
                    }
                    else
                    {
                        // Drop the implicit leading 1; for 1.0 this leaves fraction 0, giving
                        // 0x3F800000.
                        fraction <<= 1;
                    }
                }

                *dst = (sign << 31) | ((uint)exponent << 23) | (fraction >> 9);
            }
        }

        /// <summary>
        /// Converts len IEEE 32-bit floats at from into IBM 32-bit floats at to.
        /// </summary>
        internal static unsafe void ieee2ibm(void* to, void* from, int len)
        {
            uint* dst = (uint*)to;
            uint* src = (uint*)from;

            for (; len > 0; len--, dst++, src++)
            {
                uint fraction = *src;
                uint sign = fraction >> 31;
                fraction <<= 1;
                int exponent = (int)(fraction >> 24);
                fraction <<= 8;

                if (exponent == 255)
                {
                    // infinity or NaN maps to the largest IBM value
                    fraction = 0xFFFFFF00u;
                    exponent = 127;
                }
                else if (exponent > 0 || fraction != 0u)
                {
                    if (exponent > 0)
                    {
                        // Restore the hidden 1 so normal and denormal inputs share one scale,
                        // value = fraction/2^32 * 2^(exponent-126).
                        fraction = fraction >> 1 | 0x80000000u;
                    }

                    exponent += 130;
                    // Shift so the exponent rounds up to a multiple of 4 before dividing by 4; for
                    // 1.0, 257 gives a shift of 3, fraction 0x10000000 and IBM exponent 65, so
                    // 0x41100000.
                    fraction >>= (-exponent & 3);
                    exponent = (exponent + 3) >> 2;

                    // Renormalize so the top hex digit is nonzero.
                    while (fraction < 0x10000000u)
                    {
                        exponent--;
                        fraction <<= 4;
                    }
                }

                *dst = ((sign << 7 | (uint)exponent) << 24) | (fraction >> 8);
            }
        }

        internal static ushort Swap(ushort value)
        {
            return (ushort)((value & 0xFF) << 8 | value >> 8);
        }

        /// <summary>
        /// The cast to ushort keeps sign bits from filling the shifted-down byte.
        /// </summary>
        internal static short Swap(short value)
        {
            return (short)((ushort)value >> 8 | (value & 0xFF) << 8);
        }

        internal static int Swap(int value)
        {
            // Arithmetic shifts copy the sign bit, so the masks keep only the wanted byte;
            // 0x01020304 becomes 0x04030201.
            return (value << 24) | ((value & 0xFF00) << 8) | ((value >> 8) & 0xFF00) | ((value >> 24) & 0xFF);
        }

        internal static uint Swap(uint value)
        {
            return (value << 24) | ((value & 0xFF00u) << 8) | ((value >> 8) & 0xFF00u) | (value >> 24);
        }

        /// <summary>
        /// Same result as Swap(uint).
        /// </summary>
        internal static uint SwapUInt32(uint value)
        {
            return (value << 24) | ((value & 0xFF00u) << 8) | ((value >> 8) & 0xFF00u) | (value >> 24);
        }

        /// <summary>
        /// Reverses each of the n values in place.
        /// </summary>
        internal static unsafe void SwapArray(short* values, int n)
        {
            for (int i = 0; i < n; i++)
            {
                values[i] = Swap(values[i]);
            }
        }

        internal static unsafe void SwapArray(ushort* values, int n)
        {
            for (int i = 0; i < n; i++)
            {
                values[i] = Swap(values[i]);
            }
        }

        internal static unsafe void SwapArray(int* values, int n)
        {
            for (int i = 0; i < n; i++)
            {
                values[i] = Swap(values[i]);
            }
        }

        internal static unsafe void SwapArray(uint* values, int n)
        {
            for (int i = 0; i < n; i++)
            {
                values[i] = Swap(values[i]);
            }
        }

        internal static unsafe void SwapArray(float* values, int n)
        {
            // Swapping through the int bits keeps the float bit pattern intact instead of
            // converting values.
            int* raw = (int*)values;
            for (int i = 0; i < n; i++)
            {
                raw[i] = Swap(raw[i]);
            }
        }
    }
}
