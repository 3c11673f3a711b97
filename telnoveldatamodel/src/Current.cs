/*
 * Describes one layer of an ambient profile: depth, density, speed and temperature, with an
 * optional link to its owning Ambient. Each setter raises its own notification, and when a parent
 * is set it also calls the parent's NotifyRefresh; Depth also keeps the parent's MaxDepth current.
 * DensityEquivalent derives a density from Density and Temperature, and both setters announce it.
 * Values assigned while Parent is null leave every Ambient untouched.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.Xml.Serialization;

namespace telnovel.datamodel
{
    public class Current : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }


        private double _depth;
        [XmlAttribute]
        public double Depth
        {
            get { return _depth; }
            set
            {
                // With a parent, a deeper value can only raise MaxDepth, so a comparison suffices.
                // A shallower or equal value needs a full rescan, because this layer may have been
                // the deepest. For example, with layers at 10 and 25 and MaxDepth 25, setting the
                // 25 layer to 12 rescans and gives 12.
                if (_parent != null)
                {
                    if (value > _depth)
                    {
                        _depth = value;
                        // Raises MaxDepth only when the new depth exceeds the parent's current
                        // maximum.
                        if (value > Parent.MaxDepth)
                        {
                            _parent.MaxDepth = value;
                        }
                    }
                    else
                    {
                        _depth = value;
                        // The rescan runs after the new value is stored, so FindMaxDepth sees it.
                        _parent.FindMaxDepth();
                    }
                }
                else
                {
                    _depth = value;
                }

                NotifyPropertyChanged("Depth");
                if (_parent != null) { _parent.NotifyRefresh(); }
            }
        }

        /// <summary>
        /// Used until assigned. While Temperature is 0, DensityEquivalent returns this value
        /// unchanged.
        /// </summary>
        private double _density=1.0246;
        [XmlAttribute]
        public double Density
        {
            get { return _density; }
            set { _density = value; NotifyPropertyChanged("Density"); NotifyPropertyChanged("DensityEquivalent"); if (_parent != null) { _parent.NotifyRefresh(); } }
        }

        [XmlIgnore]
        public double DensityEquivalent
        {
            get 
            {
                // A temperature of exactly 0 means Density is used directly as the density.
                if (_temperature == 0)
                {
                    return _density;
                }
                double p = _density;
                // With a temperature (salinity mode) Density holds the salinity in ppt: its sigma-0
                // is corrected for temperature to sigma-t, then turned into g/cm³.
                double R = ((6.8E-6 * p - 0.000482) * p + 0.8149) * p - 0.093;
                double A = 1.0E-06 * _temperature * ((0.01667 * _temperature - 0.8164) * _temperature + 18.03);
                double B = 0.001 * _temperature * ((0.0010843 * _temperature - 0.09818) * _temperature + 4.7867);
                double DB20 = (_temperature - 3.98) * (_temperature - 3.98) * (_temperature + 283.0) / (503.57 * (_temperature + 67.26));
                double RU = (R + 0.1324) * (1.0 - B + A * (R - 0.1324)) - DB20;
                // RU is added to 1000 and divided by 1000, so an RU of 24 gives 1.024.
                double RW = 1000.0 + RU;
                return RW / 1000.0;   
            }
        }

        private double _speed;
        [XmlAttribute]
        public double Speed
        {
            get { return _speed; }
            set { _speed = value; NotifyPropertyChanged("Speed"); if (_parent != null) { _parent.NotifyRefresh(); } }
        }

        private double _temperature;
        [XmlAttribute]
        public double Temperature
        {
            get { return _temperature; }
            set { _temperature = value; NotifyPropertyChanged("Temperature"); NotifyPropertyChanged("DensityEquivalent"); if (_parent != null) { _parent.NotifyRefresh(); } }
        }

        /// <summary>
        /// Not serialized, so a deserialized layer has no parent until one is assigned, and its
        /// edits reach no Ambient.
        /// </summary>
        private Ambient _parent = null;
        [XmlIgnore]
        public Ambient Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public Current()
        {

        }

        public Current(double depth, double density, double speed, double temperature, Ambient parent)
        {
            // The parent is assigned first, so the Depth setter updates the parent's MaxDepth and
            // every setter refreshes the parent.
            this._parent = parent;
            this.Depth = depth; //This must be set before density.  There is some internal that requires that depth is specifed before density etc. for updating the refreshing of the outfall view. (reverse is not tested)
            this.Density = density;
            this.Speed = speed;
            this.Temperature = temperature;
        }

        /// <summary>
        /// Values are copied while the clone has no parent, so no ambient is refreshed. Parent,
        /// copied last, still points to the original's ambient until the caller reassigns it, as
        /// Ambient.Clone does.
        /// </summary>
        public Current Clone()
        {
            Current c = new Current();
            c.Density = Density;
            c.Depth = Depth;
            c.Speed = Speed;
            c.Temperature = Temperature;
            c.Parent = Parent;

            return c;
        }
    }
}
