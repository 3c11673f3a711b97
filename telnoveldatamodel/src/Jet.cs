/*
 * Carries the result data for one jet: a name, many numeric values behind plain properties, the
 * list of JetDisc samples along the jet, and display values for clipping and animation. Only Name,
 * Animating and the three JetClipped values raise PropertyChanged; the rest are stored silently.
 * Outfall.MatchJetToNozzle files a jet under a nozzle when its Name and FamilyMemberKey match, and
 * Nozzle's Jet setter links it back through _nozzle. The two Recurse methods are the leaf steps of
 * walks that Outfall starts over all nozzles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml.Serialization;

namespace telnovel.datamodel
{
    public class Jet : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;


        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }



         /// <summary>
         /// Backing fields for the plain properties below. Assigning those properties raises no
         /// notification, and because they lack XmlIgnore they are written as XML elements.
         /// </summary>
         string _suspendtext;
         string _caseno;
         double _totalQ;
         double _Qj;
         int _portno;
         double _Mj;
         double _depth;
         double _Bj;
         double _diameter;
         double _lQ;
         double _Uj;
         double _lm;
         double _Ua;
         double _lb;
         double _dp_pa;
         double _lM;
         double _po;
         double _sm;
         double _pa;
         double _sb;
         double _vAng;
         double _lQ_lm;
         double _hAng;
         double _lQ_lM;
         double _Fd;
         double _lm_lb;
         double _Uj_Ua;
         double _lM_lb;
         int _noOfSteps;

        /// <summary>
        /// The empty default never equals a key built by MatchJetToNozzle, since those keys always
        /// contain a hyphen, so a jet with an unset key matches no nozzle.
        /// </summary>
        string _familyMemberKey = "";

        /// <summary>
        /// Not serialized, so a reloaded jet starts with animation off.
        /// </summary>
        bool _animating = false;



         public string SuspendText { get { return _suspendtext; } set { _suspendtext = value; } }

         public string CASENO { get { return _caseno; } set { _caseno = value; } }

         //Total Flow in m3/s
         public double TotalQ { get { return _totalQ; } set { _totalQ = value; } }

         public double Qj { get { return _Qj; } set { _Qj = value; } }

         public int PortNo { get { return _portno; } set { _portno = value; } }

         public double Mj { get { return _Mj; } set { _Mj = value; } }

         public double Depth { get { return _depth; } set { _depth = value; } }

         public double BJ { get { return _Bj; } set { _Bj = value; } }

         public double Diameter { get { return _diameter; } set { _diameter = value; } }

         public double LQ { get { return _lQ; } set { _lQ = value; } }

         public double Uj { get { return _Uj; } set { _Uj = value; } }

         public double Lm { get { return _lm; } set { _lm = value; } }

         public double UA { get { return _Ua; } set { _Ua = value; } }

         public double LB { get { return _lb; } set { _lb = value; } }

         public double DP_PA { get { return _dp_pa; } set { _dp_pa = value; } }

         public double LM { get { return _lM; } set { _lM = value; } }

         public double PO { get { return _po; } set { _po = value; } }

         public double Sm { get { return _sm; } set { _sm = value; } }

         public double Pa { get { return _pa; } set { _pa = value; } }

         public double Sb { get { return _sb; } set { _sb = value; } }

         public double VAng { get { return _vAng; } set { _vAng = value; } }

         public double LQ_Lm { get { return _lQ_lm; } set { _lQ_lm = value; } }

         public double HAng { get { return _hAng; } set { _hAng = value; } }

         public double LQ_LM { get { return _lQ_lM; } set { _lQ_lM = value; } }

         public double Fd { get { return _Fd; } set { _Fd = value; } }

         public double Lm_lb { get { return _lm_lb; } set { _lm_lb = value; } }

         public double Uj_Ua { get { return _Uj_Ua; } set { _Uj_Ua = value; } }

         public double LM_lb { get { return _lM_lb; } set { _lM_lb = value; } }

         public int NoOfSteps { get { return _noOfSteps; } set { _noOfSteps = value; } }



        [XmlIgnore]
        public string FamilyMemberKey { get { return _familyMemberKey; } set { _familyMemberKey = value; } }

        [XmlIgnore]
        public bool Animating { get { return _animating; } set { _animating = value; NotifyPropertyChanged("Animating"); } }

        /// <summary>
        /// A jet has no children, so this only sets its own flag; it ends the Outfall to Riser or
        /// Nozzle to Jet chain.
        /// </summary>
        public void RecurseSetAnimating(bool flag)
        {
            Animating = flag;
        }

        /// <summary>
        /// Set by Nozzle's Jet setter when this jet becomes that nozzle's current jet; not
        /// serialized.
        /// </summary>
        [XmlIgnore]
        public Nozzle _nozzle;

        string m_sName;
        /// <summary>
        /// MatchJetToNozzle compares this name, trimmed and upper-cased, with nozzle names, so a
        /// null Name makes that match throw.
        /// </summary>
        public string Name { get { return m_sName; } set { m_sName = value; NotifyPropertyChanged("Name"); } }

        /// <summary>
        /// Starts empty and is serialized as elements.
        /// </summary>
        List<JetDisc> m_JetDiscs = new List<JetDisc>();

        public List<JetDisc> JetDiscs
        {
            get { return m_JetDiscs; }
            set { m_JetDiscs = value; }
        }


        /// <summary>
        /// Null until assigned and not serialized.
        /// </summary>
        List<float> jetCurrents;
        [XmlIgnore]
        public List<float> JetCurrents { get { return jetCurrents; } set { jetCurrents = value; } }


        /// <summary>
        /// The clipped values default to 0 and are not serialized.
        /// </summary>
        double _jetclippedarea = 0.0;
        [XmlIgnore]
        public double JetClippedArea { get { return _jetclippedarea; } set { _jetclippedarea = value; NotifyPropertyChanged("JetClippedArea"); } }

        double _jetclippedhspan = 0.0;
        [XmlIgnore]
        public double JetClippedHoriSpan { get { return _jetclippedhspan; } set { _jetclippedhspan = value; NotifyPropertyChanged("JetClippedHoriSpan"); } }

        double _jetclippedvspan = 0.0;
        [XmlIgnore]
        public double JetClippedVertSpan { get { return _jetclippedvspan; } set { _jetclippedvspan = value; NotifyPropertyChanged("JetClippedVertSpan"); } }

        public Jet() { }
        public Jet(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Keeps the larger of the running count and this jet's disc count. For example, 3 with 5
        /// discs becomes 5, and 3 with 2 discs stays 3; seeding with 0 yields the largest disc
        /// count seen.
        /// </summary>
        public void RecurseGetJetMaxDiskCount(ref int maxcount)
        {
            maxcount = Math.Max(maxcount, this.JetDiscs.Count);
        }


    }
}
