/*
 * Models one discharge port on an outfall or a riser, with its angles, depths, diameter and flow.
 * It also holds the Jet result currently shown and one Jet per ambient time instance. Outfall
 * fills TimeInstanceJets through MatchJetToNozzle, and RecursiveSetJetIndex swaps Jet to the entry
 * for the chosen ambient index. Flow changes are passed up so the owning riser and outfall refresh
 * TotalFlow. WriteUdfFile writes this port's block of a text input file for one ambient, using
 * invariant-culture numbers so the decimal point never depends on the machine's culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace telnovel.datamodel
{
    public class Nozzle : OutFallItem
    {
        double _hAngle;
        double _portdepth;
        double _portHeight;
        double _diameter;
        double _flow;
        double _vAngle;

        /// <summary>
        /// Assigning a jet points that jet's _nozzle back at this nozzle.
        /// </summary>
        Jet _jet;
        [XmlIgnore]
        public Jet Jet
        {
            get { return _jet; }
            set
            {
                _jet = value;
                if (_jet != null)
                {
                    _jet._nozzle = this;
                }
                NotifyPropertyChanged("Jet");
            }
        }

        /// <summary>
        /// Entry i is the jet for the i-th ambient, provided jets were matched in ambient order.
        /// Not serialized.
        /// </summary>
        List<Jet> _timeInstanceJets = new List<Jet>();
        [XmlIgnore]
        public List<Jet> TimeInstanceJets
        {
            get { return _timeInstanceJets; }
            set { _timeInstanceJets = value; }
        }

        string _name;
        [XmlAttribute]
        public string Name
        {
            get { return _name; }
            // Trimmed on assignment, and null stays null. Outfall compares names trimmed and
            // upper-cased, so case differences still match.
            set { _name = (value == null) ? null : value.Trim(); NotifyPropertyChanged("Name"); }
        }

        [XmlAttribute]
        public double HAngle
        {
            get { return _hAngle; }
            set { _hAngle = value; NotifyPropertyChanged("HAngle"); }
        }

        [XmlAttribute]
        public double PortDepth
        {
            get { return _portdepth; }
            set { _portdepth = value; NotifyPropertyChanged("PortDepth"); }
        }

        [XmlAttribute]
        public double PortHeight
        {
            get { return _portHeight; }
            set { _portHeight = value; NotifyPropertyChanged("PortHeight"); }
        }

        [XmlAttribute]
        public double Diameter
        {
            get { return _diameter; }
            set { _diameter = value; NotifyPropertyChanged("Diameter"); }
        }

        [XmlAttribute]
        public double Flow
        {
            get { return _flow; }
            set
            {
                _flow = value;
                NotifyPropertyChanged("Flow");

                // With a Riser parent, both the riser and the riser's own Parent are told. That
                // Parent must be an Outfall, because the cast result is dereferenced. A null
                // Parent sends no notification.
                if (Parent is Riser)
                {
                    (Parent as Riser).NotifyPropertyChanged("TotalFlow");
                    (((Parent as Riser).Parent) as Outfall).NotifyPropertyChanged("TotalFlow");
                }
                else if (Parent is Outfall)
                {
                    (Parent as Outfall).NotifyPropertyChanged("TotalFlow");
                }
            }
        }

        [XmlAttribute]
        public double VAngle
        {
            get { return _vAngle; }
            set { _vAngle = value; NotifyPropertyChanged("VAngle"); }
        }


        public bool IsDistanceRelevant
        {
            get
            {
                // Distance counts only for a nozzle placed directly on an outfall; nozzles on a
                // riser, or with no parent, report false.
                if(Parent == null)
                {
                    return false;
                }
                else if(Parent is Outfall)
                {
                    return true;
                }
                return false;
            }
            
        }

        public Nozzle() { }

        public void RecurseSetAnimating(bool flag)
        {
            if (this.Jet != null)
            {
                this.Jet.RecurseSetAnimating(flag);
            }
        }

        public void RecurseGetJetMaxDiskCount(ref int maxcount)
        {
            if (this.Jet != null) { this.Jet.RecurseGetJetMaxDiskCount(ref maxcount); }
        }


        public void RecursiveSetJetIndex(int selectedAmbientIndex)
        {
            // With no time-instance jets, Jet is left unchanged. With 3 jets, index 1 selects the
            // second one and index 3 clears Jet to null. A negative index passes the check and
            // makes the list indexer throw.
            if (_timeInstanceJets.Count > 0)
            {
                if (selectedAmbientIndex < _timeInstanceJets.Count)
                {
                    this.Jet = _timeInstanceJets[selectedAmbientIndex];
                }
                else
                {
                    this.Jet = null;
                }
            }
        }

        public void WriteUdfFile(System.IO.StreamWriter sw, Outfall of, Ambient a, Riser optionalRiser = null, bool optContMode = false)
        {

            // The title has the form outfall-nozzle or outfall-riser-nozzle, the same shape as the
            // family key that MatchJetToNozzle compares with a jet's FamilyMemberKey.
            string title = of.Name;

            if (optionalRiser != null)
            {
                title += "-" + optionalRiser.Name;
            }

            sw.WriteLine(title + "-" + this.Name);

            // Fixed settings, except the last value, which is 1 in continuous mode and 0
            // otherwise.
            sw.WriteLine("0 0 1      0 0 0 0 0  0 0 0 0 " + (optContMode ? 1 : 0));
            // The last value is the outfall depth minus the port height; for example, depth 30 and
            // PortHeight 2 give 28.
            sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:0.000000} 1 {1:0.000000} {2:0.000000} {3:0.000000}", Flow, Diameter, VAngle, of.Depth - PortHeight)); //Don't use PortDepth

            double speedsum = 0.0;
            List<string> currentpart = new List<string>();

            foreach (Current prof in a.Currents)
            {
                // Null layers are left out of both the speed sum and the layer lines.
                if (prof != null)
                {
                    speedsum += prof.Speed;
                    currentpart.Add(string.Format(CultureInfo.InvariantCulture, "{0:0.000000}     {1:0.000000}     {2:0.000000}     {3:0.000000}", prof.Depth, prof.Density, prof.Temperature, prof.Speed));
                }
            }
            if (currentpart.Count > 0)
            {
                // Mean speed over the layers written; null entries are skipped.
                speedsum /= currentpart.Count;
            }

            // Writes the mean speed, then the angle HAngle - (90 - Direction). For example, HAngle
            // 45 and Direction 180 give 45 - (-90) = 135.
            sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:0.000000} {1:0.000000} {2:0.000000}", speedsum, HAngle - (90 - a.Direction), 999));

            // A line of constant settings; no model value enters it.
            sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "0.0 2 3    200        0 0 0. 0.5 0. -1. 1. .1  {0:0} {1:0}", 1500, 100));

            // The layer count written here matches the number of layer lines that follow.
            sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:0} {1:0.000000} {2:0.000000}", currentpart.Count, of.Density, of.Temperature));

            // Layer lines follow in the ambient's collection order.
            foreach (string s in currentpart)
            {
                sw.WriteLine(s);
            }
        }

        /// <summary>
        /// Parent is assigned after Flow, so the clone's Flow setter sends no TotalFlow
        /// notification to any parent.
        /// </summary>
        public Nozzle Clone()
        {
            Nozzle n = new Nozzle();
            n.Diameter = this.Diameter;
            n.Flow = this.Flow;
            n.HAngle = this.HAngle;
            n.Parent = this.Parent;
            n.PortDepth = this.PortDepth;
            n.PortHeight = this.PortHeight;
            n.VAngle = this.VAngle;
            return n;
        }
    }
}
