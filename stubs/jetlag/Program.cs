// Plain stand-in for the jet model program. Run in a folder, it reads the case blocks of UDF
// there (the layout Nozzle.WriteUdfFile writes), follows each jet with a simple Lagrangian
// model (the jet leaves the port at its angles, entrains ambient water, widens, dilutes, bends
// with the mean current and rises or sinks with its buoyancy) and writes SUSPEND and VISDATA in
// the layout Scenario.ReadVISData parses. Numbers are read and written in the invariant culture:
// the program writes UDF and reads the results with a decimal point (it runs with an English or
// Chinese culture), while this process starts in the Windows user's locale.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace jetlag
{
    class Program
    {
        // Same file names as StaticSettings in the program.
        const string UDFFileName = "UDF";
        const string SUSPENDFileName = "SUSPEND";
        const string VISDATAFileName = "VISDATA";

        const string VisHeader = "     X(M)      Y(M)      Z(M)      VR(M)    HANG(DEG)  VANG(DEG)  VEL(M/S) THICK(M)   DT(S)    CMAX     AVEC      DIL";

        const double g = 9.81;
        // Shear entrainment coefficient of a round jet.
        const double alpha = 0.1;

        static int Main(string[] args)
        {
            string[] lines = File.ReadAllLines(UDFFileName);
            using (StreamWriter suspend = new StreamWriter(SUSPENDFileName))
            using (StreamWriter vis = new StreamWriter(VISDATAFileName))
            {
                int i = 0;
                while (i < lines.Length)
                {
                    if (lines[i].Trim() == "") { i++; continue; }
                    string title = lines[i].Trim();
                    double[] port = Numbers(lines[i + 2]);
                    double[] current = Numbers(lines[i + 3]);
                    string[] limits = Split(lines[i + 4]);
                    double[] effluent = Numbers(lines[i + 5]);
                    int layercount = (int)effluent[0];
                    List<double[]> layers = new List<double[]>();
                    for (int l = 0; l < layercount; l++)
                    {
                        layers.Add(Numbers(lines[i + 6 + l]));
                    }
                    i += 6 + layercount;

                    RunJet(title, port[0], (int)port[1], port[2], port[3], port[4], current[0], current[1],
                        int.Parse(limits[limits.Length - 2], CultureInfo.InvariantCulture),
                        Density(effluent[1], effluent[2]), layers.OrderBy(x => x[0]).ToList(), suspend, vis);
                }
            }
            return 0;
        }

        static string[] Split(string line)
        {
            return line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static double[] Numbers(string line)
        {
            return Split(line).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// As Current.DensityEquivalent: with no temperature the value is the density itself, else
        /// it is the salinity, turned into a density (g/cm3) by a linear equation of state.
        /// </summary>
        static double Density(double value, double temperature)
        {
            if (temperature == 0) return value;
            return 1.027 * (1 - 1.7e-4 * (temperature - 10) + 7.6e-4 * (value - 35));
        }

        /// <summary>Ambient density at a depth, interpolated between the layers.</summary>
        static double AmbientDensity(List<double[]> layers, double depth)
        {
            if (layers.Count == 0) return 0;
            if (depth <= layers[0][0]) return Density(layers[0][1], layers[0][2]);
            for (int l = 1; l < layers.Count; l++)
            {
                if (depth <= layers[l][0])
                {
                    double f = (depth - layers[l - 1][0]) / (layers[l][0] - layers[l - 1][0]);
                    return (1 - f) * Density(layers[l - 1][1], layers[l - 1][2]) + f * Density(layers[l][1], layers[l][2]);
                }
            }
            return Density(layers[layers.Count - 1][1], layers[layers.Count - 1][2]);
        }

        /// <summary>
        /// Follows one jet element from the port. Coordinates are metres from the port, x along
        /// the current, z up; hangle is the jet's angle from the current, vangle above horizontal.
        /// </summary>
        static void RunJet(string title, double q, int ports, double diameter, double vangle, double portdepth,
            double ua, double hangle, int maxsteps, double rhoj, List<double[]> layers, StreamWriter suspend, StreamWriter vis)
        {
            double area = Math.PI * diameter * diameter / 4;
            double uj = q / area;
            double rhoa = AmbientDensity(layers, portdepth);
            double bottom = Math.Max(portdepth, layers.Count > 0 ? layers[layers.Count - 1][0] : portdepth);

            double h = hangle * Math.PI / 180, v = vangle * Math.PI / 180;
            double[] pos = { 0, 0, 0 };
            double[] u = { uj * Math.Cos(v) * Math.Cos(h), uj * Math.Cos(v) * Math.Sin(h), uj * Math.Sin(v) };
            double b = diameter / 2, thick = diameter, c = 1, rho = rhoj, dt = 0;
            double mass = rho * Math.PI * b * b * thick;

            List<string> rows = new List<string>();
            rows.Add(Row(pos, b, u, thick, dt, c));
            int steps = 0;
            do
            {
                double speed = Norm(u);
                dt = b / speed;
                double rhoamb = AmbientDensity(layers, portdepth - pos[2]);
                // Entrainment: the larger of shear (jet faster than the current along its axis) and
                // forced (current crossing the element), per Lagrangian jet practice.
                double along = u[0] / speed * ua;
                double across = ua * Math.Sqrt(Math.Max(0, 1 - (u[0] / speed) * (u[0] / speed)));
                double shear = 2 * Math.PI * rhoamb * b * thick * alpha * Math.Abs(speed - along) * dt;
                double forced = 2 * rhoamb * b * thick * across * dt;
                double dm = Math.Max(shear, forced);

                double m1 = mass + dm;
                double rho1 = (mass * rho + dm * rhoamb) / m1;
                double[] u1 = { (mass * u[0] + dm * ua) / m1, mass * u[1] / m1, mass * u[2] / m1 };
                u1[2] += g * (rhoamb - rho1) / rho1 * dt;
                thick *= Norm(u1) / speed;
                c *= mass / m1;
                mass = m1;
                rho = rho1;
                u = u1;
                b = Math.Sqrt(mass / (rho * Math.PI * thick));
                for (int k = 0; k < 3; k++) pos[k] += u[k] * dt;
                pos[2] = Math.Min(pos[2], portdepth);
                steps++;
                rows.Add(Row(pos, b, u, thick, dt, c));
            }
            // The jet ends at the surface, at the sea bed, where stratification traps it (it is
            // no longer lighter, or heavier, than the water around it), once it moves with the
            // current like ambient water, or at the step limit of the case.
            while (pos[2] < portdepth && portdepth - pos[2] < bottom && steps < maxsteps
                   && Math.Sign(AmbientDensity(layers, portdepth - pos[2]) - rho) == Math.Sign(rhoa - rhoj)
                   && Norm(new[] { u[0] - ua, u[1], u[2] }) > 0.01 * uj);

            double mj = q * uj;
            double gp = g * (rhoa - rhoj) / rhoa;
            double bj = gp * q;
            double lq = Math.Sqrt(area);
            double lm = Math.Sqrt(mj) / ua;
            double lb = bj / (ua * ua * ua);
            double lM = Math.Pow(mj, 0.75) / Math.Sqrt(Math.Abs(bj));

            suspend.WriteLine("1");
            suspend.WriteLine(" TITLE      " + title);
            suspend.WriteLine();
            suspend.WriteLine(Param("Total Q", q * ports, "Qj", q));
            suspend.WriteLine(" Port No. ..." + ports.ToString().PadLeft(10) + Label("Mj") + Fit(mj, 9));
            suspend.WriteLine(Param("Depth", portdepth, "Bj", bj));
            suspend.WriteLine(Param("Diameter", diameter, "lQ", lq));
            suspend.WriteLine(Param("Uj", uj, "lm", lm));
            suspend.WriteLine(Param("Ua", ua, "lb", lb));
            suspend.WriteLine(Param("dp/pa", (rhoa - rhoj) / rhoa, "lM", lM));
            suspend.WriteLine(Param("po", rhoj, "Sm", 1 / Math.Min(1, 2 * c)));
            suspend.WriteLine(Param("pa", rhoa, "Sb", 1 / c));
            suspend.WriteLine(Param("Ver. ang", vangle, "lQ/lm", lq / lm));
            suspend.WriteLine(Param("Hor. ang", hangle, "lQ/lM", lq / lM));
            suspend.WriteLine(Param("Fd", uj / Math.Sqrt(Math.Abs(gp) * diameter), "lm/lb", lm / lb));
            suspend.WriteLine(Param("Uj/Ua", uj / ua, "lM/lb", lM / lb));
            suspend.WriteLine();
            suspend.WriteLine("  NUMBER OF STEPS =" + steps.ToString().PadLeft(8));

            vis.WriteLine(title);
            vis.WriteLine(VisHeader);
            foreach (string r in rows) vis.WriteLine(r);
        }

        static double Norm(double[] u)
        {
            return Math.Sqrt(u[0] * u[0] + u[1] * u[1] + u[2] * u[2]);
        }

        /// <summary>
        /// One VISDATA row. The peak concentration is twice the element's mean, as for a Gaussian
        /// profile, but never above the effluent's own.
        /// </summary>
        static string Row(double[] pos, double b, double[] u, double thick, double dt, double c)
        {
            double horizontal = Math.Sqrt(u[0] * u[0] + u[1] * u[1]);
            double[] values = { pos[0], pos[1], pos[2], b, Math.Atan2(u[1], u[0]) * 180 / Math.PI,
                Math.Atan2(u[2], horizontal) * 180 / Math.PI, Norm(u), thick, dt, Math.Min(1, 2 * c), c, 1 / c };
            return string.Concat(values.Select(x => " " + Fit(x, 9)));
        }

        /// <summary>
        /// A SUSPEND parameter line: a 13-character label, the first value in columns 13-22, the
        /// second label up to column 44 and the second value in columns 44-52.
        /// </summary>
        static string Param(string name0, double value0, string name1, double value1)
        {
            return (" " + name0).PadRight(10) + "..." + Fit(value0, 10) + Label(name1) + Fit(value1, 9);
        }

        static string Label(string name)
        {
            return ("    " + name).PadRight(18) + "...";
        }

        /// <summary>
        /// The value right-aligned in width characters with as many decimals as fit. A value with
        /// no finite result (say a length scale in still water) is written as 0.
        /// </summary>
        static string Fit(double value, int width)
        {
            if (double.IsNaN(value) || double.IsInfinity(value)) value = 0;
            foreach (string format in new[] { "0.0000", "0.000", "0.00", "0.0", "0", "0.00E+0", "0.0E+0", "0E+0" })
            {
                string s = value.ToString(format, CultureInfo.InvariantCulture);
                if (s.Length < width) return s.PadLeft(width);
            }
            return value.ToString("0E+0", CultureInfo.InvariantCulture).PadLeft(width);
        }
    }
}
