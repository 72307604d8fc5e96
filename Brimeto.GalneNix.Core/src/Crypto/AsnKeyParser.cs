using System;
using System.Security.Cryptography;

namespace Brimeto.GalneNix.Core.Crypto
{
    /// <summary>
    /// Parses DER (ASN.1) encoded keys into the parameters the crypto service providers import.
    /// Public keys are read as X.509 SubjectPublicKeyInfo (an RSA key may also be a bare PKCS#1
    /// RSAPublicKey); RSA private keys as PKCS#8 PrivateKeyInfo or a bare PKCS#1 RSAPrivateKey.
    /// Malformed data throws a <see cref="CryptographicException"/>.
    /// </summary>
    public class AsnKeyParser
    {
        private const byte IntegerTag = 0x02;
        private const byte BitStringTag = 0x03;
        private const byte OctetStringTag = 0x04;
        private const byte ObjectIdentifierTag = 0x06;
        private const byte SequenceTag = 0x30;

        /// <summary>1.2.840.113549.1.1.1 (rsaEncryption)</summary>
        private static readonly byte[] RsaOid = { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01 };

        /// <summary>1.2.840.10040.4.1 (id-dsa)</summary>
        private static readonly byte[] DsaOid = { 0x2A, 0x86, 0x48, 0xCE, 0x38, 0x04, 0x01 };

        private readonly byte[] _keyData;

        /// <summary>
        /// Initializes a new instance of the <see cref="AsnKeyParser"/> class.
        /// </summary>
        /// <param name="keyData">The DER encoded key.</param>
        public AsnKeyParser(byte[] keyData)
        {
            if (keyData == null)
            {
                throw new ArgumentNullException(nameof(keyData));
            }

            _keyData = keyData;
        }

        /// <summary>
        /// Parses an RSA public key.
        /// </summary>
        /// <returns>The modulus and exponent of the key.</returns>
        public RSAParameters ParseRSAPublicKey()
        {
            byte[] key = ReadWhole(_keyData);
            int pos = 0;
            if (ByteAt(key, pos) == SequenceTag)
            {
                // SubjectPublicKeyInfo: algorithm, then the RSAPublicKey in a bit string.
                ReadAlgorithm(key, ref pos, RsaOid);
                byte[] bits = ReadBitString(key, ref pos);
                EndOf(key, pos);
                key = ReadWhole(bits);
                pos = 0;
            }

            RSAParameters parameters = new RSAParameters();
            parameters.Modulus = ReadInteger(key, ref pos, 0);
            parameters.Exponent = ReadInteger(key, ref pos, 0);
            EndOf(key, pos);
            return parameters;
        }

        /// <summary>
        /// Parses an RSA private key.
        /// </summary>
        /// <returns>The full set of parameters of the key.</returns>
        public RSAParameters ParseRSAPrivateKey()
        {
            byte[] key = ReadWhole(_keyData);
            int pos = 0;
            ReadInteger(key, ref pos, 0);
            if (ByteAt(key, pos) == SequenceTag)
            {
                // PrivateKeyInfo: version, algorithm, then the RSAPrivateKey in an octet string
                // (optional attributes after it are not needed).
                ReadAlgorithm(key, ref pos, RsaOid);
                key = ReadWhole(ReadElement(key, ref pos, OctetStringTag));
                pos = 0;
                ReadInteger(key, ref pos, 0);
            }

            RSAParameters parameters = new RSAParameters();
            parameters.Modulus = ReadInteger(key, ref pos, 0);
            int size = parameters.Modulus.Length;
            int half = (size + 1) / 2;
            parameters.Exponent = ReadInteger(key, ref pos, 0);
            parameters.D = ReadInteger(key, ref pos, size);
            parameters.P = ReadInteger(key, ref pos, half);
            parameters.Q = ReadInteger(key, ref pos, half);
            parameters.DP = ReadInteger(key, ref pos, half);
            parameters.DQ = ReadInteger(key, ref pos, half);
            parameters.InverseQ = ReadInteger(key, ref pos, half);
            return parameters;
        }

        /// <summary>
        /// Parses a DSA public key.
        /// </summary>
        /// <returns>The domain parameters and public value of the key.</returns>
        public DSAParameters ParseDSAPublicKey()
        {
            byte[] key = ReadWhole(_keyData);
            int pos = 0;

            // The algorithm identifier carries the domain parameters p, q and g.
            byte[] algorithm = ReadElement(key, ref pos, SequenceTag);
            int algorithmPos = 0;
            CheckOid(ReadElement(algorithm, ref algorithmPos, ObjectIdentifierTag), DsaOid);
            byte[] domain = ReadElement(algorithm, ref algorithmPos, SequenceTag);
            EndOf(algorithm, algorithmPos);

            DSAParameters parameters = new DSAParameters();
            int domainPos = 0;
            parameters.P = ReadInteger(domain, ref domainPos, 0);
            int size = parameters.P.Length;
            parameters.Q = ReadInteger(domain, ref domainPos, 0);
            parameters.G = ReadInteger(domain, ref domainPos, size);
            EndOf(domain, domainPos);

            byte[] publicValue = ReadBitString(key, ref pos);
            EndOf(key, pos);
            int publicPos = 0;
            parameters.Y = ReadInteger(publicValue, ref publicPos, size);
            EndOf(publicValue, publicPos);
            return parameters;
        }

        /// <summary>
        /// Reads the single SEQUENCE that makes up the data and returns its contents.
        /// </summary>
        private static byte[] ReadWhole(byte[] data)
        {
            int pos = 0;
            byte[] contents = ReadElement(data, ref pos, SequenceTag);
            EndOf(data, pos);
            return contents;
        }

        /// <summary>
        /// Reads an AlgorithmIdentifier and checks its object identifier; parameters are skipped.
        /// </summary>
        private static void ReadAlgorithm(byte[] data, ref int pos, byte[] expectedOid)
        {
            byte[] algorithm = ReadElement(data, ref pos, SequenceTag);
            int algorithmPos = 0;
            CheckOid(ReadElement(algorithm, ref algorithmPos, ObjectIdentifierTag), expectedOid);
        }

        private static void CheckOid(byte[] oid, byte[] expectedOid)
        {
            if (oid.Length != expectedOid.Length)
            {
                throw new CryptographicException("Unexpected key algorithm.");
            }

            for (int i = 0; i < oid.Length; i++)
            {
                if (oid[i] != expectedOid[i])
                {
                    throw new CryptographicException("Unexpected key algorithm.");
                }
            }
        }

        /// <summary>
        /// Reads a BIT STRING that holds whole bytes and returns those bytes.
        /// </summary>
        private static byte[] ReadBitString(byte[] data, ref int pos)
        {
            byte[] bits = ReadElement(data, ref pos, BitStringTag);
            if (bits.Length < 1 || bits[0] != 0)
            {
                throw new CryptographicException("Key bit string is malformed.");
            }

            byte[] contents = new byte[bits.Length - 1];
            Array.Copy(bits, 1, contents, 0, contents.Length);
            return contents;
        }

        /// <summary>
        /// Reads a positive INTEGER as unsigned big-endian bytes: the sign byte is dropped and,
        /// when <paramref name="size"/> is not 0, the value is left-padded with zeros to that size.
        /// </summary>
        private static byte[] ReadInteger(byte[] data, ref int pos, int size)
        {
            byte[] value = ReadElement(data, ref pos, IntegerTag);
            if (value.Length == 0 || (value[0] & 0x80) != 0)
            {
                throw new CryptographicException("Key integer is malformed.");
            }

            int start = 0;
            while (start < value.Length - 1 && value[start] == 0)
            {
                start++;
            }

            int length = value.Length - start;
            if (size < length)
            {
                size = length;
            }

            byte[] result = new byte[size];
            Array.Copy(value, start, result, size - length, length);
            return result;
        }

        private static byte ByteAt(byte[] data, int pos)
        {
            if (pos >= data.Length)
            {
                throw new CryptographicException("Key data is truncated.");
            }

            return data[pos];
        }

        /// <summary>
        /// Reads one element of the given tag and returns its contents.
        /// </summary>
        private static byte[] ReadElement(byte[] data, ref int pos, byte tag)
        {
            if (ByteAt(data, pos) != tag)
            {
                throw new CryptographicException("Unexpected element in key data.");
            }

            pos++;
            int length = ByteAt(data, pos++);
            if (length >= 0x80)
            {
                // Long form: the low bits give the number of length bytes that follow.
                int count = length & 0x7F;
                if (count == 0 || count > 4)
                {
                    throw new CryptographicException("Key data length is malformed.");
                }

                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = (length << 8) | ByteAt(data, pos++);
                }
            }

            if (length < 0 || length > data.Length - pos)
            {
                throw new CryptographicException("Key data is truncated.");
            }

            byte[] contents = new byte[length];
            Array.Copy(data, pos, contents, 0, length);
            pos += length;
            return contents;
        }

        private static void EndOf(byte[] data, int pos)
        {
            if (pos != data.Length)
            {
                throw new CryptographicException("Unexpected data after key.");
            }
        }
    }
}
