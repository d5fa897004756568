using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using a3r;
using Xunit;

namespace RalsaVel.Tests
{
    /// <summary>
    /// Starts the built viewer under the X display of the test run (xvfb-run), in a folder holding
    /// the test's own 00000.a3r, and looks at its window through xwd and xdotool as a user would.
    /// The tests of this class run one after another.
    /// </summary>
    public class ViewerTests : IDisposable
    {
        Process viewer;
        string window;

        void Start(params Vector3[] positions)
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            A3RHelper.SaveA3R(positions.Select(r => new particle { r = r }).ToArray(), Path.Combine(folder, "00000.a3r"));
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "RalsaVel.dll")) { WorkingDirectory = folder };
            viewer = Process.Start(start);
            window = System.Text.Encoding.ASCII.GetString(Run("timeout", "30 xdotool search --sync --onlyvisible --pid " + viewer.Id)).Trim();
            // A viewer that dies before its window shows leaves no window id, and Shot then fails.
            // Wait for the first frame that shows anything.
            for (int i = 0; i < 100 && Lit(Shot()) == 0; i++) Thread.Sleep(100);
        }

        /// <summary>Runs a tool of the X display and gives what it printed.</summary>
        static byte[] Run(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, arguments) { RedirectStandardOutput = true };
            using (var process = Process.Start(start))
            using (var output = new MemoryStream())
            {
                process.StandardOutput.BaseStream.CopyTo(output);
                process.WaitForExit();
                return output.ToArray();
            }
        }

        void Keys(string xdotoolKeys)
        {
            Run("xdotool", "windowfocus --sync " + window + " " + xdotoolKeys);
            Thread.Sleep(500);
        }

        /// <summary>The brightest of red, green and blue for each pixel of the window, read from xwd.</summary>
        byte[] Shot()
        {
            byte[] xwd = Run("xwd", "-silent -id " + window);
            // The header is 32-bit big-endian fields; 11 is bits per pixel, 14-16 the colour masks.
            Func<int, uint> field = i => (uint)((xwd[4 * i] << 24) | (xwd[4 * i + 1] << 16) | (xwd[4 * i + 2] << 8) | xwd[4 * i + 3]);
            Assert.Equal(32u, field(11));
            uint colours = field(14) | field(15) | field(16);
            int data = (int)(field(0) + 12 * field(19));
            return Enumerable.Range(0, (xwd.Length - data) / 4)
                .Select(pixel => BitConverter.GetBytes(BitConverter.ToUInt32(xwd, data + 4 * pixel) & colours).Max())
                .ToArray();
        }

        static bool IsLit(byte[] shot, int pixel)
        {
            return shot[pixel] > 48;
        }

        static int Lit(byte[] shot)
        {
            return Enumerable.Range(0, shot.Length).Count(pixel => IsLit(shot, pixel));
        }

        [Fact]
        public void ShowsOneBallPerParticleAimedAtTheirMean()
        {
            Start(new Vector3(10, 14, 30), new Vector3(10, 20, 30), new Vector3(10, 26, 30));

            byte[] shot = Shot();
            Assert.Equal(640 * 480, shot.Length);
            // The middle particle is the mean: its ball is at the centre, the others above and below it.
            Assert.True(IsLit(shot, 240 * 640 + 320));
            Assert.Contains(Enumerable.Range(0, 200 * 640), pixel => IsLit(shot, pixel));
            Assert.Contains(Enumerable.Range(280 * 640, 200 * 640), pixel => IsLit(shot, pixel));
            Assert.InRange(Lit(shot), 1, 640 * 480 / 20);
        }

        [Fact]
        public void KeysMoveTheView()
        {
            Start(new Vector3(0, 0, -20), new Vector3(0, 0, 20), new Vector3(0, 10, 0));
            byte[] before = Shot();

            Keys("keydown Up sleep 0.2 keyup Up");
            byte[] nearer = Shot();
            Assert.True(Lit(nearer) > Lit(before) * 3 / 2, Lit(before) + " lit pixels, then " + Lit(nearer));

            Keys("keydown Right sleep 0.5 keyup Right");
            Assert.NotEqual(nearer, Shot());
        }

        [Fact]
        public void EscapeEndsTheProgram()
        {
            Start(new Vector3(1, 2, 3));

            Keys("keydown Escape sleep 0.2 keyup Escape");
            Assert.True(viewer.WaitForExit(10000));
            Assert.Equal(0, viewer.ExitCode);
        }

        public void Dispose()
        {
            if (!viewer.HasExited) viewer.Kill();
            viewer.WaitForExit();
            viewer.Dispose();
        }
    }
}
