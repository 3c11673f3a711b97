/*
 * Holds a whole project in memory: outfalls with their risers and nozzles, ambient profiles
 * grouped into ambient conditions, and a few run settings. It moves that project to and from XML.
 * LoadVJX deserializes a file and then PostProcess sets the parent links and per-ambient values
 * the loaded objects need, so a scenario read by any other route should also go through
 * PostProcess. WriteUdfFile writes the outfalls to a file for one chosen ambient. ReadVISData
 * later reads two result files, builds one Jet with its discs per result block, and asks every
 * outfall to match each jet to a nozzle. The remaining methods check nozzle depths against the
 * ambients, produce unused default names and pass per-jet state changes down to the outfalls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace telnovel.datamodel
{
    /// <summary>
    /// The two settings of DensityMode; a new Scenario starts with Density, and the choice is saved
    /// as an XML attribute.
    /// </summary>
    public enum AmbientDensityMode
    {
        Density,
        SalinityTemperature
    }

    /// <summary>
    /// Saved and loaded with XmlSerializer by SaveVJX and LoadVJX; MaxTimeStep and IsContinuousMode
    /// are XmlIgnore, so after LoadVJX they hold their defaults of 1500 and false.
    /// </summary>
    [Serializable]
    public class Scenario: INotifyPropertyChanged
    {
        /// <summary>
        /// The three collections start empty rather than null, so a new Scenario can be enumerated
        /// and filled before anything is loaded.
        /// </summary>
        private ObservableCollection<Ambient> _ambients = new ObservableCollection<Ambient>();
        private ObservableCollection<AmbientCondition> _ambientconditions = new ObservableCollection<AmbientCondition>();
        private ObservableCollection<Outfall> _outfalls = new ObservableCollection<Outfall>();

        private bool _isContinuousMode;

        /// <summary>
        /// Default limit of 1500; it is not written to XML, and its setter raises no change
        /// notification.
        /// </summary>
        private int _maxTimeStep = 1500;
        [XmlIgnore]
        public int MaxTimeStep
        {
            get { return _maxTimeStep; }
            set { _maxTimeStep = value; }
        }
        
        /// <summary>
        /// Replacing the collection raises PropertyChanged for Ambients; adding or removing items
        /// does not, since the ObservableCollection reports those changes itself. PostProcess hands
        /// this collection to a placeholder condition when a file has no ambient conditions.
        /// </summary>
        public ObservableCollection<Ambient> Ambients
        {
            get{return _ambients;}
            set{
                _ambients = value;
                NotifyPropertyChanged("Ambients");
            }
        }

        public ObservableCollection<AmbientCondition> AmbientConditions
        {
            get{ return _ambientconditions; }
            set{
                _ambientconditions = value;
                NotifyPropertyChanged("AmbientConditions");
            }
        }

        public ObservableCollection<Outfall> Outfalls
        {
            get{return _outfalls;}
            set{
                _outfalls = value;
                NotifyPropertyChanged("Outfalls");
            }
        }

        /// <summary>
        /// Not saved and not notified; WriteUdfFile passes it to each outfall's writer when writing
        /// all outfalls or one outfall, but passes false when a single nozzle is written.
        /// </summary>
        [XmlIgnore]
        public bool IsContinuousMode
        {
            get { return _isContinuousMode; }
            set { _isContinuousMode = value; }
        }

        private AmbientDensityMode _densitymode = AmbientDensityMode.Density;
        [XmlAttribute]
        public AmbientDensityMode DensityMode
        {
            get { return _densitymode; }
            set
            {
                _densitymode = value;
                NotifyPropertyChanged("DensityMode");
            }
        }

        /// <summary>
        /// Starts at -4 and is written as an XML attribute, so a loaded file keeps its own value.
        /// </summary>
        private int _minconcorder = -4;

        [XmlAttribute]
        public int MinConcOrder
        {
            get { return _minconcorder; }
            set { 
                _minconcorder = value;
                NotifyPropertyChanged("MinConcOrder");
            }
        }

        /// <summary>
        /// Raises PropertyChanged with the given property name; with no subscribers the event is
        /// null and nothing happens.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public static void SaveVJX(Scenario theScenario, string path)
        {
            // Riser and Nozzle are passed as extra types so the serializer can write the items of
            // each outfall's OutFallItems as those types.
            XmlSerializer serializer = new XmlSerializer(theScenario.GetType(), new Type[]{typeof(Riser), typeof(Nozzle)});

            try
            {
                // StreamWriter on a path creates the file or overwrites an existing one; the using
                // block closes it even when Serialize throws, and the exception then goes on to
                // the caller.
                using (TextWriter textWriter = new StreamWriter(path))
                {
                    serializer.Serialize(textWriter, theScenario);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Writes to a writer the caller owns; it is not closed here, so closing it stays with the
        /// caller.
        /// </summary>
        public static void SaveVJX(Scenario theScenario, TextWriter writer)
        {
            XmlSerializer serializer = new XmlSerializer(theScenario.GetType(), new Type[] { typeof(Riser), typeof(Nozzle) });

            try
            {
                serializer.Serialize(writer, theScenario);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Sets state after loading: items point up to their outfalls, riser nozzles point up to
        /// their riser, a file with no ambient conditions gets one, and each ambient gets its
        /// currents' parents, its max depth and its owning condition. A null scenario, which
        /// LoadVJX produces for a missing file, is returned unchanged.
        /// </summary>
        public static Scenario PostProcess(Scenario s)
        {
            if (s != null)
            {
                // Go through all the nozzles and set them up
                // with the coresponding correct parents;
                foreach (Outfall o in s.Outfalls)
                {
                    foreach (OutFallItem oi in o.OutFallItems)
                    {
                        // Every item, riser or bare nozzle, points back to its outfall; a riser's
                        // nozzles then point to the riser, giving a chain of two or three levels.
                        oi.Parent = o;
                        if (oi is Riser)
                        {
                            foreach (Nozzle n in (oi as Riser).Nozzles)
                            {
                                n.Parent = oi;
                            }
                        }
                    }
                }

                // Compatibility - for older versions pre 1.3 pre master release
                // Condition didn't exist, so this creates a place holder one;
                if (s.AmbientConditions.Count == 0)
                {
                    // The placeholder is named #1, the same form GetNewItemName produces, and
                    // takes the scenario's top-level Ambients, so the loop below handles those
                    // ambients like any other condition's.
                    AmbientCondition ac = new AmbientCondition();
                    ac.Name = "#1";
                    ac.Ambients = s.Ambients;
                    s.AmbientConditions.Add(ac);
                }

                // Runs after the placeholder is added, so every ambient reached here belongs to
                // some condition.
                foreach (AmbientCondition ac in s.AmbientConditions)
                {
                    foreach (Ambient a in ac.Ambients)
                    {
                        foreach (Current c in a.Currents)
                        {
                            c.Parent = a;
                        }
			            a.FindMaxDepth();
                        a.AmbientCondition = ac;
                    }
                    // Raised once per condition after all its ambients are linked, so listeners
                    // re-read TotalTimeinSeconds with the links already in place.
                    ac.NotifyPropertyChanged("TotalTimeinSeconds");
                }

                return s;
            }
            return s;
        }

        /// <summary>
        /// A missing file raises no exception: theScenario stays null and PostProcess returns null,
        /// so callers must check the result. A file that exists but does not parse throws from
        /// Deserialize, and that exception goes on to the caller.
        /// </summary>
        public static Scenario LoadVJX(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Scenario), new Type[] { typeof(Riser), typeof(Nozzle) });

            try
            {
                Scenario theScenario = null;

                if (File.Exists(path))
                {
                    using (FileStream readScenario = File.OpenRead(path))
                    {
                        theScenario = (Scenario)serializer.Deserialize(readScenario);
                    }
                }
                return PostProcess(theScenario);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Writes the outfall data for one ambient of the given condition into a new file at
        /// filelocation. inObj picks the scope: null writes every outfall, a Nozzle writes only
        /// that nozzle, and an Outfall writes only that outfall.
        /// </summary>
        public void WriteUdfFile(string filelocation, object inObj, int ambientindex, AmbientCondition ac)
        {
            // An index past the end returns before the old file is touched, so an existing file is
            // left as it was; a negative index is not caught here and fails on the indexer.
            if (ambientindex >= ac.Ambients.Count) return;
            
            // We need to get a current ambient for the outfall, to provide appropriate
            // speed for calculation centerline velocity of the jet.
            Ambient ambient = ac.Ambients[ambientindex];

            try
            {
                // The old file is deleted first, so with FileMode.OpenOrCreate the write starts
                // from an empty file rather than overwriting the start of a longer one.
                if (File.Exists(filelocation))
                {
                    File.Delete(filelocation);
                }
                using (FileStream fs = new FileStream(filelocation, FileMode.OpenOrCreate))
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    // A Nozzle is written with the first outfall, null and false, so Outfalls must
                    // not be empty in that case; an inObj of any other type leaves the new file
                    // empty.
                    if (inObj == null)
                    {
                        // Write all the nozzles in the riser risers

                        foreach (Outfall o in Outfalls)
                        {
                            // When ambient is null no outfall is written and the new file stays
                            // empty.
                            if (ambient != null)
                            {
                                o.WriteUdfFile(sw, ambient, _isContinuousMode);
                            }
                        }
                    }
                    else if (inObj is Nozzle)
                    {
                        // Just write the nozzle
                        (inObj as Nozzle).WriteUdfFile(sw, Outfalls.First(), ambient, null, false);
                    }
                    else if (inObj is Outfall)
                    {
                        (inObj as Outfall).WriteUdfFile(sw, ambient, _isContinuousMode);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reads two files: the summary file holds one parameter block per jet, keyed by its TITLE,
        /// and the vis data file holds the disc rows per jet. selectedAmbientIndex and
        /// isSelectedTimeInstanceJet are not used.
        /// </summary>
        public void ReadVISData(string visdatafile, string suspendfile, int selectedAmbientIndex = 0, bool isSelectedTimeInstanceJet = false, int maxTimeSteps = int.MaxValue) 
        {   
            /* This reads the output files to get the jet display data which as encoded as a set of
             * ellispsoid-discs as a result of the original VJet calcultation
             */

            try
            {            
                // Jets in the order their names appear in the vis data file; each data row is
                // added to the last one, so a row belongs to the nearest name line above it.
                List<Jet> jetlist = new List<Jet>();

                // Summary blocks keyed by FamilyMemberKey, the full trimmed TITLE text; name lines
                // in the vis data file must match these keys exactly after trimming.
                Dictionary<string, Jet> jetdictionary = new Dictionary<string, Jet>();
                using(StreamReader tr = new StreamReader(suspendfile))
                {
                    string Line;
                    string st = "";
                    // The jet being filled; each recognised line of the current block sets fields
                    // on it until a separator or the end of the file stores it.
                    Jet j = new Jet();

                    while((Line = tr.ReadLine()) != null)
                    {
                        // black line ussually follows - store it all as a string for later output,
                        // and store the remaing variables for applicable formatting    
                        if(Line.Length == 1 && Line.Trim() == "1")
                        {
                            // A line holding only 1 ends a block. If text has built up and the
                            // jet's SuspendText is not empty, the jet gets the whole block text
                            // and is stored under its key. In either case st and j are reset, and
                            // the separator line itself is kept in no block's text.
                            if(st != "" && j.SuspendText != "")
                            {
                                // Only add to list if the jet is fully formed
                                // this prevents multiple nozzles with the same
                                // name, who might have been excluded from the calc 
                                j.SuspendText = st;
                                // Dictionary.Add throws when two blocks carry the same TITLE, and
                                // that exception ends the whole read.
                                jetdictionary.Add(j.FamilyMemberKey, j);

                            }
                            st = "";
                            j = new Jet();
                            continue;
                        }
                        // ussually the final line:
                        if(Line.Length > 0)
                        {
                            // Non-empty lines are cut at fixed columns. A line must be at least 12
                            // characters long for this check and at least 13 for the checks below,
                            // or Substring throws.
                            if(Line.Substring(0,12).TrimEnd() == " TITLE")
                            {
                                //there are some odd formatting issues that I'm not understanding, best do it this was
                                //for now

                                // Split strings up that have had or are suffixed/prefixed with a "-" 
                                string[] tmp = Line.Substring(12).Trim().Split('-');
                                // The key keeps the whole trimmed title while Name keeps only the
                                // text after the last dash; for example, a title of A-B-C gives
                                // key A-B-C and Name C, and a title with no dash gives the same
                                // text for both.
                                string pubname = tmp[tmp.Length - 1]; //only need the lastest chunk
                                if(j != null)
                                {
                                    j.FamilyMemberKey = Line.Substring(12).Trim();
                                    // This bit messes everything up, because the name gets all confusing,
                                    // mostly because the name split is really designed to be used with failed jet names
                                    j.Name = pubname;
                                }
                            }
                            else if(Line.Substring(0,13) == " Total Q  ...")
                            {
                                // This branch and the ones after it share one layout. Each line
                                // carries two values in fixed columns: ten characters after the
                                // 13-character label, and nine characters starting at column 44.
                                // Both are read with the invariant culture, so a dot is the
                                // decimal separator.
                                string t0 = Line.Substring(13,10).Trim();
                                string t1 = Line.Substring(44,9).Trim();
                                if(j != null)
                                {
                                    j.TotalQ = Convert.ToDouble(t0, CultureInfo.InvariantCulture);
                                    j.Qj = Convert.ToDouble(t1, CultureInfo.InvariantCulture);
                                }
                            }
                            else if(Line.Substring(0,13) == " Port No. ...")
                            {
                                string t0 = Line.Substring(13,10).Trim();
                                string t1 = Line.Substring(44,9).Trim();
                                if(j != null)
                                {
                                    // The port number goes through Convert.ToInt32, so a value
                                    // with a decimal point in that column throws.
                                    j.PortNo = Convert.ToInt32(t0);
                                    j.Mj = Convert.ToDouble(t1, CultureInfo.InvariantCulture);
                                }
                            }
                            else if(Line.Substring(0,13) == " Depth    ...")
                            {
                                string t0 = Line.Substring(13,10).Trim();
                                string t1 = Line.Substring(44,9).Trim();
                                if(j != null)
                                {
                                    j.Depth = Convert.ToDouble(t0, CultureInfo.InvariantCulture);
                                    j.BJ = Convert.ToDouble(t1, CultureInfo.InvariantCulture);
                                }
                            }
                            else if(Line.Substring(0,13) == " Diameter ...")
                            {
                                string t0 = Line.Substring(13,10).Trim();
                                string t1 = Line.Substring(44,9).Trim();
                                if(j != null)
                                {
                                    j.Diameter = Convert.ToDouble(t0, CultureInfo.InvariantCulture);
                                    j.LQ = Convert.ToDouble(t1, CultureInfo.InvariantCulture);
                                }
                            }
                            else if(Line.Substring(0,13) == " Uj       ...")
                            {
                                string t0 = Line.Substring(13,10).Trim();
                                string t1 = Line.Substring(44,9).Trim();
                                if(j != null)
                                {
                                    j.Uj = Convert.ToDouble(t0, CultureInfo.InvariantCulture);
                                    j.Lm = Convert.ToDouble(t1, CultureInfo.InvariantCulture);
                                }
                            }
                            else if(Line.Substring(0,13) == " Ua       ...")
                            {
                                string t0 = Line.Substring(13,10).Trim();
                                string t1 = Line.Substring(44,9).Trim();
                                if(j != null)
                                {
                                    j.UA = Convert.ToDouble(t0, CultureInfo.InvariantCulture);
                                    j.LB = Convert.ToDouble(t1, CultureInfo.InvariantCulture);
                                }
                            }
                            else if(Line.Substring(0,13) == " dp/pa    ...")
                            {
                                string t0 = Line.Substring(13,10).Trim();
                                string t1 = Line.Substring(44,9).Trim();
                                if(j != null)
                                {
                                    j.DP_PA = Convert.ToDouble(t0, CultureInfo.InvariantCulture);
                                    j.LM = Convert.ToDouble(t1, CultureInfo.InvariantCulture);
                                }
                            }
                            else if(Line.Substring(0,13) == " po       ...")
                            {
                                string t0 = Line.Substring(13,10).Trim();
                                string t1 = Line.Substring(44,9).Trim();
                                if(j != null)
                                {
                                    j.PO = Convert.ToDouble(t0, CultureInfo.InvariantCulture);
                                    j.Sm = Convert.ToDouble(t1, CultureInfo.InvariantCulture);
                                }
                            }
                            else if(Line.Substring(0,13) == " pa       ...")
                            {
                                string t0 = Line.Substring(13,10).Trim();
                                string t1 = Line.Substring(44,9).Trim();
                                if(j != null)
                                {
                                    j.Pa = Convert.ToDouble(t0, CultureInfo.InvariantCulture);
                                    j.Sb = Convert.ToDouble(t1, CultureInfo.InvariantCulture);
                                }
                            }
                            else if(Line.Substring(0,13) == " Ver. ang ...")
                            {
                                string t0 = Line.Substring(13,10).Trim();
                                string t1 = Line.Substring(44,9).Trim();
                                if(j != null)
                                {
                                    j.VAng = Convert.ToDouble(t0, CultureInfo.InvariantCulture);
                                    j.LQ_Lm = Convert.ToDouble(t1, CultureInfo.InvariantCulture);
                                }
                            }
                            else if(Line.Substring(0,13) == " Hor. ang ...")
                            {
                                string t0 = Line.Substring(13,10).Trim();
                                string t1 = Line.Substring(44,9).Trim();
                                if(j != null)
                                {
                                    j.HAng = Convert.ToDouble(t0, CultureInfo.InvariantCulture);
                                    j.LQ_LM = Convert.ToDouble(t1, CultureInfo.InvariantCulture);
                                }
                            }
                            else if(Line.Substring(0,13) == " Fd       ...")
                            {
                                string t0 = Line.Substring(13,10).Trim();
                                string t1 = Line.Substring(44,9).Trim();
                                if(j != null)
                                {
                                    j.Fd = Convert.ToDouble(t0, CultureInfo.InvariantCulture);
                                    j.Lm_lb = Convert.ToDouble(t1, CultureInfo.InvariantCulture);
                                }
                            }
                            else if(Line.Substring(0,13) == " Uj/Ua    ...")
                            {
                                string t0 = Line.Substring(13,10).Trim();
                                string t1 = Line.Substring(44,9).Trim();
                                if(j != null)
                                {
                                    j.Uj_Ua = Convert.ToDouble(t0, CultureInfo.InvariantCulture);
                                    j.LM_lb = Convert.ToDouble(t1, CultureInfo.InvariantCulture);
                                }
                            }
                            else if(Line.Length == 27 && Line.Substring(0,19) == "  NUMBER OF STEPS =")
                            {
                                // Only a line of exactly 27 characters is taken, and the number is
                                // the eight characters after the equals sign.
                                string t0 = Line.Substring(19).Trim();
                                if(j != null)
                                {
                                    j.NoOfSteps = Convert.ToInt32(t0);
                                }
                            }
                        
                        }
                        // Every line is kept with a CRLF ending, whether it was recognised or not
                        // and including blank lines, so SuspendText reproduces the block as it
                        // appeared in the file.
                        st = st + Line + "\r\n" ;
                        // At end of stream the last block is stored without the checks made at a
                        // separator, so a file that does not end with a separator still yields its
                        // final jet; a file ending in a separator line stops at the continue above
                        // and never gets here.
                        if(tr.Peek() == -1)
                        {
                            j.SuspendText = st;
                            jetdictionary.Add(j.FamilyMemberKey, j);
                        }
                    }
                }

                // Next we need to get the vis data itself, and see if it matches the keys of any
                // of the nozzle names - if so then store it and this particular jet has jet display
                // data. If not then it will be treated as a line minfox, by representing it as just
                // a line
                using(StreamReader tr = new StreamReader(visdatafile))
                {
                    string Line;

                    int k = 0;
                    while((Line = tr.ReadLine()) != null)
                    {
                        if(Line.Length < 100)
                        {
                            // Lines shorter than 100 characters are jet names, and a name with no
                            // matching summary block throws KeyNotFoundException. If a name
                            // appears twice, the same Jet object is added again and its discs keep
                            // accumulating on it.
                            Jet tempjet = jetdictionary[Line.Trim()];
                            jetlist.Add(tempjet);
                            // k counts lines since the name. The name line itself ends its pass
                            // with k at 1, and the column header and each accepted data row each
                            // add one more.
                            k = 0;
                        }
                        else
                        {
                            // Once k reaches maxTimeSteps, the rest of this jet's rows are skipped
                            // without counting until the next name line resets k. For example,
                            // with maxTimeSteps 5 and a header after the name, the name and header
                            // bring k to 2, three rows are kept and later rows are dropped.
                            if (k == maxTimeSteps) continue;
                            // The column header is recognised by its exact text and produces no
                            // disc, though it still counts toward k.
                            if(Line != "     X(M)      Y(M)      Z(M)      VR(M)    HANG(DEG)  VANG(DEG)  VEL(M/S) THICK(M)   DT(S)    CMAX     AVEC      DIL")
                            {
                                JetDisc j = new JetDisc();
                                string[] del = {" "};
                                string[] coord;
                                // Splitting on spaces with empty entries removed turns each run of
                                // spaces into one separator, so fields are read by their order,
                                // not by column position.
                                coord = Line.Split(del, StringSplitOptions.RemoveEmptyEntries);
                                // A row that does not split into 12 fields is skipped.
                                if(coord.Length == 12)
                                {
                                    double d = 0;
                                    // All twelve fields are tested before any is stored, so a row
                                    // with one unreadable number adds no disc at all rather than a
                                    // half-filled one; such rows, like rows without twelve fields,
                                    // do not advance k.
                                    if(double.TryParse(coord[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) && double.TryParse(coord[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) && double.TryParse(coord[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) && double.TryParse(coord[3].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) && double.TryParse(coord[4].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) && double.TryParse(coord[5].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) && double.TryParse(coord[6].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) && double.TryParse(coord[7].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) && double.TryParse(coord[8].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) && double.TryParse(coord[9].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) && double.TryParse(coord[10].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) && double.TryParse(coord[11].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                                    { 
                                        // Good job for not using the trim, using the split on the cell and still timming the spaces otherwise
                                        // the parse sees a blank sapce as NaN;
                                        j.CenterX = double.Parse(coord[0].Trim(), CultureInfo.InvariantCulture);
                                        // The file's second and third columns swap roles: the
                                        // third becomes CenterY and the second, negated, becomes
                                        // CenterZ. For example, a row starting 1 2 3 gives a
                                        // centre of X 1, Y 3, Z -2.
                                        j.CenterY = double.Parse(coord[2].Trim(), CultureInfo.InvariantCulture);
                                        j.CenterZ = -double.Parse(coord[1].Trim(), CultureInfo.InvariantCulture);
                                        j.Radius = double.Parse(coord[3].Trim(), CultureInfo.InvariantCulture);
                                        j.HAngle = double.Parse(coord[4].Trim(), CultureInfo.InvariantCulture);
                                        j.VAngle = double.Parse(coord[5].Trim(), CultureInfo.InvariantCulture);
                                        j.Velocity = double.Parse(coord[6].Trim(), CultureInfo.InvariantCulture);
                                        j.Thickness = double.Parse(coord[7].Trim(), CultureInfo.InvariantCulture);
                                        j.Interval = double.Parse(coord[8].Trim(), CultureInfo.InvariantCulture);
                                        j.MaxConc = double.Parse(coord[9].Trim(), CultureInfo.InvariantCulture);
                                        j.AverageConc = double.Parse(coord[10].Trim(), CultureInfo.InvariantCulture);
                                        j.Dilution = double.Parse(coord[11].Trim(), CultureInfo.InvariantCulture);
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                                // The disc goes to the most recently named jet, so each data row
                                // has to follow a name line.
                                jetlist[jetlist.Count-1].JetDiscs.Add(j);
                            }
                        }
                        k++;
                    }
                }

                // Finally we should go through the jet list again and match 
                // all the data with the particular nozzles;
                foreach (Jet j in jetlist)
                {
                    // Every jet is offered to every outfall; each outfall's MatchJetToNozzle
                    // decides whether the jet belongs to one of its nozzles.
                    foreach(Outfall o in Outfalls)
                    {
                        o.MatchJetToNozzle(j);
                    }            
                }
            } 
            catch (Exception e)
            {
                throw e;
            }

                
        }

        /// <summary>
        /// Hands the index to each outfall in turn; Outfall.RecursiveSetJetIndex decides what it
        /// selects.
        /// </summary>
        public void RecursiveSetJetIndex(int selectAmbientIndex)
        {
            foreach (Outfall o in Outfalls)
            {
                o.RecursiveSetJetIndex(selectAmbientIndex);
            }
        }

        /// <summary>
        /// Flags, so results combine bitwise; for example ErrDepth | ErrTemp is 3.
        /// ParameterValidResult starts from ErrNone and can add ErrDepth.
        /// </summary>
        [Flags]
        public enum ValidateError
        {
            ErrNone = 0x0000,
            ErrDepth = 0x0001,
            ErrTemp = 0x0002
        }

        /// <summary>
        /// Compares the nozzle depths of every outfall with each ambient of the condition at
        /// ambConIdx, and returns ErrDepth when some nozzle lies deeper than some ambient's
        /// MaxDepth. The offending pairs stay in AbnormalDepthNozzles for the caller to read
        /// afterwards. An ambConIdx outside AmbientConditions throws before any ambient is checked.
        /// </summary>
        public Scenario.ValidateError ParameterValidResult(int ambConIdx)
        {
            Scenario.ValidateError err = Scenario.ValidateError.ErrNone;
            // Replaced on every call, so the list holds the result of the latest check alone.
            AbnormalDepthNozzles = new List<KeyValuePair<string, double>>();
            List<KeyValuePair<string, double>> outfallDetailsList = new List<KeyValuePair<string, double>>();

            foreach (Outfall o in this.Outfalls)
            {
                if (o != null)
                {
                    double OutfallDepth = o.Depth;
                    foreach (OutFallItem i in o.OutFallItems)
                    {
                        if (i is Riser)
                        {
                            Riser riser = i as Riser;
                            foreach (Nozzle n in riser.Nozzles)
                            {
                                // The key is a template with {0}, {1} and {2} slots in front of
                                // the outfall, riser and nozzle names, for example
                                // {0}(O1)-{1}(R1)-{2}(N1); every nozzle on one riser gets the same
                                // depth, taken from the riser height.
                                string key = "{0}(" + o.Name + ")-{1}(" + riser.Name + ")-{2}(" + n.Name + ")";
                                // For a riser nozzle the depth is the outfall depth minus the
                                // riser height; for a bare nozzle it is minus its port height. For
                                // example, 20 - 3 gives 17.
                                outfallDetailsList.Add(new KeyValuePair<string, double>(key, OutfallDepth - riser.Height));
                            }
                        }
                        else if (i is Nozzle)
                        {
                            Nozzle n = i as Nozzle;
                            // A nozzle sitting directly on the outfall has no riser, so its key
                            // skips the {1} slot.
                            string key = "{0}(" + o.Name + ")-{2}(" + n.Name + ")";
                            outfallDetailsList.Add(new KeyValuePair<string, double>(key, OutfallDepth - n.PortHeight));
                        }
                    }
                }
            }

            AmbientCondition amb = this.AmbientConditions[ambConIdx];
            if (amb != null)
            {
                foreach (Ambient a in amb.Ambients)
                {
                    if (a != null)
                    {
                        // Each ambient is tested against every nozzle, so a nozzle is flagged when
                        // it lies deeper than any single ambient, even if another ambient reaches
                        // further; for example, with MaxDepth values 15 and 25, a nozzle at depth
                        // 17 is flagged.
                        foreach (KeyValuePair<string, double> kv in outfallDetailsList)
                        {
                            // A nozzle deeper than an ambient's MaxDepth is flagged, once.
                            if (a.MaxDepth < kv.Value && !AbnormalDepthNozzles.Contains(kv))
                            {
                                AbnormalDepthNozzles.Add(kv);
                            }
                        }
                    }
                }
            }
            // ErrDepth comes from this list alone; no other check in this method adds a flag.
            if (AbnormalDepthNozzles.Count > 0)
            {
                err |= Scenario.ValidateError.ErrDepth;
            }
            return err;
        }

        /// <summary>
        /// Public field of (key template, depth) pairs from the last ParameterValidResult call; it
        /// stays null until that method first runs.
        /// </summary>
        public List<KeyValuePair<string, double>> AbnormalDepthNozzles;

        /// <summary>
        /// Forwards to every outfall in turn.
        /// </summary>
        public void CleanupTimeInstanceJets()
        {
            // Clean ups all the temporary time instance jets created for simulation
            foreach (Outfall o in Outfalls)
            {
                o.CleanupTimeInstanceJets();
            }
        }

        /// <summary>
        /// Case-insensitive check of outfall names. The given name is lowered and trimmed, but
        /// stored names are only lowered, so a stored name with surrounding spaces does not match.
        /// A null argument throws.
        /// </summary>
        private bool DoesOutfallNameExists(string name)
        {
            // Clear the empty space, and convert the string to lower case to standardise
            // the check of the string.
            name = name.ToLower().Trim();

            foreach (Outfall o in Outfalls)
            {
                // Check the current outfall for name matching
                if (o.Name != null && o.Name.ToLower() == name) return true;
            }
            return false;
        }

        /**
         * Check the riser names in the entire project
         * @param name = the riser name
         * @return = true or false if exsts
         */
        private bool DoesRiserNameExists(string name)
        {
            // Risers are searched across all outfalls, so a riser name counts as taken if any
            // outfall has it, compared without case.
            name = name.ToLower().Trim();

            foreach (Outfall o in Outfalls)
            {
                foreach (OutFallItem item in o.OutFallItems)
                {
                    if ((item is Riser) && ((item as Riser).Name != null) && ((item as Riser).Name.ToLower() == name)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks at nozzles on risers and at bare nozzles on outfalls alike, so nozzle names are
        /// checked across the whole project; an item that is not a Riser is treated as a Nozzle.
        /// </summary>
        private bool DoesNozzleNameExists(string name)
        {
            name = name.ToLower().Trim();

            foreach (Outfall o in Outfalls)
            {
                foreach (OutFallItem item in o.OutFallItems)
                {
                    if (item is Riser)
                    {
                        foreach (Nozzle n in (item as Riser).Nozzles)
                        {
                            if ((n.Name != null) && (n.Name.ToLower() == name)) return true;
                        }
                    }
                    else // is a nozzle
                    {
                        if (((item as Nozzle).Name != null) && ((item as Nozzle).Name.ToLower() == name)) return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first name of the form #n, counting up from 1, that no item of the given
        /// type anywhere in the project uses yet. For example, with nozzles #1 and #3 present, a
        /// new nozzle gets #2.
        /// </summary>
        public string GetNewItemName(OutfallObjectType type)
        {
            int newCount = 1;
            string nName;
            bool result = true;
            do
            {
                nName = "#" + newCount;
                switch (type)
                {
                    case OutfallObjectType.Outfall:
                        result = DoesOutfallNameExists(nName);
                        break;
                    case OutfallObjectType.Riser:
                        result = DoesRiserNameExists(nName);
                        break;
                    case OutfallObjectType.Nozzle:
                        result = DoesNozzleNameExists(nName);
                        break;
                }
                if (false == result) return nName;
                newCount++;
            }
            while (result);
            return null;
        }

        public double GetSizeEstimate()
        {
            // With no outfalls, a fixed estimate of 200 is returned. Otherwise the result is the
            // largest single outfall's estimate, and because the maximum starts at 0 it is never
            // negative.
            if (Outfalls.Count == 0)
            {
                return 200;
            }

            double size = 0.0;
            foreach(Outfall o in Outfalls)
            {
                size = System.Math.Max(size, o.GetSizeEstimate());
            }
            return size;
        }

        // Checks if the any of the qmbient conditions have the same name - if so return true
        public bool DoesAmbientConditionNameExist(string name)
        {
            // Exact, case-sensitive comparison, unlike the item name checks above; a name
            // differing only in case or surrounding spaces does not match.
            foreach(AmbientCondition a in AmbientConditions)
            {
                if(a.Name == name) return true;
            }
            return false;
        }
    }
}
