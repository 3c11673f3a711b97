/*
 * Names a sequence of Ambient snapshots and reports the total time as the TimeInstance of the last
 * one. Adding or removing ambients raises TotalTimeinSeconds. Ambients whose AmbientCondition
 * points here raise it again when their time changes. Clone deep-copies the ambients through
 * Ambient.Clone.
 */
using System;
using System.Linq;
using System.Xml;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;

namespace telnovel.datamodel
{
    public class AmbientCondition : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private string _name;
        [XmlAttribute]
        public string Name
        {
            get { return _name; }
            set { _name = value; NotifyPropertyChanged("Name"); }
        }

        private ObservableCollection<Ambient> _ambients = new ObservableCollection<Ambient>();

        public AmbientCondition()
        {
            _ambients.CollectionChanged += _ambients_CollectionChanged;
        }

        [XmlElement("Ambient", Type = typeof(Ambient))]
        public ObservableCollection<Ambient> Ambients
        {
            get { return _ambients; }
            set
            {
                _ambients = value;
                NotifyPropertyChanged("Ambients");
                // The replacement collection is subscribed, so its changes keep raising
                // TotalTimeinSeconds.
                _ambients.CollectionChanged += _ambients_CollectionChanged;
            }
        }

        void _ambients_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged("TotalTimeinSeconds");
        }

        public AmbientCondition Clone()
        {
            AmbientCondition ac = new AmbientCondition();
            ac.Name = Name;
            foreach(Ambient amb in this.Ambients)
            {
                // Each Add raises TotalTimeinSeconds on the copy. Ambient.Clone leaves the cloned
                // ambient's AmbientCondition null.
                ac.Ambients.Add(amb.Clone());
            }
            return ac;
        }

        // For Display Only
        [XmlIgnore]
        public double TotalTimeinSeconds
        {
            get 
            {
                // An empty sequence has a total of 0.
                if(Ambients.Count == 0)
                {
                    return 0;
                }
                // Takes the last ambient by position, not the greatest time. With times 0, 3600
                // and 7200 the result is 7200, which is the total only while ambients are kept in
                // ascending time order.
                return Ambients.Last().TimeInstance;
            }
            // Assignments are discarded; the value is always derived.
            set
            {

            }
        }

    }
}
