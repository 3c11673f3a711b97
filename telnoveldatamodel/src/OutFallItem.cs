/*
 * Abstract base for items placed along an outfall: each has a Distance, an untyped Parent and
 * change notification. In the shown code Parent holds either an Outfall or a Riser, which Nozzle
 * tells apart by type checks. Parent is skipped in XML, so it has to be assigned again after
 * loading.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.Xml.Serialization;

namespace telnovel.datamodel
{
    public abstract class OutFallItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        double _distance;
        [XmlAttribute]
        public double Distance
        {
            get { return _distance; }
            set { _distance = value; NotifyPropertyChanged("Distance"); }
        }

        /// <summary>
        /// Typed as object so either an Outfall or a Riser can own the item; callers test its type
        /// before use.
        /// </summary>
        object _parent;
        [XmlIgnore]
        public object Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

    }
}
