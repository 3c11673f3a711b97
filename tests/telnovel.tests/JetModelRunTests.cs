/*
 * Integration test that runs the external jet model once per ambient time instance and checks that
 * every nozzle ends up with one jet per ambient. It writes a UDF file into a temp folder for each
 * time instance, starts jetlag.dll through dotnet in that folder, and reads VISDATA and SUSPEND
 * back into the scenario.
 */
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
            Scenario s = DataModelTests.MakeScenario();
            AmbientCondition ac = s.AmbientConditions[0];
            // The cloned ambient gets a new time and direction, so the condition holds two
            // distinct ambients and two jets per nozzle are expected.
            Ambient later = ac.Ambients[0].Clone();
            later.TimeInstance = 3600;
            later.Direction = 90;
            ac.Ambients.Add(later);
            Outfall o = s.Outfalls[0];
            Riser r = (Riser)o.OutFallItems[0];

            s.CleanupTimeInstanceJets();
            string run = Path.Combine(Path.GetTempPath(), "telnovel-" + Guid.NewGuid().ToString("N"));
            foreach (Ambient a in ac.Ambients)
            {
                // Each ambient has its own folder named after its time instance, so the runs do
                // not overwrite each other's files.
                string folder = Path.Combine(run, a.TimeInstance.ToString());
                Directory.CreateDirectory(folder);
                s.WriteUdfFile(Path.Combine(folder, "UDF"), null, ac.Ambients.IndexOf(a), ac);
                // Uses DOTNET_HOST_PATH when it is set, and otherwise falls back to dotnet on the
                // PATH.
                ProcessStartInfo info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet",
                    "\"" + Path.Combine(AppContext.BaseDirectory, "jetlag.dll") + "\"");
                // The jet model reads UDF from and writes VISDATA and SUSPEND to this working
                // directory.
                info.WorkingDirectory = folder;
                info.UseShellExecute = false;
                using (Process p = Process.Start(info))
                {
                    p.WaitForExit();
                    Assert.Equal(0, p.ExitCode);
                }
                s.ReadVISData(Path.Combine(folder, "VISDATA"), Path.Combine(folder, "SUSPEND"), 0, false, s.MaxTimeStep);
            }
            // Index 1 is the second ambient, the one added at 3600, and its jet is what the checks
            // below expect in Nozzle.Jet.
            s.RecursiveSetJetIndex(1);

            Nozzle[] nozzles = r.Nozzles.Append((Nozzle)o.OutFallItems[1]).ToArray();
            foreach (Nozzle n in nozzles)
            {
                Assert.Equal(2, n.TimeInstanceJets.Count);
                Assert.Same(n.TimeInstanceJets[1], n.Jet);
                Assert.NotSame(n.TimeInstanceJets[0], n.Jet);
                Assert.Equal(n.Name, n.Jet.Name);
                Assert.True(n.Jet.JetDiscs.Count >= 2);
                // A jet of N steps has N + 1 discs; for example, 4 steps give 5 discs.
                Assert.Equal(n.Jet.NoOfSteps + 1, n.Jet.JetDiscs.Count);
            }
            Directory.Delete(run, true);
        }
    }
}
