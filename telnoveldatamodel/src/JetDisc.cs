/*
 * Holds one sample along a jet's path: a centre point, radius, angles, velocity, thickness,
 * interval, and concentration and dilution values. It is a plain container with no change
 * notification. Jet keeps a list of these, and each settable property is written as an XML
 * element.
 */
using System.Xml.Serialization;

namespace telnovel.datamodel
{
    public class JetDisc
    {
         double m_centerX;
         double m_centerY;
         double m_CenterZ;
         double m_Radius;
         double m_HAngle;
         double m_VAngle;
         double m_Velocity;
         double m_Thickness;
         double m_Interval;
         double m_MaxConc;
         double m_AverageConc;
         double m_Dilution;

         public JetDisc() { }
         public double CenterX { get { return m_centerX; } set { m_centerX = value; } }
         public double CenterY { get { return m_centerY; } set { m_centerY = value; } }
         public double CenterZ { get { return m_CenterZ; } set { m_CenterZ = value; } }
         /// <summary>
         /// Joins the three coordinates with ", " using the current culture's number format. In a
         /// culture whose decimal separator is a comma, the parts can't be told apart by splitting
         /// on commas. Not serialized.
         /// </summary>
         [XmlIgnore]
         public string Center
         {
             get { return CenterX.ToString() + ", " + CenterY.ToString() + ", " + CenterZ.ToString(); }
         }
         public double Radius { get { return m_Radius; } set { m_Radius = value; } }
         public double HAngle { get { return m_HAngle; } set { m_HAngle = value; } }
         public double VAngle { get { return m_VAngle; } set { m_VAngle = value; } }
         public double Velocity { get { return m_Velocity; } set { m_Velocity = value; } }
         public double Thickness { get { return m_Thickness; } set { m_Thickness = value; } }
         public double Interval { get { return m_Interval; } set { m_Interval = value; } }
         public double MaxConc { get { return m_MaxConc; } set { m_MaxConc = value; } }
         public double AverageConc { get { return m_AverageConc; } set { m_AverageConc = value; } }
         public double Dilution { get { return m_Dilution; } set { m_Dilution = value; } }

    }
}
