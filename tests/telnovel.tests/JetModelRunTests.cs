using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using telnovel.datamodel;
using Xunit;

namespace telnovel.tests
{
    public class JetModelRunTests
    {
        // The program's run (OutfallControl.Run, NewDialog OK): per ambient, write UDF into its own
        // folder, run the jet model there, read VISDATA and SUSPEND back; then select the ambient.
        [Fact]
        public void RunGivesEveryNozzleAJetPerAmbient()
        {
            Scenario s = new Scenario();
            Outfall o = new Outfall { Name = "O1", Depth = 20, Density = 1.0 };
            Riser r = new Riser { Name = "R1", Height = 3, Parent = o };
            r.Nozzles.Add(new Nozzle { Name = "N1", Flow = 0.05, Diameter = 0.15, HAngle = 0, VAngle = 10, PortHeight = 2, Parent = r });
            r.Nozzles.Add(new Nozzle { Name = "N2", Flow = 0.05, Diameter = 0.15, HAngle = 180, VAngle = 10, PortHeight = 2, Parent = r });
            o.OutFallItems.Add(r);
            o.OutFallItems.Add(new Nozzle { Name = "N3", Flow = 0.1, Diameter = 0.2, HAngle = 45, VAngle = 0, PortHeight = 1, Parent = o });
            s.Outfalls.Add(o);
            AmbientCondition ac = new AmbientCondition { Name = "#1" };
            for (int i = 0; i < 2; i++)
            {
                Ambient a = new Ambient(3600 * i, 30 + 60 * i);
                a.Currents.Add(new Current(0, 1.020, 0.1 + 0.2 * i, 0, a));
                a.Currents.Add(new Current(25, 1.025, 0.05, 0, a));
                ac.Ambients.Add(a);
            }
            s.AmbientConditions.Add(ac);

            s.CleanupTimeInstanceJets();
            string run = Path.Combine(Path.GetTempPath(), "telnovel-" + Guid.NewGuid().ToString("N"));
            foreach (Ambient a in ac.Ambients)
            {
                string folder = Path.Combine(run, a.TimeInstance.ToString());
                Directory.CreateDirectory(folder);
                s.WriteUdfFile(Path.Combine(folder, "UDF"), null, ac.Ambients.IndexOf(a), ac);
                ProcessStartInfo info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet",
                    "\"" + Path.Combine(AppContext.BaseDirectory, "jetlag.dll") + "\"");
                info.WorkingDirectory = folder;
                info.UseShellExecute = false;
                using (Process p = Process.Start(info))
                {
                    p.WaitForExit();
                    Assert.Equal(0, p.ExitCode);
                }
                s.ReadVISData(Path.Combine(folder, "VISDATA"), Path.Combine(folder, "SUSPEND"), 0, false, s.MaxTimeStep);
            }
            s.RecusiveSetJetIndex(1);

            Nozzle[] nozzles = r.Nozzles.Append((Nozzle)o.OutFallItems[1]).ToArray();
            foreach (Nozzle n in nozzles)
            {
                Assert.Equal(2, n.TimeInstanceJets.Count);
                Assert.Same(n.TimeInstanceJets[1], n.Jet);
                Assert.NotSame(n.TimeInstanceJets[0], n.Jet);
                Assert.Equal(n.Name, n.Jet.Name);
                Assert.True(n.Jet.JetDiscs.Count >= 2);
                Assert.Equal(n.Jet.NoOfSteps + 1, n.Jet.JetDiscs.Count);
            }
            Directory.Delete(run, true);
        }
    }
}
