/*
 * Defines the XML shape of the control registry: each Control element carries a type Guid, a class
 * name and a singleton flag, and RegisteredControls holds the list of them.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace seldetro
{
    public class ControlIDMapping
    {
        [XmlAttribute("TypeGuid")]
        public Guid id;
        [XmlAttribute("ClassName")]
        public string type;
        [XmlAttribute("IsSingleton")]
        public bool issingleton = true;

        public ControlIDMapping() { }

        public ControlIDMapping(Guid _id, string _type)
        {
            id = _id;
            type = _type;
        }
    }

    [Serializable]
    public class RegisteredControls
    {
        [XmlElement(ElementName = "Control")]
        public List<ControlIDMapping> maps = new List<ControlIDMapping>();
    }
}
