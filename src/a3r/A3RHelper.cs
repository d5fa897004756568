/*
 * Reads and writes a binary particle file made of a 40-byte header and then one record of three
 * 32-bit floats per particle. LoadA3R parses the header through the nested header class, seeks to
 * the data offset stored in it and reads the stated number of positions. SaveA3R fills a header
 * from the array, writes it, then writes the positions in array order. The header class turns each
 * field into a fixed-width byte block: GetBytes lays the blocks out and ReadBytes reads them back
 * in the same order, so the two must change together. Only positions are stored per particle, and
 * the header radius is written on save but not copied back to particles on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Microsoft.Xna.Framework;


namespace a3r
{
    /// <summary>
    /// Mutable record; LoadA3R sets only r, so the other fields keep their initial values.
    /// </summary>
    public class particle
    {
        public Vector3 r = new Vector3();
        public Vector3 v = new Vector3();
        public Vector3 f = new Vector3();
        /// <summary>
        /// Defaults to 1; SaveA3R stores the first particle's value as the header radius.
        /// </summary>
        public double a = 1;
    }

    public static class A3RHelper
    {
        public static particle[] LoadA3R(string filename)
        {
            A3RHeader header = new A3RHeader();
            List<particle> particles = new List<particle>();

            using (var file = File.OpenRead(filename))
            using (var reader = new BinaryReader(file))
            {
                // The fresh header only sizes the buffer, because GetBytes returns 40 bytes
                // whatever its field values are.
                byte[] headerBytes = new byte[header.GetBytes().Length];
                reader.Read(headerBytes, 0, headerBytes.Length);
                header = A3RHeader.ReadBytes(headerBytes);
                // Seeks to the offset read from the file rather than assuming 40, so any bytes
                // between the header and the records are skipped.
                file.Seek(header.DataStart, SeekOrigin.Begin);
                // Each record is 12 bytes (X, Y, Z). For example, 2 particles occupy bytes 40 to
                // 63. A file shorter than its count makes ReadSingle throw EndOfStreamException.
                for (int i = 0; i < header.ParticlesCount; i++)
                {
                    particle particle = new particle();
                    particle.r.X = reader.ReadSingle();
                    particle.r.Y = reader.ReadSingle();
                    particle.r.Z = reader.ReadSingle();
                    particles.Add(particle);
                }
                reader.Close();
                file.Close();
            }
            return particles.ToArray();
        }

        public static void SaveA3R(particle[] particles, string filename)
        {
            A3RHeader header = new A3RHeader();
            header.ParticlesCount = particles.Length;
            // An empty array keeps the default radius of 1 and produces a 40-byte file with count
            // 0.
            if (particles.Length > 0) header.ParticleRadius = particles[0].a;

            using (var file = File.Create(filename))
            using (var writer = new BinaryWriter(file))
            {
                // The constructor set DataStart to 40, so records follow the header directly, at
                // the offset LoadA3R seeks to.
                writer.Write(header.GetBytes());
                for (int i = 0; i < particles.Length; i++)
                {
                    var particle = particles[i];
                    writer.Write(particle.r.X);
                    writer.Write(particle.r.Y);
                    writer.Write(particle.r.Z);
                }
                writer.Close();
                file.Close();
            }
        }

        private class A3RHeader
        {
            private string _fileType = "a3r";
            private int _particlesCount = 0;
            private string _version = "a";
            private int _dataStart = 0;
            private double _particleRadius = 1; // size of a particle.

            public A3RHeader()
            {
                // GetBytes runs here while _dataStart is still 0, which does not matter because
                // the returned length is fixed at 40.
                _dataStart = GetSize();
            }

            public int DataStart { get { return _dataStart; } }

            protected byte[] FileTypeBytes
            {
                get
                {
                    var encoder = new ASCIIEncoding();
                    var typeBytes = new byte[4];
                    // "a3r" fills three of the four bytes and leaves the last one zero. A type
                    // string longer than four characters would make GetBytes throw.
                    encoder.GetBytes(_fileType, 0, _fileType.Length, typeBytes, 0);
                    return typeBytes;
                }
                set
                {
                    var encoder = new ASCIIEncoding();
                    // Decoding all four bytes keeps the trailing zero as a character, e.g.
                    // "a3r\0", so the getter still yields exactly four bytes.
                    _fileType = encoder.GetString(value);
                }
            }

            public int ParticlesCount
            {
                get { return _particlesCount; }
                set { _particlesCount = value; }
            }
            protected byte[] ParticlesCountBytes
            {
                // BitConverter uses the machine's byte order, while the float records go through
                // BinaryWriter and BinaryReader.
                get { return BitConverter.GetBytes(_particlesCount); }
                set { _particlesCount = BitConverter.ToInt32(value, 0); }
            }

            protected byte[] VersionBytes
            {
                get
                {
                    var encoder = new ASCIIEncoding();
                    // "a" is written as one byte followed by eleven zero bytes.
                    var versionBytes = new byte[12];
                    encoder.GetBytes(_version, 0, _version.Length, versionBytes, 0);
                    return versionBytes;
                }
                set
                {
                    var encoder = new ASCIIEncoding();
                    _version = encoder.GetString(value);
                }
            }

            protected byte[] DataStartBytes
            {
                get { return BitConverter.GetBytes(_dataStart); }
                set { _dataStart = BitConverter.ToInt32(value, 0); }
            }

            public double ParticleRadius
            {
                get { return _particleRadius; }
                set { _particleRadius = value; }
            }
            protected byte[] ParticleRadiusBytes
            {
                get { return BitConverter.GetBytes(_particleRadius); }
                set { _particleRadius = BitConverter.ToDouble(value, 0); }
            }

            /// <summary>
            /// Always 40, the length of the array built by GetBytes.
            /// </summary>
            public int GetSize()
            {
                return GetBytes().Length;
            }

            public static A3RHeader ReadBytes(byte[] input)
            {
                var header = new A3RHeader();
                var startIndex = 0;
                // Field widths come from the getters, which always return 4, 4, 4, 12 and 8 bytes. A
                // shorter input leaves Take with too few bytes and BitConverter throws.
                header.FileTypeBytes = input.Skip(startIndex).Take(header.FileTypeBytes.Length).ToArray();
                startIndex += header.FileTypeBytes.Length;
                header.ParticlesCountBytes = input.Skip(startIndex).Take(header.ParticlesCountBytes.Length).ToArray();
                startIndex += header.ParticlesCountBytes.Length;
                header.DataStartBytes = input.Skip(startIndex).Take(header.DataStartBytes.Length).ToArray();
                startIndex += header.DataStartBytes.Length;
                header.VersionBytes = input.Skip(startIndex).Take(header.VersionBytes.Length).ToArray();
                startIndex += header.VersionBytes.Length;
                header.ParticleRadiusBytes = input.Skip(startIndex).Take(header.ParticleRadiusBytes.Length).ToArray();
                startIndex += header.ParticleRadiusBytes.Length;
                return header;
            }

            public byte[] GetBytes()
            {
                var fileTypeBytes = FileTypeBytes;
                var particlesCountBytes = ParticlesCountBytes;
                var dataStartBytes = DataStartBytes;
                var versionBytes = VersionBytes;
                var particleRadiusBytes = ParticleRadiusBytes;

                // Fields fill bytes 0 to 31 in the order type, count, data start, version, radius.
                // Bytes 32 to 39 stay zero and ReadBytes ignores them.
                var returnBytes = new byte[40];

                var copyToIndex = 0;
                fileTypeBytes.CopyTo(returnBytes, copyToIndex);
                copyToIndex += fileTypeBytes.Length;
                particlesCountBytes.CopyTo(returnBytes, copyToIndex);
                copyToIndex += particlesCountBytes.Length;
                dataStartBytes.CopyTo(returnBytes, copyToIndex);
                copyToIndex += dataStartBytes.Length;
                versionBytes.CopyTo(returnBytes, copyToIndex);
                copyToIndex += versionBytes.Length;
                particleRadiusBytes.CopyTo(returnBytes, copyToIndex);
                copyToIndex += particleRadiusBytes.Length;

                return returnBytes;
            }
        }
    }
}
