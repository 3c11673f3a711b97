/*
 * Top of the outfall model. It holds the outfall's geometry, effluent density and temperature, and
 * an ordered collection of items that are Nozzles placed directly on it or Risers carrying
 * Nozzles. Most methods walk that collection and branch on item type, reaching each nozzle
 * directly or through its riser. Jets from a run are filed per nozzle by CleanupTimeInstanceJets
 * followed by MatchJetToNozzle, and RecursiveSetJetIndex then picks the jet for one ambient.
 * WriteUdfFile writes one text block per nozzle for a given ambient.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Windows;

namespace telnovel.datamodel
{
    public class Outfall : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        OutfallType _type;
        [XmlAttribute]
        public OutfallType Type
        {
            get { return _type; }
            set { _type = value; NotifyPropertyChanged("Type"); }
        }

        /// <summary>
        /// Items that are neither Riser nor Nozzle are skipped by every method here.
        /// </summary>
        ObservableCollection<OutFallItem> _outFallItems = new ObservableCollection<OutFallItem>();
        [XmlElement("OutFallItem", Type = typeof(OutFallItem))]
        public ObservableCollection<OutFallItem> OutFallItems
        {
            get { return _outFallItems; }
            // Replacing the collection raises OutFallItems but not TotalFlow.
            set { _outFallItems = value; NotifyPropertyChanged("OutFallItems"); }
        }

        string _name;
        [XmlAttribute]
        public string Name
        {
            get { return _name; }
            // Trimmed on assignment, and null stays null. The name starts every family key and
            // every written block title.
            set { _name = (value == null) ? null : value.Trim(); NotifyPropertyChanged("Name"); }
        }

        double _density;
        [XmlAttribute]
        public double Density
        {
            get { return _density; }
            // Density and Temperature are written on the layer-count line of each nozzle block in
            // WriteUdfFile.
            set { _density = value; NotifyPropertyChanged("Density"); }
        }

        double _length;
        [XmlAttribute]
        public double Length
        {
            get { return _length; }
            set { _length = value; NotifyPropertyChanged("Length"); }
        }

        double _temperature;
        [XmlAttribute]
        public double Temperature
        {
            get { return _temperature; }
            set { _temperature = value; NotifyPropertyChanged("Temperature"); }
        }

        double _depth;
        [XmlAttribute]
        public double Depth
        {
            get { return _depth; }
            // A nozzle's block gets this depth minus its PortHeight.
            set { _depth = value; NotifyPropertyChanged("Depth"); }
        }

        double _diameter;
        [XmlAttribute]
        public double Diameter
        {
            get { return _diameter; }
            set { _diameter = value; NotifyPropertyChanged("Diameter"); }
        }

        double _width;
        [XmlAttribute]
        public double Width
        {
            get { return _width; }
            set { _width = value; NotifyPropertyChanged("Width"); }
        }

        double _hAngle;
        [XmlAttribute]
        public double HAngle
        {
            get { return _hAngle; }
            set { _hAngle = value; NotifyPropertyChanged("HAngle"); }
        }

        /// <summary>
        /// Defaults to 10 and is not serialized.
        /// </summary>
        double _defaultspacing = 10.0;
        [XmlIgnore]
        public double DefaultSpacing
        {
            get { return _defaultspacing; }
            set { _defaultspacing = value; NotifyPropertyChanged("DefaultSpacing"); }
        }

        /// <summary>
        /// Recomputed on each read and never stored; Nozzle's Flow setter raises its notification.
        /// For example, a riser totalling 0.3 and a direct nozzle with 0.2 give 0.5.
        /// </summary>
        [XmlIgnore]
        public double TotalFlow
        {
            get
            {
                double ans = 0.0;
                foreach (OutFallItem ofi in this.OutFallItems)
                {
                    if (ofi is Riser)
                    {
                        ans += (ofi as Riser).TotalFlow;
                    }
                    if (ofi is Nozzle)
                    {
                        ans += (ofi as Nozzle).Flow;
                    }
                }

                return ans;
            }
        }

        double _xoffset;
        [XmlAttribute]
        public double XOffset
        {
            get { return _xoffset; }
            set { _xoffset = value; NotifyPropertyChanged("XOffset"); }
        }

        double _yoffset;
        [XmlAttribute]
        public double YOffset
        {
            get { return _yoffset; }
            set { _yoffset = value; NotifyPropertyChanged("YOffset"); }
        }


        public Outfall() { }


        /// <summary>
        /// Passes the flag to each direct nozzle and each riser, which passes it on to their jets.
        /// </summary>
        public void RecurseSetAnimating(bool flag)
        {
            foreach (OutFallItem ofitem in OutFallItems)
            {
                if (ofitem is Riser)
                {
                    (ofitem as Riser).RecurseSetAnimating(flag);
                }
                else if (ofitem is Nozzle)
                {
                    (ofitem as Nozzle).RecurseSetAnimating(flag);
                }
            }
        }

        /// <summary>
        /// The same ref counter is carried across all items, so the result is the largest disc
        /// count among all current jets.
        /// </summary>
        public void RecurseGetJetMaxDiskCount(ref int maxcount)
        {
            foreach (OutFallItem ofitem in OutFallItems)
            {
                if (ofitem is Riser)
                {
                    (ofitem as Riser).RecurseGetJetMaxDiskCount(ref maxcount);
                }
                else if (ofitem is Nozzle)
                {
                    (ofitem as Nozzle).RecurseGetJetMaxDiskCount(ref maxcount);
                }
            }
        }

        /// <summary>
        /// Each nozzle, direct or on a riser, is switched to the jet for the same ambient index.
        /// </summary>
        public void RecursiveSetJetIndex(int selectedAmbientIndex)
        {
            foreach (OutFallItem ofitem in OutFallItems)
            {
                if (ofitem is Riser)
                {
                    (ofitem as Riser).RecursiveSetJetIndex(selectedAmbientIndex);
                }
                else if (ofitem is Nozzle)
                {
                    (ofitem as Nozzle).RecursiveSetJetIndex(selectedAmbientIndex);
                }
            }
        }


        /// <summary>
        /// Length + Width roughly of the outfall
        /// </summary>
        public double GetSizeEstimate()
        {
            // Reads the backing fields, so it matches Width plus Length.
            return this._width + this._length;
        }

        public int GetIndexOfOutfallItem(OutFallItem ofitem)
        {
            // The loop doesn't stop at a match, so the last match wins. Items [Nozzle "A", Riser
            // "A", Nozzle "a "] searched for Nozzle "A" give 2, and no match gives -1. A null name
            // on a compared item throws.
            int found = -1;
            int count = 0;
            foreach (OutFallItem item in OutFallItems)
            {
                if (item is Riser && ofitem is Riser)
                {
                    if ((item as Riser).Name.ToUpper().Trim() == (ofitem as Riser).Name.ToUpper().Trim())
                    {
                        found = count;
                    }
                }
                else if (item is Nozzle && ofitem is Nozzle)
                {
                    if ((item as Nozzle).Name.ToUpper().Trim() == (ofitem as Nozzle).Name.ToUpper().Trim())
                    {
                        found = count;
                    }

                }

                count++;
            }

            return found;
        }

        public double GetMaxDistance()
        {
            // Returns -1 when there are no risers or nozzles. Only the items' own Distance counts,
            // not that of nozzles on risers.
            double ans = -1;

            foreach (OutFallItem ofitem in OutFallItems)
            {
                if (ofitem is Riser)
                {
                    Riser r = ofitem as Riser;
                    if (r.Distance > ans) { ans = r.Distance; }
                }
                else if (ofitem is Nozzle)
                {
                    Nozzle n = ofitem as Nozzle;
                    if (n.Distance > ans) { ans = n.Distance; }
                }
            }

            return ans;
        }

        /// <summary>
        /// Must run before MatchJetToNozzle for a new result set. Matching only appends, so old
        /// jets would otherwise stay and shift every ambient index.
        /// </summary>
        public void CleanupTimeInstanceJets()
        {
            foreach (OutFallItem ofitem in OutFallItems)
            {
                if (ofitem is Nozzle)
                {
                    (ofitem as Nozzle).TimeInstanceJets.Clear();
                }
                else if (ofitem is Riser)
                {
                    foreach (Nozzle n in (ofitem as Riser).Nozzles)
                    {
                        n.TimeInstanceJets.Clear();
                    }
                }
            }
        }

        public void MatchJetToNozzle(Jet j)
        {
            // Names are compared trimmed and upper-cased; a null jet Name throws here.
            string nozName = j.Name.ToUpper().Trim();

            foreach (OutFallItem ofitem in OutFallItems)
            {
                if (ofitem is Nozzle)
                {
                    Nozzle n = ofitem as Nozzle;
                    if (n.Name.ToUpper().Trim() == nozName)
                    {
                        // For outfall "OF1" and nozzle "N2" the key is "OF1-N2", which a
                        // FamilyMemberKey of "of1-n2 " matches after trimming and upper-casing.
                        string FamilyKey = Name + "-" + n.Name;
                        if (j.FamilyMemberKey.ToUpper().Trim() == FamilyKey.ToUpper())
                        {
                            // Jets are appended in call order, so calling once per ambient in
                            // ambient order makes list index i the i-th ambient.
                            n.TimeInstanceJets.Add(j);
                        }
                    }
                }
                else if (ofitem is Riser)
                {
                    foreach (Nozzle n in (ofitem as Riser).Nozzles)
                    {
                        // Nozzles on a riser use a three-part key, so a nozzle name can repeat
                        // across risers without mixing up jets.
                        string FamilyKey = Name + "-" + (ofitem as Riser).Name + "-" + n.Name;

                        if (n.Name.ToUpper().Trim() == nozName && j.FamilyMemberKey.ToUpper().Trim() == FamilyKey.ToUpper())
                        {

                            n.TimeInstanceJets.Add(j);
                        }

                    }
                }
            }
        }

        public void WriteUdfFile(System.IO.StreamWriter sw, Ambient a, Boolean contMode = false)
        {

            // Blocks follow item order, and a riser's nozzles follow that riser's order.
            foreach (OutFallItem ofitem in OutFallItems)
            {
                if (ofitem is Nozzle)
                {
                    Nozzle n = ofitem as Nozzle;
                    n.WriteUdfFile(sw, this, a, null, contMode);
                }
                else if (ofitem is Riser)
                {
                    foreach (Nozzle n in (ofitem as Riser).Nozzles)
                    {
                        n.WriteUdfFile(sw, this, a, ofitem as Riser, contMode);
                    }
                }
            }

        }


    }
}
