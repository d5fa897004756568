/*
 * Each test saves particles to a fresh temp file with A3RHelper.SaveA3R, then checks the raw bytes
 * or reads them back with LoadA3R. Two tests rewrite header fields in place, showing that LoadA3R
 * follows the header's data offset and particle count rather than the file length.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using a3r;
using Xunit;

namespace RalsaVel.Tests
{
    public class A3RHelperTests
    {
        static particle At(float x, float y, float z)
        {
            return new particle { r = new Vector3(x, y, z) };
        }

        static string TempFile()
        {
            // A new GUID name on each call keeps every test's file apart.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".a3r");
        }

        [Fact]
        public void SaveA3RWritesHeaderThenTwelveBytesAParticle()
        {
            string file = TempFile();
            A3RHelper.SaveA3R(new[] { At(1, 2, 3), At(-4, 5.5f, 6) }, file);

            byte[] bytes = File.ReadAllBytes(file);
            // 40 header bytes plus 12 bytes (three floats) for each of the 2 particles gives 64.
            Assert.Equal(64, bytes.Length);
            Assert.Equal("a3r", System.Text.Encoding.ASCII.GetString(bytes, 0, 3));
            Assert.Equal(2, BitConverter.ToInt32(bytes, 4));
            Assert.Equal(40, BitConverter.ToInt32(bytes, 8));
            Assert.Equal(new[] { 1, 2, 3, -4, 5.5f, 6 }, Enumerable.Range(0, 6).Select(i => BitConverter.ToSingle(bytes, 40 + 4 * i)));
            Assert.Equal(new[] { new Vector3(1, 2, 3), new Vector3(-4, 5.5f, 6) }, A3RHelper.LoadA3R(file).Select(p => p.r));
        }

        [Fact]
        public void LoadA3RReadsFromTheHeadersDataStart()
        {
            string file = TempFile();
            A3RHelper.SaveA3R(new[] { At(7, 8, 9) }, file);
            byte[] bytes = File.ReadAllBytes(file);
            // Put 12 bytes of padding between the header and the data, and say so in the header.
            byte[] moved = bytes.Take(40).Concat(Enumerable.Repeat((byte)0xFF, 12)).Concat(bytes.Skip(40)).ToArray();
            // The data offset at byte 8 becomes 40 + 12 = 52, which points past the padding.
            BitConverter.GetBytes(52).CopyTo(moved, 8);
            File.WriteAllBytes(file, moved);

            particle[] particles = A3RHelper.LoadA3R(file);
            Assert.Equal(new Vector3(7, 8, 9), Assert.Single(particles).r);
        }

        [Fact]
        public void LoadA3RGivesEmptyForNoParticlesAndFailsOnTooFew()
        {
            string file = TempFile();
            A3RHelper.SaveA3R(new particle[0], file);
            Assert.Empty(A3RHelper.LoadA3R(file));

            A3RHelper.SaveA3R(new[] { At(1, 2, 3) }, file);
            byte[] bytes = File.ReadAllBytes(file);
            // The header now says 2 particles while the file holds only one, so reading the second
            // one runs past the end.
            BitConverter.GetBytes(2).CopyTo(bytes, 4);
            File.WriteAllBytes(file, bytes);
            Assert.Throws<EndOfStreamException>(() => A3RHelper.LoadA3R(file));
        }
    }
}
