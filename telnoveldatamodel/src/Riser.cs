using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace telnovel.datamodel
{
    /// <summary>
    /// Riser is an outfall item that owns a list of nozzles; Clone and the Recurse methods walk
    /// that list and delegate to each nozzle.
    /// </summary>
    public class Riser : OutFallItem
    {
        private string _name;
        private ObservableCollection<Nozzle> _nozzles = new ObservableCollection<Nozzle>();
        private double _radius0;
        private double _radius1;
        private double _height;

        // A Riser has a radial or tangtential array of Nozzles
        // The are defined by radius0 the minimum radius-most nozzle and 
        // radius1 and the maximum radius of the least radius-most nozzle.
        [XmlElement("Nozzle", typeof(Nozzle))]
        public ObservableCollection<Nozzle> Nozzles
        {
            // Setting this replaces the list without raising a change notification, so bound views
            // keep showing the old collection.
            get { return _nozzles; }
            set { _nozzles = value; }
        }

        [XmlAttribute]
        public string Name
        {
            get { return _name; }
            set
            {
                // Names are stored trimmed so that the case-insensitive duplicate checks in
                // Scenario compare like with like; null is kept as null.
                _name = (value == null) ? null : value.Trim();
                NotifyPropertyChanged("Name");
            }
        }

        [XmlAttribute]
        public double Radius0
        {
            get { return _radius0; }
            set
            {
                _radius0 = value;
                NotifyPropertyChanged("Radius0");
            }
        }

        [XmlAttribute]
        public double Radius1
        {
            get { return _radius1; }
            set
            {
                _radius1 = value;
                NotifyPropertyChanged("Radius1");
            }
        }

        [XmlAttribute]
        public double Height
        {
            get { return _height; }
            set
            {
                _height = value;
                NotifyPropertyChanged("Height");
            }
        }

        [XmlIgnore]
        public double TotalFlow
        {
            get
            {
                // Sums Flow over every nozzle; a riser with no nozzles reports zero.
                double sum = 0;
                foreach (Nozzle n in Nozzles)
                {
                    sum += n.Flow;
                }
                return sum;
            }
        }
        
        /// <summary>
        /// Not serialized, so a loaded riser always starts at 60 degrees.
        /// </summary>
        private double _defaultangularspacing = 60.0;
        [XmlIgnore]
        public double DefaultAngularSpacing
        {
            get { return _defaultangularspacing; }
            set
            {
                _defaultangularspacing = value;
                NotifyPropertyChanged("DefaultAngularSpacing");
            }
        }

        public Riser()
        {
        }

        public Riser Clone()
        {
            // Name is not copied, so the clone comes back unnamed; the parent is shared, while
            // nozzles are deep-copied and reparented to the clone.
            Riser r = new Riser();
            r.Height = this.Height;
            r.Parent = this.Parent;
            r.Radius0 = this.Radius0;
            r.Radius1 = this.Radius1;
            foreach (Nozzle n in this.Nozzles)
            {
                Nozzle nc = n.Clone();
                nc.Parent = r;
                r.Nozzles.Add(nc);
            }
            return r;
        }

		public double GetMaxAngle()
        {
            // Returns -1 when there are no nozzles, so callers can tell an empty riser from one
            // whose largest angle is 0.
            double maxAngle = -1.0;

            foreach (Nozzle n in Nozzles)
            {
                if (n.HAngle > maxAngle)
                {
                    maxAngle = n.HAngle;
                }
            }
            return maxAngle;
        }

        public void RecurseSetAnimating(bool flag)
        {
            // Loop recursively through all the nozzles in all the risers,
            // and set their internal flag to stop the simulation, which 
            // will cause the timer to not lock up the whole GUI
            foreach(Nozzle n in Nozzles)
            {
                n.RecurseSetAnimating(flag);
            }
        }

        /// <summary>
        /// maxcount is only raised by the nozzles, never reset here; the caller seeds it and it
        /// accumulates across all risers.
        /// </summary>
        public void RecurseGetJetMaxDiskCount(ref int maxcount)
        {
            // Loop recursively through all the nozzles in all the risers,
            // and find the max number of disks, which corrstern to the
            // greastes ammount time step necessary for the animation
            foreach (Nozzle n in Nozzles)
            {
                n.RecurseGetJetMaxDiskCount(ref  maxcount);
            }
        }

        public void RecursiveSetJetIndex(int selectedAmbientIndex)
        {
            foreach (Nozzle n in Nozzles)
            {
                n.RecursiveSetJetIndex(selectedAmbientIndex);
            }
        }
       
    }

}
