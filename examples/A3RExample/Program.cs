using System;
using System.Globalization;
using a3r;

namespace A3RExample
{
    /// <summary>
    /// Writes the x y z triples given after the file name as particles with SaveA3R, reads the file
    /// back with LoadA3R and prints each position read, one a line.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            string filename = args[0];
            particle[] particles = new particle[(args.Length - 1) / 3];
            for (int i = 0; i < particles.Length; i++)
            {
                particles[i] = new particle();
                particles[i].r.X = float.Parse(args[1 + 3 * i]);
                particles[i].r.Y = float.Parse(args[2 + 3 * i]);
                particles[i].r.Z = float.Parse(args[3 + 3 * i]);
            }

            A3RHelper.SaveA3R(particles, filename);

            foreach (particle particle in A3RHelper.LoadA3R(filename))
                Console.WriteLine(particle.r.X + " " + particle.r.Y + " " + particle.r.Z);
        }
    }
}
