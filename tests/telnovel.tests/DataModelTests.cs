/*
 * Tests for the scenario data model. Each test builds its own scenario with MakeScenario and
 * writes only into its own fresh temp folder from TempDir, so tests share no files. The tests
 * cover saving and loading VJX files, writing the UDF input, and reading VISDATA and SUSPEND
 * output back onto nozzles. They also cover depth validation, default naming, density, flow sums,
 * cloning and failure cases. Tests that switch to a comma-decimal culture restore the old one in a
 * finally block, so a failed assertion cannot leak it into other tests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using telnovel.datamodel;
using Xunit;

namespace telnovel.tests
{
    public class DataModelTests
    {
        // One outfall "O1" at 20 m: riser "R1" (height 3) with nozzles "N1", "N2", and a bare nozzle "N3".
        internal static Scenario MakeScenario()
        {
            Scenario s = new Scenario();
            Outfall o = new Outfall { Name = "O1", Depth = 20, Density = 1.0, Temperature = 15 };
            Riser r = new Riser { Name = "R1", Height = 3, Parent = o };
            r.Nozzles.Add(new Nozzle { Name = "N1", Flow = 0.5, Diameter = 0.2, HAngle = 0, VAngle = 10, PortHeight = 2, Parent = r });
            r.Nozzles.Add(new Nozzle { Name = "N2", Flow = 0.25, Diameter = 0.2, HAngle = 180, VAngle = 10, PortHeight = 2, Parent = r });
            o.OutFallItems.Add(r);
            o.OutFallItems.Add(new Nozzle { Name = "N3", Flow = 1.0, Diameter = 0.3, HAngle = 45, VAngle = 0, PortHeight = 1.5, Parent = o });
            s.Outfalls.Add(o);

            // The 30 given to Ambient is the value the UDF test subtracts from 90 when it derives
            // a nozzle's angle relative to the current.
            AmbientCondition ac = new AmbientCondition { Name = "#1" };
            Ambient a = new Ambient(0, 30);
            // Layers at depths 0 and 25 make MaxDepth 25. Their third values, 0.1 and 0.3, average
            // to the 0.2 mean speed the UDF test expects.
            a.Currents.Add(new Current(0, 1.020, 0.1, 15, a));
            a.Currents.Add(new Current(25, 1.025, 0.3, 10, a));
            ac.Ambients.Add(a);
            s.AmbientConditions.Add(ac);
            return s;
        }

        static string TempDir()
        {
            // A new GUID in "N" form gives each call a separate folder, so parallel or repeated
            // runs never overwrite each other's files.
            string d = Path.Combine(Path.GetTempPath(), "telnovel-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        [Fact]
        public void SaveThenOpenVjxRebuildsParents()
        {
            string file = Path.Combine(TempDir(), "s.vjx");
            Scenario.SaveVJX(MakeScenario(), file);

            // Loading must rebuild the Parent back-links, which the Same assertions below check.
            Scenario s = Scenario.LoadVJX(file);

            Outfall o = s.Outfalls.Single();
            Riser r = (Riser)o.OutFallItems[0];
            Assert.Same(o, r.Parent);
            Assert.Same(r, r.Nozzles[1].Parent);
            Assert.Same(o, o.OutFallItems[1].Parent);
            Assert.Equal(0.2, r.Nozzles[0].Diameter);
            Ambient a = s.AmbientConditions.Single().Ambients.Single();
            Assert.Same(a, a.Currents[0].Parent);
            Assert.Same(s.AmbientConditions[0], a.AmbientCondition);
            // MaxDepth comes from the deepest layer, 25, not from the 30 passed to the Ambient
            // constructor.
            Assert.Equal(25, a.MaxDepth);
        }

        [Fact]
        public void OpeningAFileWithoutConditionsGivesThePlaceholder()
        {
            Scenario old = MakeScenario();
            // This mimics an older file: ambients sit directly on Scenario.Ambients and there are
            // no conditions.
            old.Ambients.Add(old.AmbientConditions[0].Ambients[0]);
            old.AmbientConditions.Clear();
            string file = Path.Combine(TempDir(), "old.vjx");
            Scenario.SaveVJX(old, file);

            Scenario s = Scenario.LoadVJX(file);

            AmbientCondition ac = s.AmbientConditions.Single();
            Assert.Equal("#1", ac.Name);
            // The loader wraps the old list in a placeholder condition named "#1" that shares the
            // same list instead of copying it.
            Assert.Same(s.Ambients, ac.Ambients);
            Assert.Equal(25, ac.Ambients[0].MaxDepth);
        }

        [Fact]
        public void WriteUdfFileWritesOneBlockPerNozzle()
        {
            Scenario s = MakeScenario();
            string file = Path.Combine(TempDir(), "UDF");
            // a null layer is not written, and a comma-decimal culture does not change the numbers
            s.AmbientConditions[0].Ambients[0].Currents.Add(null);
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // ErrorPaths passes 1 here instead of 0 and expects no file to be written.
                s.WriteUdfFile(file, null, 0, s.AmbientConditions[0]);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            string[] lines = File.ReadAllLines(file);
            // Block names join outfall, riser and nozzle names with "-". A bare nozzle such as N3
            // skips the riser part.
            Assert.Equal(new[] { "O1-R1-N1", "O1-R1-N2", "O1-N3" }, lines.Where(l => l.StartsWith("O1-")).ToArray());
            int n3 = Array.IndexOf(lines, "O1-N3");
            // flow, 1, diameter, vertical angle, port depth = outfall depth - port height
            Assert.Equal(new[] { 1.0, 1, 0.3, 0, 18.5 }, lines[n3 + 2].Split(' ').Select(v => double.Parse(v, CultureInfo.InvariantCulture)));
            // mean speed, horizontal angle relative to the current: 45 - (90 - 30)
            Assert.Equal(new[] { 0.2, -15, 999 }, lines[n3 + 3].Split(' ').Select(v => double.Parse(v, CultureInfo.InvariantCulture)));
            // The layer count is 2 although the list holds three entries, because the null one is
            // skipped.
            Assert.Equal(2, int.Parse(lines[n3 + 5].Split(' ')[0]));
            // N3's block is the last one. Its two layer rows at n3+6 and n3+7 end the file.
            Assert.Equal(lines.Length, n3 + 8);
        }

        static string Param(string name, double v0, double v1)
        {
            // Fixed-width row: the name is padded to 10, then "...", the first value with four
            // decimals in 10 columns, 21 spaces, and the second value with three decimals in 9
            // columns.
            return (" " + name).PadRight(10) + "..." + v0.ToString("0.0000").PadLeft(10) + new string(' ', 21) + v1.ToString("0.000").PadLeft(9);
        }

        static IEnumerable<string> SuspendBlock(string title, double depth, double hang)
        {
            // Each block opens with "1". The TITLE line carries the same nozzle path that names
            // the VISDATA section.
            yield return "1";
            yield return " TITLE      " + title;
            yield return Param("Total Q", 1.75, 0.5);
            yield return Param("Depth", depth, 0.1);
            // The reader takes Depth and HAng from the first values of these rows. It also takes
            // 0.7, the second value of the Hor. ang row, as LQ_LM.
            yield return Param("Hor. ang", hang, 0.7);
            yield return "  NUMBER OF STEPS =       2";
        }

        static string DiscRow(double x, double y, double z, double r)
        {
            // These are twelve values, one per header column; only the first four (position and
            // radius) vary between rows.
            double[] v = { x, y, z, r, 0, 10, 1.5, 0.2, 1, 0.5, 0.4, 2 };
            return string.Concat(v.Select(d => d.ToString("0.000").PadLeft(10)));
        }

        [Fact]
        public void ReadVisDataAttachesJetsToTheirNozzles()
        {
            Scenario s = MakeScenario();
            string dir = TempDir();
            File.WriteAllLines(Path.Combine(dir, "SUSPEND"),
                SuspendBlock("O1-R1-N1", 17, -60).Concat(SuspendBlock("O1-N3", 18.5, -15)));
            string header = "     X(M)      Y(M)      Z(M)      VR(M)    HANG(DEG)  VANG(DEG)  VEL(M/S) THICK(M)   DT(S)    CMAX     AVEC      DIL";
            File.WriteAllLines(Path.Combine(dir, "VISDATA"), new[] {
                "O1-R1-N1", header, DiscRow(0, 0, -17, 0.1), DiscRow(1, 2, -16, 0.3),
                "O1-N3", header, DiscRow(5, 0, -18.5, 0.15) });

            // the model writes dot decimals, whatever the user's culture
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Sections are matched to nozzles by path. N2 has no section, so its Jet stays
                // null.
                s.ReadVISData(Path.Combine(dir, "VISDATA"), Path.Combine(dir, "SUSPEND"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            s.RecursiveSetJetIndex(0);

            Riser r = (Riser)s.Outfalls[0].OutFallItems[0];
            Jet j1 = r.Nozzles[0].Jet;
            // The jet takes the nozzle's own name, not the full path.
            Assert.Equal("N1", j1.Name);
            Assert.Equal(2, j1.JetDiscs.Count);
            Assert.Equal(17, j1.Depth);
            Assert.Equal(-60, j1.HAng);
            Assert.Equal(0.7, j1.LQ_LM);
            Assert.Equal(2, j1.NoOfSteps);
            // file Y becomes display -Z and file Z becomes display Y
            Assert.Equal(-16, j1.JetDiscs[1].CenterY);
            Assert.Equal(-2, j1.JetDiscs[1].CenterZ);
            Assert.Null(r.Nozzles[1].Jet);
            Jet j3 = ((Nozzle)s.Outfalls[0].OutFallItems[1]).Jet;
            Assert.Equal(18.5, j3.Depth);
            Assert.Equal(-15, j3.HAng);
            Assert.Single(j3.JetDiscs);
        }

        [Fact]
        public void NozzlesBelowTheAmbientAreFlagged()
        {
            Scenario s = MakeScenario();
            Assert.Equal(Scenario.ValidateError.ErrNone, s.ParameterValidResult(0));

            // At 30 m every nozzle sits deeper than the ambient's 25 m maximum.
            s.Outfalls[0].Depth = 30;

            Assert.Equal(Scenario.ValidateError.ErrDepth, s.ParameterValidResult(0));
            // Riser nozzles use the riser height, so N1 and N2 give 30 - 3 = 27. The bare N3 uses
            // its port height: 30 - 1.5 = 28.5.
            Assert.Equal(new[] { 27.0, 27.0, 28.5 }, s.AbnormalDepthNozzles.Select(kv => kv.Value));
            // The key is a format string with placeholders, each followed by the item name in
            // parentheses.
            Assert.Equal("{0}(O1)-{1}(R1)-{2}(N1)", s.AbnormalDepthNozzles[0].Key);
        }

        [Fact]
        public void NewItemNamesTakeTheLowestFreeNumber()
        {
            Scenario s = MakeScenario();
            ((Riser)s.Outfalls[0].OutFallItems[0]).Nozzles[0].Name = "#1";
            ((Nozzle)s.Outfalls[0].OutFallItems[1]).Name = "#3";

            // The outfall and the riser are named O1 and R1, so "#1" is free for both. Nozzle
            // names "#1" and "#3" are taken, so the lowest free number is 2.
            Assert.Equal("#1", s.GetNewItemName(OutfallObjectType.Outfall));
            Assert.Equal("#1", s.GetNewItemName(OutfallObjectType.Riser));
            Assert.Equal("#2", s.GetNewItemName(OutfallObjectType.Nozzle));
            // The leading space is ignored when matching, so " #1" still blocks "#1".
            s.Outfalls[0].Name = " #1";
            Assert.Equal("#2", s.GetNewItemName(OutfallObjectType.Outfall));
        }

        [Fact]
        public void DensityEquivalentFromSalinityAndTemperature()
        {
            // Salinity 35 at 10 degrees: sea water of about 1.0270 g/cm3; no temperature keeps the value.
            Assert.Equal(1.0270, new Current(0, 35, 0, 10, null).DensityEquivalent, 3);
            // With temperature 0, the second argument comes back unchanged.
            Assert.Equal(35, new Current(0, 35, 0, 0, null).DensityEquivalent);
        }

        [Fact]
        public void TotalFlowSumsRisersAndBareNozzles()
        {
            Outfall o = MakeScenario().Outfalls[0];
            // The riser's flow is 0.5 + 0.25. The outfall's flow adds the bare nozzle's 1.0.
            Assert.Equal(0.75, ((Riser)o.OutFallItems[0]).TotalFlow);
            Assert.Equal(1.75, o.TotalFlow);
        }

        [Fact]
        public void ClonesAreDeepAndReparented()
        {
            Scenario s = MakeScenario();
            AmbientCondition ac = s.AmbientConditions[0].Clone();
            Ambient a = ac.Ambients[0];
            Assert.NotSame(s.AmbientConditions[0].Ambients[0], a);
            Assert.Same(a, a.Currents[1].Parent);
            // Changing the clone's layer moves only the clone's MaxDepth, which proves the layers
            // were copied.
            a.Currents[1].Depth = 40;
            Assert.Equal(40, a.MaxDepth);
            Assert.Equal(25, s.AmbientConditions[0].Ambients[0].MaxDepth);

            Riser r = (Riser)s.Outfalls[0].OutFallItems[0];
            Riser rc = r.Clone();
            // A cloned riser gets no name. Its nozzles point back to the clone, and their flow is
            // kept.
            Assert.Null(rc.Name);
            Assert.Same(rc, rc.Nozzles[0].Parent);
            Assert.Equal(0.75, rc.TotalFlow);
        }

        [Fact]
        public void ErrorPaths()
        {
            string dir = TempDir();
            // A missing file gives null instead of throwing.
            Assert.Null(Scenario.LoadVJX(Path.Combine(dir, "missing.vjx")));

            Scenario s = MakeScenario();
            string file = Path.Combine(dir, "UDF");
            s.WriteUdfFile(file, null, 1, s.AmbientConditions[0]);
            Assert.False(File.Exists(file));
        }
    }
}
