/*
 * Holds one ambient snapshot, made of a time in seconds, a direction and a collection of Current
 * layers, and turns changes beneath it into one Refresh notification. Adding or removing layers,
 * and layer edits passed up through each Current's Parent link, call NotifyRefresh, which stores a
 * new random number in Refresh so listeners are told again. MaxDepth tracks the deepest layer and
 * is kept current by the Current depth setter and by FindMaxDepth. When the AmbientCondition
 * back-reference is set, time edits also tell that condition to recompute its total time.
 */
using System;
using System.Linq;
using System.Xml;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace telnovel.datamodel
{
    public class Ambient : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Used only to give Refresh a new value each time it is assigned.
        /// </summary>
        Random rand = new Random();

        public void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private ObservableCollection<Current> _currents = new ObservableCollection<Current>();

        /// <summary>
        /// The field initializer creates the collection without a handler, so each constructor must
        /// subscribe; otherwise layer adds and removals would not raise Refresh.
        /// </summary>
        public Ambient()
        {
            _currents.CollectionChanged += _currents_CollectionChanged;
        }

        void _currents_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            NotifyRefresh();
        }

        /// <summary>
        /// Time and direction go through their setters. The same collection handler as in the
        /// parameterless constructor is hooked.
        /// </summary>
        public Ambient(double timeinstance, double direction)
        {
            this.TimeInstance = timeinstance;
            this.Direction = direction;

            _currents.CollectionChanged += _currents_CollectionChanged;
        }

        /// <summary>
        /// Not serialized, so it stays null unless a caller assigns it. When set, TimeInstance
        /// edits make that condition raise TotalTimeinSeconds.
        /// </summary>
        private AmbientCondition _ambientcond = null;
        [XmlIgnore]
        public AmbientCondition AmbientCondition
        {
            get { return _ambientcond; }
            set { _ambientcond = value; }
        }

        private double _timeinstance;
        [XmlAttribute]
        public double TimeInstance
        {
            get { return _timeinstance; }
            set 
            { 
                _timeinstance = value;
                NotifyPropertyChanged("TimeInstance");
                // TimeInstanceString is derived from this value, so its listeners are told as
                // well.
                NotifyPropertyChanged("TimeInstanceString");
                if(_ambientcond!=null)
                {
                    _ambientcond.NotifyPropertyChanged("TotalTimeinSeconds");
                }
            }
        }

        private double _direction;
        [XmlAttribute]
        public double Direction
        {
            get { return _direction;}
            set { _direction = value; NotifyPropertyChanged("Direction"); }
        }

        [XmlElement("Current", Type = typeof(Current))]
        public ObservableCollection<Current> Currents
        {
            get { return _currents; }
            set 
            {
                _currents = value; 
                NotifyPropertyChanged("Currents");

                // The replacement collection is subscribed, so its adds and removals keep raising
                // Refresh.
                _currents.CollectionChanged += _currents_CollectionChanged;
            }
        }

        [XmlIgnore]
        public string TimeInstanceString
        {
            get 
            {
                // Formats whole hours and minutes and drops seconds. For example, 5430 s is 90.5
                // minutes, floored to 90, giving hours 1 and minutes 30, so the result is "01:30".
                // Hours above 99 keep all their digits.
                TimeSpan t = TimeSpan.FromSeconds(_timeinstance);

                int hours   = (int)Math.Floor(t.TotalMinutes) / 60;
                int minutes = (int)Math.Floor(t.TotalMinutes) % 60;

                return hours.ToString("00") +":" + minutes.ToString("00");
            
            }
            // Assignments are ignored; the text is always derived from TimeInstance.
            set { }
        }

        private double _maxDepth;
        [XmlIgnore]
        public double MaxDepth
        {
            get { return _maxDepth; }
            set { _maxDepth = value; NotifyPropertyChanged("MaxDepth"); }
        }

        public void FindMaxDepth()
        {
            // Starting at 0 means an empty collection, or one whose layers all have negative
            // depths, yields 0.
            double maxdepth = 0.0;

            foreach (Current current in Currents)
            {
                maxdepth = Math.Max(maxdepth, current.Depth);
            }
            // Assigning only on a change avoids a MaxDepth notification when the deepest layer is
            // the same.
            if(maxdepth != MaxDepth)
            {
                MaxDepth = maxdepth;
            }
        }

        private int _refresh = 0;
        [XmlIgnore]
        public int Refresh
        {
            get { return _refresh; }
            // The assigned value is discarded and a random int is stored, and the notification is
            // raised on every assignment even if the draw repeats.
            set { _refresh = rand.Next();  NotifyPropertyChanged("Refresh"); }
        }

        public void NotifyRefresh()
        {
            Refresh = 0;
        }


        /// <summary>
        /// Copies time, direction and MaxDepth, and deep-copies the layers. AmbientCondition is not
        /// copied, so time edits on the copy notify no condition. Each Add raises the copy's
        /// Refresh.
        /// </summary>
        public Ambient Clone()
        {
            Ambient a = new Ambient();
            a.MaxDepth = this.MaxDepth;
            a.TimeInstance = this.TimeInstance;
            a.Direction = this.Direction;
            foreach (Current curr in this.Currents)
            {
                Current c = curr.Clone();
                // Current.Clone copies the original's Parent. Reassigning it here sends later
                // layer edits to the copy's MaxDepth and Refresh rather than the original's.
                c.Parent = a;
                a.Currents.Add(c);
            }
            return a;
        }

    }
}
